/*
 * Runs the main reading window with four pages. Today shows the proverb of the day and can page
 * back through earlier dates, Browse lists proverbs filtered by letter and text, Saved lists saved
 * proverbs, and Practice shows cards that hide the second half of each proverb until revealed.
 * Navigate switches pages and hands off to RefreshReading for Today and Practice, or to
 * RefreshList for Browse and Saved. Those methods redraw from the fields, so each handler changes
 * state first and then calls one of them. Saving is a file toggle shared with the widget, so the
 * window also refreshes when it is activated.
 */
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Markup;
using System.Windows.Media;

namespace MonProverbs
{
    internal sealed class ReaderWindow
    {
        public Window Window { get; }
        private readonly Library library = Library.Load();
        private readonly Button[] navigation;
        private readonly TextBox query;
        private readonly ComboBox letters;
        private readonly ListBox results;
        private Page page;
        /// <summary>
        /// Null means today; any other value is an earlier date reached with the previous-day
        /// button.
        /// </summary>
        private DateTime? earlierDate;
        private Proverb displayed;
        /// <summary>
        /// Built on the first visit to Practice; the card index and the reveal flag persist while
        /// switching pages.
        /// </summary>
        private Proverb[] practiceDeck;
        private int card;
        private bool revealed;

        /// <summary>
        /// The order must match the navigation array and the heading array in Navigate, since both
        /// are indexed by the page's integer value.
        /// </summary>
        private enum Page { Today, Browse, Saved, Practice }

        public ReaderWindow(bool openSaved = false)
        {
            using Stream markup = Assembly.GetExecutingAssembly().GetManifestResourceStream("MainWindow.xaml");
            Window = (Window)XamlReader.Load(markup);
            navigation = new[] { Button("TodayNav"), Button("BrowseNav"), Button("SavedNav"), Button("PracticeNav") };
            for (int index = 0; index < navigation.Length; index++)
            {
                // Copied on each pass so every click handler captures its own page rather than the
                // shared loop variable.
                Page destination = (Page)index;
                navigation[index].Click += (sender, args) => Navigate(destination);
            }
            query = (TextBox)Window.FindName("Query");
            letters = (ComboBox)Window.FindName("Letters");
            results = (ListBox)Window.FindName("Results");
            // "All letters" takes index 0, so RefreshList looks up the letter at SelectedIndex -
            // 1.
            letters.ItemsSource = new[] { "All letters" }.Concat(library.letters.Select(letter => letter.letter));
            letters.SelectedIndex = 0;
            query.TextChanged += (sender, args) => RefreshList();
            letters.SelectionChanged += (sender, args) => RefreshList();
            results.SelectionChanged += (sender, args) => UpdateResultActions();
            Text("CollectionCount").Text = string.Format("{0:N0} proverbs", library.proverbs.Length);
            Button("SaveReading").Click += (sender, args) => ToggleSaved(displayed);
            Button("SaveResult").Click += (sender, args) => ToggleSaved(results.SelectedItem as Proverb);
            Button("CopyReading").Click += (sender, args) => Copy(displayed);
            Button("CopyResult").Click += (sender, args) => Copy(results.SelectedItem as Proverb);
            Button("PreviousDay").Click += (sender, args) => MoveDay(-1);
            Button("WidgetNav").Click += (sender, args) =>
            {
                try { Program.Launch("--widget"); }
                catch (System.ComponentModel.Win32Exception) { Text("Status").Text = "Could not open the desktop widget."; }
            };
            Button("NextDay").Click += (sender, args) => MoveDay(1);
            Button("Reveal").Click += (sender, args) => { revealed = true; RefreshReading(); };
            Button("NextCard").Click += (sender, args) =>
            {
                // After the last card the deck starts over at the first.
                card = (card + 1) % practiceDeck.Length;
                revealed = false;
                RefreshReading();
                Button("Reveal").Focus();
            };
            Window.InputBindings.Add(new KeyBinding(new SearchCommand(() =>
            {
                Navigate(Page.Browse);
                query.Focus();
                query.SelectAll();
            }), Key.F, ModifierKeys.Control));
            // Activation may follow a change of day or a save made in the widget, so the visible
            // page is redrawn.
            Window.Activated += (sender, args) =>
            {
                if (page == Page.Today) RefreshReading();
                if (page == Page.Saved) RefreshList();
            };
            Navigate(openSaved ? Page.Saved : Page.Today);
        }

        private Button Button(string name) => (Button)Window.FindName(name);
        private TextBlock Text(string name) => (TextBlock)Window.FindName(name);
        private void Show(string name, bool visible) =>
            ((UIElement)Window.FindName(name)).Visibility = visible ? Visibility.Visible : Visibility.Collapsed;

        private void Navigate(Page destination)
        {
            // Going to Today always returns to the current date.
            if (destination == Page.Today) earlierDate = null;
            // The deck is fixed on the first visit, so a window left open past midnight keeps the
            // earlier day's cards.
            if (destination == Page.Practice && practiceDeck == null) practiceDeck = library.Practice(DateTime.Today);
            page = destination;
            Text("Status").Text = "";
            Text("PageHeading").Text = new[] { "Proverb of the day", "Browse proverbs", "Saved proverbs",
                "Practice cards" }[(int)page];
            for (int index = 0; index < navigation.Length; index++)
            {
                bool current = index == (int)page;
                navigation[index].Background = Brush(current ? "#F4DDE2" : "#FFF8F4");
                navigation[index].FontWeight = current ? FontWeights.SemiBold : FontWeights.Normal;
            }
            bool reading = page == Page.Today || page == Page.Practice;
            Show("Reading", reading);
            Show("Listing", !reading);
            if (reading) RefreshReading();
            else RefreshList();
        }

