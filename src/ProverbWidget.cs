/*
 * Shows one proverb in a small window near the top-right of the work area, either the proverb of
 * the day or one of the saved proverbs. Update does all the redrawing. It runs at construction, on
 * a collection change, on the Next button, on window activation and every 30 seconds, so a new day
 * or a save made in the reader appears without a restart. Both collection modes share the current
 * proverb and the last shown date, and Update uses these to decide when to clear the status line.
 */
using System;
using System.ComponentModel;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;
using System.Windows.Media;
using System.Windows.Threading;

namespace MonProverbs
{
    internal sealed class ProverbWidget
    {
        public Window Window { get; }
        private readonly Library library = Library.Load();
        private readonly DispatcherTimer timer = new()
        {
            Interval = TimeSpan.FromSeconds(30),
        };
        private Proverb proverb;
        private DateTime? currentDate;
        private readonly ComboBox collection;

        public ProverbWidget(bool saved)
        {
            using Stream markup = Assembly.GetExecutingAssembly().GetManifestResourceStream("Widget.xaml");
            Window = (Window)XamlReader.Load(markup);
            Rect workArea = SystemParameters.WorkArea;
            // Keeps a 22-pixel margin from the right edge but never lets the window start left of
            // the work area.
            Window.Left = Math.Max(workArea.Left, workArea.Right - Window.Width - 22);
            Window.Top = workArea.Top + 22;
            collection = (ComboBox)Window.FindName("WidgetCollection");
            // Item 0 is the daily collection and item 1 the saved one; Update reads the same
            // indices.
            collection.SelectedIndex = saved ? 1 : 0;
            collection.SelectionChanged += (sender, args) => Update(DateTime.Today);
            ((Button)Window.FindName("NextSaved")).Click += (sender, args) => Update(DateTime.Today, true);
            CheckBox pin = (CheckBox)Window.FindName("Pin");
            pin.Checked += (sender, args) => Window.Topmost = true;
            pin.Unchecked += (sender, args) => Window.Topmost = false;
            ((Button)Window.FindName("OpenLibrary")).Click += (sender, args) =>
            {
                // An empty argument starts the reader on its Today page.
                try { Program.Launch(""); }
                catch (Win32Exception) { Text("WidgetStatus").Text = "Could not open the library."; }
            };
            ((Button)Window.FindName("Copy")).Click += (sender, args) =>
            {
                try { Clipboard.SetText(proverb.text); Text("WidgetStatus").Text = "Proverb copied."; }
                catch (ExternalException) { Text("WidgetStatus").Text = "The clipboard is busy. Try copying again."; }
            };
            timer.Tick += (sender, args) => Update(DateTime.Today);
            Window.Activated += (sender, args) => Update(DateTime.Today);
            Window.Closed += (sender, args) => timer.Stop();
            Update(DateTime.Today);
            timer.Start();
        }

        private TextBlock Text(string name) => (TextBlock)Window.FindName(name);

        internal void Update(DateTime date, bool advance = false)
        {
            bool savedCollection = collection.SelectedIndex == 1;
            Button next = (Button)Window.FindName("NextSaved");
            next.Visibility = savedCollection ? Visibility.Visible : Visibility.Collapsed;
            Proverb previous = proverb;
            if (savedCollection)
            {
                Proverb[] proverbs = library.proverbs.Where(Library.IsSaved).ToArray();
                int index = Array.IndexOf(proverbs, proverb);
                // A proverb that is no longer saved, or the first pass, gives index -1 and so
                // starts at 0. Advance steps forward and wraps, so with 3 saved proverbs the third
                // moves back to the first. Math.Max avoids a modulo by zero when nothing is saved.
                index = index < 0 || advance ? (index + 1) % Math.Max(proverbs.Length, 1) : index;
                proverb = proverbs.Length == 0 ? null : proverbs[index];
                next.IsEnabled = proverbs.Length > 1;
                Text("WidgetDate").Text = proverbs.Length == 0 ? "" : string.Format("{0} of {1}", index + 1, proverbs.Length);
            }
            else
            {
                proverb = library.Daily(date);
                Text("WidgetDate").Text = date.ToString("D", CultureInfo.CurrentCulture);
            }
            Window.Title = savedCollection ? "Mon Proverbs · Saved widget" : "Mon Proverbs · Daily widget";
            TextBlock widgetText = Text("WidgetText");
            widgetText.FontFamily = proverb == null ? new FontFamily("Segoe UI") :
                (FontFamily)Window.FindResource("WidgetMonFont");
            widgetText.FontSize = proverb == null ? 15 : 24;
            widgetText.Text = proverb == null ? "Save a proverb in the library to see it here."
                : proverb.text;
            ((Button)Window.FindName("Copy")).IsEnabled = proverb != null;
            // Status is cleared only when the proverb or the date changed, so a message such as
            // "Proverb copied." survives the 30-second refresh.
            if (previous != proverb || currentDate != date.Date) Text("WidgetStatus").Text = "";
            currentDate = date.Date;
        }
    }
}
