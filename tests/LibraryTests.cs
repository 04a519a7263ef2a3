/*
 * Tests for Library cover loading the embedded collection, the daily pick, the practice deck, and
 * the Searchable and Parts text helpers. Several tests compare against a second Load to show that
 * results depend only on the date, not on instance state.
 */
using System;
using System.IO;
using System.Linq;
using Xunit;

namespace MonProverbs.Tests
{
    public class LibraryTests
    {
        private static readonly DateTime Day = new(2026, 12, 13);

        [Fact]
        public void LoadReadsTheEmbeddedCollection()
        {
            Library library = Library.Load();
            Assert.NotEmpty(library.proverbs);
            // The Letters filter on Browse finds a proverb through the n of its letter.
            Assert.All(library.proverbs, proverb => Assert.Contains(library.letters, letter => letter.n == proverb.n));
            // Saving creates a file named by the id, so ids must be distinct file names.
            Assert.Equal(library.proverbs.Length, library.proverbs.Select(proverb => proverb.id).Distinct().Count());
            Assert.All(library.proverbs, proverb => Assert.Equal(-1, proverb.id.IndexOfAny(Path.GetInvalidFileNameChars())));
        }

        [Fact]
        public void DailyIsStableAndGoesThroughEveryProverb()
        {
            Library library = Library.Load();
            // Adding 20 hours stays on the same day, so Daily must follow the date rather than the
            // time.
            Assert.Equal(library.Daily(Day).id, Library.Load().Daily(Day.AddHours(20)).id);
            int count = library.proverbs.Length;
            Proverb[] days = Enumerable.Range(0, count).Select(day => library.Daily(Day.AddDays(day))).ToArray();
            // Consecutive days, as many as there are proverbs, give that many distinct proverbs,
            // so none repeats before all are shown.
            Assert.Equal(count, days.Distinct().Count());
        }

        [Fact]
        public void DailyWrapsBefore1970()
        {
            Library library = Library.Load();
            DateTime epoch = new(1970, 1, 1);
            // Day -1 before 1970-01-01 lands on the last index, length-1. This shows the day index
            // wraps to a non-negative remainder.
            Assert.Same(library.Daily(epoch.AddDays(library.proverbs.Length - 1)), library.Daily(epoch.AddDays(-1)));
        }

        [Fact]
        public void PracticeDealsOneDeckADayOfSeveralWordProverbs()
        {
            Library library = Library.Load();
            Proverb[] deck = library.Practice(Day);
            Assert.Equal(deck.Select(proverb => proverb.id), Library.Load().Practice(Day).Select(proverb => proverb.id));
            Assert.All(deck, proverb => Assert.True(Library.Parts(proverb).Length > 1));
            // The deck holds no proverb twice.
            Assert.Equal(deck.Length, deck.Distinct().Count());
            // The sample has more than ten such proverbs, so the cap is what stops the deck.
            Assert.Equal(10, deck.Length);
        }

        [Fact]
        public void SearchableDropsOnlySpacingAndInvisibleJoiners()
        {
            // Space, tab, newline, U+200B, U+200C, U+200D and U+FEFF go, while U+200E and U+2060
            // stay.
            Assert.Equal("ဘာသာမန်\u200e\u2060x", Library.Searchable(" ဘာ\u200bသာ\tမန်\u200c\u200d\uFEFF\n\u200e\u2060x"));
        }

        [Fact]
        public void PartsSplitOnAnyWhiteSpace()
        {
            Proverb proverb = new() { text = " ဍာ်  ဂၠိုင်\tကာ\nဂၠိုင်\u00a0ဘာသာ\u200bမန် " };
            // A no-break space splits, but U+200B does not. Runs of white space and spaces at the
            // ends leave no empty parts.
            Assert.Equal(new[] { "ဍာ်", "ဂၠိုင်", "ကာ", "ဂၠိုင်", "ဘာသာ\u200bမန်" }, Library.Parts(proverb));
        }
    }
}
