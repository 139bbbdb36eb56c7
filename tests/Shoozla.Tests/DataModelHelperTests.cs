/*
 * Checks three data model helpers: a trace listener that writes to a text file, string helpers
 * that build and split search keys and strip characters from text for the web, and a statistics
 * logger's whole-number success and error percentages. Each test builds its own objects; only the
 * trace test touches shared state, through the process-wide Trace listeners.
 */
namespace Shoozla.Tests
{
    using System;
    using System.Diagnostics;
    using System.Globalization;
    using System.IO;
    using System.Threading;
    using Shoozla.DataModel;
    using Shoozla.DataModel.Helper;
    using Xunit;

    public class DataModelHelperTests
    {
        [Fact]
        public void TxtTraceListenerWritesEachTraceLineAfterTimeAndThread()
        {
            string path = Path.GetTempFileName();
            // The test never adds the listener to Trace.Listeners itself, so the two writes can
            // only reach the file if the constructor registers it.
            var listener = new TxtTraceListener(path);
            try
            {
                Trace.WriteLine("first entry");
                Trace.WriteLine("second entry");
                listener.Flush();
            }
            finally
            {
                // Removing the listener before closing it keeps traces from later tests out of a
                // closed listener whose file is deleted below.
                Trace.Listeners.Remove(listener);
                listener.Close();
            }

            string[] lines = File.ReadAllLines(path);
            File.Delete(path);
            string thread = Thread.CurrentThread.ManagedThreadId.ToString();
            // The thread id is padded with dashes to five characters, e.g. id "9" gives "[9----] |
            // " before the message.
            string expectedMark = "[" + thread + new string('-', Math.Max(0, 5 - thread.Length)) + "] | ";
            foreach (var line in new[] { "first entry", "second entry" })
            {
                string written = Array.Find(lines, l => l.EndsWith(expectedMark + line, StringComparison.Ordinal));
                Assert.NotNull(written);
                // The timestamp is taken as everything before the first '[' and parsed with the
                // current culture, then must lie within a minute of now.
                DateTime time = DateTime.Parse(written.Substring(0, written.IndexOf('[')), CultureInfo.CurrentCulture);
                Assert.True(Math.Abs((DateTime.Now - time).TotalMinutes) < 1);
            }
        }

        [Fact]
        public void SearchKeysSplitBackIntoTheirNamesAndWebStringsDropUnsafeCharacters()
        {
            string key = StringHelper.ConcatenateNames("The Beatles", "Abbey Road");
            Assert.Equal(new[] { "The Beatles", "Abbey Road" }, StringHelper.GetSeparatedNames(key));
            // Brackets, braces, backslash, pipe, caret and backtick are dropped while parentheses
            // stay: "[Help] {(Live)} \and| ^more`" becomes "Help (Live) and more".
            Assert.Equal("Help (Live) and more", @"[Help] {(Live)} \and| ^more`".PrepareStringForWeb());
        }

        [Fact]
        public void StatisticsLoggerPercentagesAreWholePercentOfMatchedFiles()
        {
            var stats = new StatisticsLogger();
            // With no files searched, the percentage is 0, not a division failure.
            Assert.Equal(0, stats.SuccessPercentuage);

            stats.TotalSearchedFiles = 3;
            stats.FileMatched = 2;
            // 2 of 3 is 66.67 %, cut down to 66, and the error share is the rest, 34, not 33.
            Assert.Equal(66, stats.SuccessPercentuage);
            Assert.Equal(34, stats.ErrorPercentuage);
        }
    }
}