        private static Brush Brush(string color) => (Brush)new BrushConverter().ConvertFromString(color);

        private void MoveDay(int offset)
        {
            // Example: with earlierDate set to yesterday, an offset of +1 gives today, which is
            // not earlier, so earlierDate returns to null and NextDay disables.
            DateTime date = (earlierDate ?? DateTime.Today).AddDays(offset);
            earlierDate = date < DateTime.Today ? date : null;
            Text("Status").Text = "";
            RefreshReading();
        }

        private void RefreshReading()
        {
            bool today = page == Page.Today;
            Show("DailyActions", today);
            Show("PracticeActions", !today);
            Show("ReadingActions", today);
            if (today)
            {
                DateTime date = earlierDate ?? DateTime.Today;
                displayed = library.Daily(date);
                Text("ReadingLabel").Text = date.ToString("D", CultureInfo.CurrentCulture);
                Text("ReadingText").Text = displayed.text;
                Button("NextDay").IsEnabled = earlierDate != null;
                // Stops at the earliest representable date, where a further AddDays(-1) would
                // throw.
                Button("PreviousDay").IsEnabled = date > DateTime.MinValue;
                Button("SaveReading").Content = Saved(displayed) ? "Remove from saved" : "Save proverb";
            }
            else
            {
                displayed = practiceDeck[card];
                Text("ReadingLabel").Text = string.Format("Card {0} of {1}", card + 1, practiceDeck.Length);
                string[] parts = Library.Parts(displayed);
                Text("ReadingText").Text = revealed ? displayed.text
                    : string.Join(" ", parts.Take((parts.Length + 1) / 2)) + " …";
                Show("Reveal", !revealed);
                Show("NextCard", revealed);
                Button("NextCard").Content = card == practiceDeck.Length - 1 ? "Restart practice" : "Next card";
                // The reveal button has just collapsed, so focus moves to the button that replaces
                // it.
                if (revealed) Button("NextCard").Focus();
            }
        }

        private void RefreshList()
        {
            bool browse = page == Page.Browse;
            Show("Filters", browse);
            string needle = Library.Searchable(query.Text);
            Proverb selection = results.SelectedItem as Proverb;
            // Browse filters by letter, then by ordinal substring match on the space-free text. An
            // empty query matches every proverb, because IndexOf of an empty string returns 0.
            Proverb[] matches = browse
                ? library.proverbs.Where(proverb => (letters.SelectedIndex <= 0 ||
                        proverb.n == library.letters[letters.SelectedIndex - 1].n) &&
                        proverb.SearchText.IndexOf(needle, StringComparison.Ordinal) >= 0).ToArray()
                : library.proverbs.Where(Saved).ToArray();
            results.ItemsSource = matches;
            // Keeps the selection only if it still appears in the new results.
            results.SelectedItem = matches.Contains(selection) ? selection : null;
            Text("ResultCount").Text = string.Format("{0:N0} {1}", matches.Length,
                matches.Length == 1 ? "proverb" : "proverbs");
            Text("Empty").Text = browse
                ? "No proverbs match your search."
                : "Save a proverb from Today or Browse to find it here.";
            Show("Empty", matches.Length == 0);
            UpdateResultActions();
        }

        private void UpdateResultActions()
        {
            Proverb proverb = results.SelectedItem as Proverb;
            Button("SaveResult").IsEnabled = proverb != null;
            Button("CopyResult").IsEnabled = proverb != null;
            // Every item on the Saved page is saved, so the label is fixed there even with nothing
            // selected.
            Button("SaveResult").Content = page == Page.Saved || (proverb != null && Saved(proverb))
                ? "Remove from saved" : "Save proverb";
        }

        private bool Saved(Proverb proverb) => Library.IsSaved(proverb);

        private void ToggleSaved(Proverb proverb)
        {
            if (proverb == null) return;
            bool remove = Saved(proverb);
            try
            {
                // A saved proverb is just an empty file named by its id; OpenOrCreate leaves an
                // existing file intact.
                if (remove) File.Delete(Library.SavedPath(proverb));
                else
                {
                    Directory.CreateDirectory(Library.SavedFolder);
                    using FileStream created = File.Open(Library.SavedPath(proverb), FileMode.OpenOrCreate, FileAccess.Write);
                }
            }
            catch (IOException) { Text("Status").Text = "Could not update saved proverbs. Try again."; return; }
            catch (UnauthorizedAccessException) { Text("Status").Text = "Could not update saved proverbs. Try again."; return; }
            // A failed toggle returns early with its own message, so views are redrawn only after
            // the file operation succeeded; on Browse only the buttons need relabelling.
            if (page == Page.Today) RefreshReading();
            else if (page == Page.Saved) RefreshList();
            else UpdateResultActions();
            Text("Status").Text = remove ? "Removed from saved proverbs." : "Proverb saved.";
        }

        private void Copy(Proverb proverb)
        {
            if (proverb == null) return;
            try
            {
                Clipboard.SetText(proverb.text);
                Text("Status").Text = "Proverb copied.";
            }
            catch (System.Runtime.InteropServices.ExternalException) { Text("Status").Text = "The clipboard is busy. Try copying again."; }
        }

        /// <summary>
        /// Lets Ctrl+F jump to Browse and focus the query; the command is always executable, so
        /// CanExecuteChanged never needs to fire.
        /// </summary>
        private sealed class SearchCommand : ICommand
        {
            private readonly Action execute;
            public SearchCommand(Action execute) => this.execute = execute;
            public event EventHandler CanExecuteChanged { add { } remove { } }
            public bool CanExecute(object parameter) => true;
            public void Execute(object parameter) => execute();
        }
    }
}
