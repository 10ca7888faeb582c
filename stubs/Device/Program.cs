// The stand-in device's launcher: boots the Wireless@SG app (001_source) on the stand-in device with
// a data folder, then reads commands from standard input and prints the screen after each one.
// Usage: Device DATA_FOLDER [APP_ASSEMBLY]   (MIRINOR_AMS_URL points the app at an account server)
using System;
using System.IO;
using System.Linq;

namespace AndroidDevice.Launcher
{
    public static class Program
    {
        private const string Help = "commands: tap ID | type ID TEXT | button TEXT | date YYYY-MM-DD | back | sms FROM TEXT | grant PERMISSION | network on|off | playservices ok|resolvable|fail | wait SECONDS | quit";

        private static TextWriter output;

        public static int Main(string[] args)
        {
            if (args.Length < 1)
            {
                Console.Error.WriteLine("usage: Device DATA_FOLDER [APP_ASSEMBLY]");
                return 2;
            }
            var app = args.Length > 1 ? args[1] : Path.Combine(AppContext.BaseDirectory, "MIRINOR.Droid.dll");
            output = Console.Out; // the app's own console output goes to the device's log
            using (var device = new Device(args[0]))
            {
                int toasts = 0;
                device.Boot(app);
                toasts = Print(device, toasts);
                string line;
                while ((line = Console.ReadLine()) != null)
                {
                    var words = line.Trim().Split(' ', 3, StringSplitOptions.RemoveEmptyEntries);
                    if (words.Length == 0) continue;
                    if (words[0] == "quit") break;
                    try
                    {
                        Run(device, words, line.Trim());
                    }
                    catch (Exception e)
                    {
                        output.WriteLine("! " + e.Message);
                        continue;
                    }
                    toasts = Print(device, toasts);
                }
            }
            return 0;
        }

        private static void Run(Device device, string[] words, string line)
        {
            string Rest(int n) => string.Join(" ", line.Split(' ', n + 1, StringSplitOptions.RemoveEmptyEntries).Skip(n));
            switch (words[0])
            {
                case "tap": device.Tap(words[1]); break;
                case "type": device.Type(words[1], words.Length > 2 ? Rest(2) : ""); break;
                case "button": device.PressButton(Rest(1)); break;
                case "date":
                    var date = DateTime.ParseExact(words[1], "yyyy-MM-dd", null);
                    device.PickDate(date.Year, date.Month, date.Day);
                    break;
                case "back": device.Back(); break;
                case "sms": device.ReceiveSms(words[1], Rest(2)); break;
                case "grant": device.Grant(words[1]); break;
                case "network": device.Online = words[1] == "on"; break;
                case "playservices": device.PlayServices = Enum.Parse<PlayServicesMode>(words[1], true); break;
                case "wait": device.Wait(double.Parse(words[1], System.Globalization.CultureInfo.InvariantCulture)); break;
                default: throw new ArgumentException(Help);
            }
        }

        private static int Print(Device device, int shown)
        {
            output.Write(device.Screen());
            string[] toasts;
            lock (device.Toasts) toasts = device.Toasts.Skip(shown).ToArray();
            foreach (var toast in toasts) output.WriteLine("[Toast] " + toast);
            output.WriteLine();
            return shown + toasts.Length;
        }
    }
}
