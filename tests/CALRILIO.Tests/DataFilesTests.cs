/*
 * Reads the language and time-zone text files from the source folder in their code pages, splits
 * each line on '|' into a table, and asserts on those tables. Every literal LANGUAGE_TABLE index
 * in the sources must be present. Time-zone ids must run from 1 without gaps, and every PC zone
 * must map to one of those ids.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using Xunit;

namespace CALRILIO.Tests
{
    // The data files read at start, on a language switch and by the clock tab, parsed as the program parses them
    public class DataFilesTests
    {
        /// <summary>
        /// Five levels up from the test output folder, then src, so these tests depend on the build
        /// output staying at that depth below the repository.
        /// </summary>
        static readonly string SRC = Path.Combine(AppContext.BaseDirectory, "..", "..", "..", "..", "..", "src");

        static string[] ReadLines(string file, int codePage)
        {
            // Code pages 1252 and 936 are available to Encoding.GetEncoding on .NET Core only
            // after this provider is registered.
            Encoding.RegisterProvider(CodePagesEncodingProvider.Instance);
            return File.ReadAllLines(Path.Combine(SRC, file), Encoding.GetEncoding(codePage));
        }

        [Theory]
        [InlineData("English", 1252)]
        [InlineData("Portuguese", 1252)]
        [InlineData("Spanish", 1252)]
        [InlineData("Chinese", 936)]
        public void LanguageFile_HoldsEveryIndexTheCodeReads(string language, int codePage)
        {
            // As MainWindow.LanguageSelect
            Dictionary<int, string> table = new Dictionary<int, string>();
            foreach (string line in ReadLines("Languages/" + language + ".txt", codePage))
            {
                string[] tokens = line.Split('|');
                // Convert.ToInt32 throws on a non-numeric first field, tokens[1] throws on a line
                // with no '|', and Add throws on a repeated index, so each of these fails the
                // test.
                table.Add(Convert.ToInt32(tokens[0]), tokens[1]);
            }

            // GetFiles without a search option looks only at the top level of src. The pattern
            // matches only literal numbers, so an index built from a variable is not checked.
            IEnumerable<int> used = Directory.GetFiles(SRC, "*.cs")
                .SelectMany(f => Regex.Matches(File.ReadAllText(f), @"LANGUAGE_TABLE\[(\d+)\]").Select(m => int.Parse(m.Groups[1].Value)));
            Assert.Empty(used.Where(i => !table.ContainsKey(i)).Distinct());
            Assert.StartsWith("_", table[1]);
            // Split('.') gives more than one part only when the entry contains at least one '.'.
            Assert.All(new[] { 47, 171, 174 }, i => Assert.True(table[i].Split('.').Length > 1));
            // Throws, and so fails, if entry 132 is missing or empty.
            Assert.False(char.IsDigit(table[132][0]));
        }

        [Theory]
        [InlineData("English", 1252)]
        [InlineData("Portuguese", 1252)]
        [InlineData("Spanish", 1252)]
        [InlineData("Chinese", 936)]
        public void TimezoneFile_ParsesAndCoversEveryPcTimezone(string language, int codePage)
        {
            // As DeviceConfiguration.GetTimezones: ids 1 to N, unique TZ variables
            Dictionary<int, string> ids = new Dictionary<int, string>();
            Dictionary<string, int> vars = new Dictionary<string, int>();
            foreach (string line in ReadLines("Timezones/Timezones" + language + ".txt", codePage))
            {
                string[] words = line.Split('|');
                // A line with fewer than four fields throws here and fails the test.
                Assert.Contains(words[3], new[] { "0", "1" });
                // Pasted into the 09 set as text: no markup characters
                Assert.DoesNotContain(words[1] + words[2], c => "<>&".Contains(c));
                // Both Add calls throw on a repeat, so ids and TZ variables must each be unique
                // within one file.
                ids.Add(int.Parse(words[0]), words[1]);
                vars.Add(words[2], int.Parse(words[0]));
            }
            // Because the ids are unique, comparing them sorted with 1..Count proves there is no
            // gap. For example, ids 1, 2, 4 are compared with 1, 2, 3 and fail.
            Assert.Equal(Enumerable.Range(1, ids.Count), ids.Keys.OrderBy(i => i));

            Dictionary<string, int> pc = new Dictionary<string, int>();
            foreach (string line in ReadLines("Timezones/pcTimezones.txt", 1252))
            {
                string[] words = line.Split('|');
                // Keyed by the description in field 1, so two PC lines with the same description
                // fail.
                pc.Add(words[1], int.Parse(words[0]));
            }
            Assert.All(pc.Values, id => Assert.True(ids.ContainsKey(id)));
            Assert.Contains("(UTC-05:00) Eastern Time (US & Canada)", pc.Keys);
        }
    }
}
