/*
 * Round-trips viewer events through a file. WriteEvents builds one line per user with
 * EventsGenerator and appends it to a fresh file. The tests then read that file back with the
 * key-driven reader and with the frame-driven reader, and check the decoded fields and the file
 * being emptied. A third test feeds a hand-written line straight to the parser to check
 * case-insensitive keys and the escape markers.
 */
using EventsIO;
using EventsIO.Interfaces;
using System.Collections.Generic;
using System.IO;
using Xunit;

namespace Core.Tests
{
    public class EventsIOTests
    {
        /// <summary>
        /// Every field is set again before each Generate call, so each line carries the same cost,
        /// event id, language and extra info and differs only in the user. The values hold '&amp;'
        /// and '=' so the tests can check that they survive encoding.
        /// </summary>
        static string WriteEvents(params string[] users)
        {
            var path = Path.Combine(Files.NewDir(), "events.txt");
            var gen = new EventsGenerator();
            foreach (var user in users)
            {
                gen.SetUsername(user);
                gen.SetCost("100");
                gen.SetEventID("spawn=5");
                gen.SetLang("en");
                gen.SetExtraInfo("a=b&c");
                // appended a line at a time, as the client's file sender does
                using (var sw = new StreamWriter(path, true))
                    sw.WriteLine(gen.Generate());
            }
            return path;
        }

        [Fact]
        public void GeneratedLine_ReadBackByKeyReader_AndFileEmptied()
        {
            var path = WriteEvents("Bob&Co", "Ann");
            var got = new List<IEventsData>();

            // got.Add is the callback that receives each parsed event, so the list order is the
            // order in which the reader dispatched them.
            new EventsReaderOnKey(got.Add, new EventsDataParser()).ReadAndProcessAllOnKey(path);

            Assert.Equal(new[] { "Bob&Co", "Ann" }, got.ConvertAll(e => e.Username));
            Assert.Equal(("100", "spawn=5", "en", "a=b&c"), (got[0].Cost, got[0].EventID, got[0].Lang, got[0].ExtraInfo));
            // A zero-length file after reading means the consumed lines are gone and a second read
            // would not dispatch them again.
            Assert.Equal(0, new FileInfo(path).Length);
        }

        [Fact]
        public void FrameReader_ReadsEveryCheckPeriod_ThenOneEventPerDelay()
        {
            var path = WriteEvents("first", "second");
            var got = new List<string>();
            // With checkPeriod 2 and delay 1, the test treats each argument as the seconds passed
            // since the previous call. At 1.5 s nothing has been read. At 2.0 s the file is read
            // and emptied and the first event goes out. At 2.6 s nothing more has happened, and at
            // 3.0 s, one delay after the first event, the second one goes out.
            var reader = new EventsReaderOnFrame(path, e => got.Add(e.Username), new EventsDataParser(), checkPeriod: 2, delay: 1, initDelay: 0.5f);

            reader.ReadAndProcessAllWithDelayOnFrame(1.5f);
            Assert.Empty(got);
            Assert.NotEqual(0, new FileInfo(path).Length);
            reader.ReadAndProcessAllWithDelayOnFrame(0.5f);
            Assert.Equal(new[] { "first" }, got);
            Assert.Equal(0, new FileInfo(path).Length);
            reader.ReadAndProcessAllWithDelayOnFrame(0.6f);
            Assert.Single(got);
            reader.ReadAndProcessAllWithDelayOnFrame(0.4f);
            Assert.Equal(new[] { "first", "second" }, got);
        }

        [Fact]
        public void Parser_KeysInAnyCase_SkipsUnknownAndEmpty()
        {
            // The line has keys in mixed case, an unknown key Foo, an empty cost, and a trailing
            // "&&" that yields empty pairs; %encode_amp% and %encode_equal% stand for '&' and '='.
            var e = new EventsDataParser().ParseEvent("USERNAME=u%encode_amp%1&EventId=e&Foo=bar&cost=&LANG=ru&extrainfo=x%encode_equal%y&&");

            // Cost stays null because its pair had no value, and the Foo pair and the empty pairs
            // are dropped without error.
            Assert.Equal(("u&1", "e", null, "ru", "x=y"), (e.Username, e.EventID, e.Cost, e.Lang, e.ExtraInfo));
        }
    }
}
