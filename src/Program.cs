/*
 * Starts the app as either the desktop widget or the reader window, chosen from the command-line
 * flags, and shows any startup failure in a message box.
 */
using System;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using System.Windows;

namespace MonProverbs
{
    internal static class Program
    {
        [STAThread]
        public static void Main(string[] args)
        {
            try
            {
                Application app = new();
                // --saved-widget opens the widget on the saved collection, and --widget opens it
                // on the daily proverb.
                bool saved = args.Contains("--saved-widget");
                app.Run(saved || args.Contains("--widget")
                    ? new ProverbWidget(saved).Window
                    : new ReaderWindow(args.Contains("--saved")).Window);
            }
            catch (Exception exception)
            {
                MessageBox.Show("Mon Proverbs could not open.\n\n" + exception.Message,
                    "Mon Proverbs", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        /// <summary>
        /// Starts another copy of this executable with the given flag; disposing releases only the
        /// process handle, and start failures reach the caller.
        /// </summary>
        public static void Launch(string argument) =>
            Process.Start(Assembly.GetExecutingAssembly().Location, argument).Dispose();
    }
}
