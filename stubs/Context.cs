// Stand-in for the CAD host's API: the host's context, messages and user input, on the console.
using System;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Windows.Forms;
using Multicad.Geometry;

namespace Multicad.AplicationServices
{
    /// <summary>The host's command line: prompts go to stdout and answers come from stdin.</summary>
    public static class HostConsole
    {
        /// <summary>Prints the prompt and reads one answer; null at the end of input.</summary>
        public static string Ask(string prompt)
        {
            Console.Write(prompt + ": ");
            string answer = Console.In.ReadLine();
            Console.WriteLine(answer ?? "");
            return answer;
        }
    }

    public static class McContext
    {
        public enum DataPathType { APP }

        static ImageList images;

        /// <summary>The interface language of the host: the culture of the thread's interface.</summary>
        public static CultureInfo GetCulture() { return CultureInfo.CurrentUICulture; }

        public static void ShowNotification(string message) { Console.WriteLine(message); }

        public static void DebugOutputMessage(string message) { Console.Error.WriteLine(message); }

        /// <summary>The plug-in's data folder: Data beside the plug-in's assembly.</summary>
        public static string GetDataPath(DataPathType type)
        {
            return Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Data");
        }

        /// <summary>The host's option, from the environment variable of that name when it holds a number.</summary>
        public static int GetIntOption(string name, int defaultValue, string section)
        {
            int value;
            return int.TryParse(Environment.GetEnvironmentVariable(name), out value) ? value : defaultValue;
        }

        public static void CallHelp(string topic, IntPtr hwnd) { Console.WriteLine("Справка: " + topic); }

        /// <summary>The host's common icons: placeholders that show only their number.</summary>
        public static ImageList CommonImageList
        {
            get
            {
                if (images == null)
                {
                    images = new ImageList { ImageSize = new Size(16, 16) };
                    using (var font = new Font(FontFamily.GenericSansSerif, 5))
                        for (int i = 0; i < 600; i++)
                        {
                            var image = new Bitmap(16, 16);
                            using (Graphics g = Graphics.FromImage(image))
                            {
                                g.DrawRectangle(Pens.Gray, 0, 0, 15, 15);
                                g.DrawString(i.ToString(), font, Brushes.Black, 0, 3);
                            }
                            images.Images.Add(image);
                        }
                }
                return images;
            }
        }
    }

    public static class McNotificator
    {
        public static void CreateMessage(string message) { Console.WriteLine(message); }
    }

    public class InputResult
    {
        public enum ResultCode { RC_OK, Cancel }
        public ResultCode Result { get; internal set; }
        public Point3d Point { get; internal set; }
    }

    public class JigCommand
    {
        public int CommandID { get; internal set; }
    }

    /// <summary>Asks the user for points and answers on the command line.</summary>
    public class InputJig
    {
        public enum InputReturnMode { NoPromptReturn }

        string commands = "";
        string typed = "";

        public bool ExcludeDims { get; set; }
        public bool DashLine { get; set; }
        public void SetInputOptions(InputReturnMode mode) { }
        public void ExcludeObject(McObjectId id) { }

        /// <summary>Options as "id/KEY-text/text", separated by ';'; plain numbers are settings.</summary>
        public void SetCommands(string commands) { this.commands = commands; }

        public void GetTextInput(string prompt)
        {
            string options = string.Join(" ", Array.FindAll(commands.Split(';'), c => c.Contains("/")));
            typed = (HostConsole.Ask(prompt + " [" + options + "]") ?? "").Trim();
        }

        /// <summary>The id of the option whose key or text the user typed; 0 for none.</summary>
        public JigCommand GetCommand()
        {
            foreach (string option in commands.Split(';'))
            {
                string[] parts = option.Split('/');
                if (parts.Length < 2 || typed == "") continue;
                foreach (string part in parts)
                    foreach (string word in part.Split('-'))
                        if (string.Equals(word, typed, StringComparison.OrdinalIgnoreCase))
                            return new JigCommand { CommandID = int.Parse(parts[0]) };
            }
            return new JigCommand();
        }

        public InputResult GetPoint(string prompt)
        {
            string answer = HostConsole.Ask(prompt + " (x,y,z)");
            try
            {
                return new InputResult { Result = InputResult.ResultCode.RC_OK, Point = Point3d.Parse(answer) };
            }
            catch (Exception)
            {
                return new InputResult { Result = InputResult.ResultCode.Cancel };
            }
        }

        public InputResult GetPoint(string prompt, Point3d basePoint) { return GetPoint(prompt); }
    }
}
