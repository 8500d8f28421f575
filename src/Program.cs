/*
 * Reads a data file, wraps its text in a JSON object and posts it to a local HTTP service,
 * choosing the endpoint by a numeric process code. Main parses key=value arguments into the
 * Command, LogPath and Process properties. GetFileData then reads the file named by Command from
 * the current directory, stores the wrapped JSON in FileData and writes log entries under LogPath.
 * RunAsync configures the shared client and dispatches on Process to one sender. GetFileData must
 * run before RunAsync because the senders post FileData.
 */
using Newtonsoft.Json;
using System;
using System.IO;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading.Tasks;
using System.Reflection;
using System.Collections.Generic;
using System.Collections;

namespace ChannelManager
{
    class Program
    {
        private static string Command { get; set; }
        private static int Process { get; set; }
        private static string LogPath { get; set; }
        private static string FileData { get; set; }
        /// <summary>
        /// Shared by every request; the relative paths used by the senders only resolve after
        /// RunAsync sets BaseAddress.
        /// </summary>
        private static HttpClient client = new HttpClient();

        static async Task GetAvailabilityData()
        {
            Console.WriteLine(await client.GetStringAsync("/availability"));
        }

        static async Task Setup()
        {
            try {
                var content = new StringContent(FileData, Encoding.UTF8, "application/json");
                var response = await client.PostAsync("/property", content);
                // The body is read by blocking on Result; any exception from the post, including a
                // refused connection, is printed and swallowed here.
                Console.WriteLine(response.Content.ReadAsStringAsync().Result);
            }
            catch (Exception ex) {
                Console.WriteLine(ex.Message);
            }
        }

        static async Task SendRoomTypes()
        {
            try {
                await client.PostAsync("/roomType", new StringContent(FileData, Encoding.UTF8, "application/json"));
                // Printed without inspecting the response status; only a thrown exception changes
                // the output.
                Console.WriteLine("Set up");
            }
            catch (Exception ex) {
                Console.WriteLine(ex.Message);
            }
        }

        /// <summary>
        /// Has no local catch, so failures propagate to the catch in RunAsync.
        /// </summary>
        static async Task SendRatePlans()
        {
            await client.PostAsync("/rate", new StringContent(FileData, Encoding.UTF8, "application/json"));
            Console.WriteLine("Set up");
        }

        static async Task GetBookingsData()
        {
            await client.PostAsync("/availability", new StringContent("property bookings"));
            Console.WriteLine("Set up");
        }

        static async Task SendBookingsData()
        {
            try {
                var content = new StringContent(FileData, Encoding.UTF8, "application/json");
                // Same request as Setup: the wrapped file goes to /property.
                var response = await client.PostAsync("/property", content);
                Console.WriteLine(response.Content.ReadAsStringAsync().Result);
            }
            catch (Exception ex) {
                Console.WriteLine(ex.Message);
            }
        }

        static async Task SendRates()
        {
            // Echoes the payload and waits for Enter before posting it.
            Console.WriteLine(FileData);
            Console.ReadLine();
            var content = new StringContent(FileData, Encoding.UTF8, "application/json");
            var response = await client.PostAsync("/availability", content);
            Console.WriteLine(response.Content.ReadAsStringAsync().Result);
        }

        static void GetFileData()
        {
            try {
                String version = Assembly.GetExecutingAssembly().GetName().Version.ToString();
                WriteLog("satin-channel-manager.exe v" + version);
                WriteLog(String.Format("command={0} path={1} process={2}", Command, LogPath, Process));
                // Command is empty when no command= argument was given; this exception and any
                // file read failure are logged, then the process exits with code 1.
                if (Command == "") throw new Exception("Data file missing");
                var text = File.ReadAllText(Path.Combine(Directory.GetCurrentDirectory(), Command));
                // A file containing abc becomes {"fileData":"abc"}; the text is sent as a JSON
                // string value, not parsed as JSON.
                FileData = JsonConvert.SerializeObject(new Dictionary<string, string>() { { "fileData", text } });
            }
            catch (Exception ex) {
                WriteLog(ex.Message);
                Environment.Exit(1);
            }
        }

        static void WriteLog(object obj)
        {
            // With an empty LogPath this resolves to log/email.txt under the current directory;
            // the log directory is not created here.
            String logPath = Path.Combine(LogPath, "log/email.txt");
            Boolean isString = obj.GetType() == typeof(string);
            String logString = "";
            Type typ = obj.GetType();
            if (isString) {
                logString = String.Format("{0:yyyy-MM-dd HH:mm:ss} {1}", DateTime.Now, obj);
            }
            else if (typ.IsGenericType && typ.GetGenericTypeDefinition() == typeof(Dictionary<,>)) {
                foreach (DictionaryEntry entry in (IDictionary)obj) {
                    logString += String.Format("{0:yyyy-MM-dd HH:mm:ss} {1}={2}\n", DateTime.Now, entry.Key, entry.Value);
                }
            }
            // The first write has no leading newline; later appends are separated from earlier
            // entries by a blank line.
            if (!File.Exists(logPath)) {
                using (StreamWriter sw = File.CreateText(logPath)) {
                    sw.Write(logString + "\n");
                }
            }
            else {
                using (StreamWriter sw = File.AppendText(logPath)) {
                    sw.Write("\n" + logString + "\n");
                }
            }
        }

        static async Task RunAsync()
        {
            // Set before the first request, since HttpClient rejects changes to these settings
            // once it has sent one.
            client.BaseAddress = new Uri("http://localhost:3000");
            client.DefaultRequestHeaders.Accept.Clear();
            client.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));
            try {
                switch (Process) {
                    case 1:
                        await Setup();
                        break;

                    case 2:
                        await SendRoomTypes();
                        break;

                    case 3:
                        await SendRatePlans();
                        break;

                    case 4:
                        await SendRates();
                        break;

                    case 5:
                        await SendBookingsData();
                        break;
                    // A missing process argument yields 0 and lands here, falling back to Setup
                    // after the message.
                    default:
                        Console.WriteLine("Invalid Option");
                        await Setup();
                        break;
                }
            }
            catch (Exception ex) {
                Console.WriteLine(ex.Message);
            }
            // Keeps the console open until Enter is pressed.
            Console.ReadLine();
        }

        static void Main(string[] args)
        {
            var commandLineSettings = new Dictionary<string, string>();
            for (int i = 0; i < args.Length; i++) {
                // Splits on every '=', so command=a=b keeps only a; an argument without '='
                // throws, and a repeated key overwrites the earlier value.
                var setting = args[i].Split('=');
                commandLineSettings[setting[0]] = setting[1];
            }
            Command = commandLineSettings.ContainsKey("command") ? commandLineSettings["command"] : "";
            LogPath = commandLineSettings.ContainsKey("path") ? commandLineSettings["path"] : "";
            // int.Parse throws on a non-numeric value before anything is logged.
            Process = commandLineSettings.ContainsKey("process") ? int.Parse(commandLineSettings["process"]) : 0;
            GetFileData();
            RunAsync().GetAwaiter().GetResult();
        }
    }
}
