/*
 * Loads the embedded proverb collection, prepares each proverb for whitespace-insensitive search,
 * and picks proverbs by date through seeded shuffles of the whole collection. Load must run first,
 * because it fills in the search text and the fixed daily order that Daily reads. Saved state is
 * kept apart from the collection: a proverb counts as saved when a file named by its id exists in
 * the saved folder.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Web.Script.Serialization;

namespace MonProverbs
{
    public sealed class Letter
    {
        public int n { get; set; }
        public string letter { get; set; }
    }

    public sealed class Proverb
    {
        public string id { get; set; }
        public int n { get; set; }
        public int i { get; set; }
        public string text { get; set; }
        internal string SearchText { get; set; }
    }

    public sealed class Library
    {
        internal static readonly string SavedFolder = Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
            "Mon Proverbs", "Saved");

        private Proverb[] dailyOrder;

        public Letter[] letters { get; set; }
        public Proverb[] proverbs { get; set; }

        public static Library Load()
        {
            using StreamReader document = new(
                Assembly.GetExecutingAssembly().GetManifestResourceStream("proverbs.json"));
            Library library = new JavaScriptSerializer().Deserialize<Library>(document.ReadToEnd());
            foreach (Proverb proverb in library.proverbs)
                proverb.SearchText = Searchable(proverb.text);
            // The daily order is one fixed shuffle, so each date maps to the same proverb on every
            // run.
            library.dailyOrder = library.Deck(7171950u);
            return library;
        }

        internal static string SavedPath(Proverb proverb) => Path.Combine(SavedFolder, proverb.id);
        internal static bool IsSaved(Proverb proverb) => File.Exists(SavedPath(proverb));

        public static string Searchable(string text)
        {
            StringBuilder searchable = new();
            // Drops whitespace, the U+FEFF byte order mark and the zero-width characters U+200B to
            // U+200D, so a query and a proverb compare equal however they are spaced.
            foreach (char character in text)
                if (!(char.IsWhiteSpace(character) || character == '\uFEFF' ||
                    (character >= '\u200b' && character <= '\u200d')))
                    searchable.Append(character);
            return searchable.ToString();
        }

        public Proverb Daily(DateTime date)
        {
            int day = (date.Date - new DateTime(1970, 1, 1)).Days;
            // The double modulo keeps dates before 1970 in range: with 100 proverbs and day -3, -3
            // % 100 is -3, adding 100 gives 97, and 97 % 100 stays 97.
            return dailyOrder[((day % dailyOrder.Length) + dailyOrder.Length) % dailyOrder.Length];
        }

        public Proverb[] Practice(DateTime date)
        {
            int day = (date.Date - new DateTime(1970, 1, 1)).Days;
            // XOR with the day gives a new deck each day that stays the same within that day; only
            // proverbs of two or more words are kept, at most ten of them.
            return Deck((uint)(7171950 ^ day))
                .Where(proverb => Parts(proverb).Length > 1).Take(10).ToArray();
        }

        public static string[] Parts(Proverb proverb) =>
            proverb.text.Split((char[])null, StringSplitOptions.RemoveEmptyEntries);

        private Proverb[] Deck(uint state)
        {
            Proverb[] deck = (Proverb[])proverbs.Clone();
            for (int i = deck.Length - 1; i > 0; i--)
            {
                state += 0x6d2b79f5;
                uint word = (state ^ (state >> 15)) * (state | 1u);
                word ^= word + ((word ^ (word >> 7)) * (word | 61u));
                // Multiplying the 32-bit hash by i + 1 and keeping the high 32 bits maps it into
                // 0..i; for example, a hash of 2^31 with i = 9 gives 5.
                int swap = (int)((ulong)(word ^ (word >> 14)) * (uint)(i + 1) >> 32);
                Proverb held = deck[i];
                deck[i] = deck[swap];
                deck[swap] = held;
            }
            return deck;
        }
    }
}
