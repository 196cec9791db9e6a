/*
 * Checks, one rule per test, how the call logger reads its log files. CallParser.AnalyseFile names
 * a file's format from its lines, and CheckDateFormat picks a date culture by matching the header
 * date against the date in the file name. The standard, real-time and SL-1 parsers write rows to
 * the calls table, which the tests read back through Support.Query. Program.OtherVersionIsNewer
 * compares version strings, and UnattendedProcesses picks the files still waiting to be processed.
 * Tests that touch files or the database begin with Support.Fresh, and the fixture runs its tests
 * one at a time.
 */
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using BCMCallLogger;
using BCMCallLogger.Classes;
using NUnit.Framework;

namespace Tests
{
    /// <summary>
    /// The rules the call logger's jobs rest on: format and date detection, version comparison,
    /// the real-time and SL-1 event rules, skipping processed files.
    /// </summary>
    [TestFixture, NonParallelizable]
    public class CallLoggerRuleTests
    {
        [Test]
        public void AnalyseFileTellsTheFormats()
        {
            Support.Fresh();
            CallParser cp = CallParser.Instance();
            Assert.AreEqual("NORSTARSTANDARD", cp.AnalyseFile(Support.WriteLog("a", Support.StandardLog)));
            // A single call line using the labels LIGNE and POSTE is still expected to read as the
            // standard format.
            Assert.AreEqual("NORSTARSTANDARD", cp.AnalyseFile(Support.WriteLog("b", "001 10:30:15 LIGNE = 001 POSTE = 221 IN 00:00:01 00:00:02")));
            Assert.AreEqual("NORSTARREALTIME", cp.AnalyseFile(Support.WriteLog("c", Support.RealTime("070513", "103015", "001", "", "1", "", "G"))));
            // A file holding both a real-time record and a standard line is expected to come out
            // as NORSTARALL rather than as either single format.
            Assert.AreEqual("NORSTARALL", cp.AnalyseFile(Support.WriteLog("d", Support.RealTime("070513", "103015", "001", "", "1", "", "G"), Support.StandardLog[1])));
            Assert.AreEqual("SL-1", cp.AnalyseFile(Support.WriteLog("e", Support.Sl1("N", "DN221", "T001", "3/31", "16:38", "00:02:30", "1"))));
            // A file with only the first line of the standard sample and no call lines counts as
            // EMPTYLOG, while a file with no lines at all is BLANKFILE.
            Assert.AreEqual("EMPTYLOG", cp.AnalyseFile(Support.WriteLog("f", Support.StandardLog[0])));
            Assert.AreEqual("BLANKFILE", cp.AnalyseFile(Support.WriteLog("g")));
            Assert.AreEqual("NONE", cp.AnalyseFile(Support.WriteLog("h", "hello", "1234")));
            Assert.AreEqual("NORSTARCLID", cp.AnalyseFile(Support.WriteLog("i", "001 10:30:15 CLID 5551234")));
        }

        [Test]
        public void CheckDateFormatReadsTheHeaderAgainstTheFileName()
        {
            Support.Fresh();
            CallParser cp = CallParser.Instance();
            // Record.20130705123456 carries 2013-07-05. A header of 05/07/13 only fits that date
            // as day/month/year, so en-GB is chosen; 07/05/13 fits as month/day/year, giving
            // en-US.
            Assert.AreEqual("en-GB", cp.CheckDateFormat(Support.WriteLog("Record.20130705123456", "---------- 05/07/13 ----------")).Name);
            Assert.AreEqual("en-US", cp.CheckDateFormat(Support.WriteLog("Record.20130705123457", "---------- 07/05/13 ----------")).Name);
            // 13/07/05 fits only with the year first, and the returned culture carries the
            // yy/MM/dd short date pattern.
            Assert.AreEqual("yy/MM/dd", cp.CheckDateFormat(Support.WriteLog("Record.20130705123458", "---------- 13/07/05 ----------")).DateTimeFormat.ShortDatePattern);
            // Record.201307 has no full date to match against, and the expected result is en-US
            // even though the header would read as en-GB.
            Assert.AreEqual("en-US", cp.CheckDateFormat(Support.WriteLog("Record.201307", "---------- 05/07/13 ----------")).Name);
        }

        [Test]
        public void StandardParserReadsDatesInTheDetectedFormat()
        {
            Support.Fresh();
            CallParserNorstarStandard parser = CallParserNorstarStandard.Instance();
            parser.ActiveConnection = Support.Connection();
            // With DateFormat null, the parser detects the culture itself: the header 13/07/05
            // against the file name's 2013-07-05 reads as yy/MM/dd, giving 5 July.
            parser.DateFormat = null;
            parser.ParseFile(Support.WriteLog("Record.20130705123456", "---------- 13/07/05 ----------", Support.StandardLog[2]));
            // A set DateFormat is used for a file with no date in its name, and en-US reads
            // 05/07/13 as 7 May.
            parser.DateFormat = CultureInfo.GetCultureInfo("en-US");
            parser.ParseFile(Support.WriteLog("Other.log", "---------- 05/07/13 ----------", Support.StandardLog[2]));
            parser.ActiveConnection.Close();
            var dates = Support.Query("select CallDateTime from calls order by id").Select(r => (DateTime)r[0]).ToArray();
            Assert.AreEqual(new[] { new DateTime(2013, 7, 5, 11, 0, 0), new DateTime(2013, 5, 7, 11, 0, 0) }, dates);
        }

        [Test]
        public void OtherVersionIsNewerComparesNumerically()
        {
            // 1.10 is newer than 1.9 because the parts are compared as numbers; a text comparison
            // would put 1.10 first.
            Assert.IsTrue(Program.OtherVersionIsNewer("1.9", "1.10"));
            Assert.IsTrue(Program.OtherVersionIsNewer("1.9.9", "2.0"));
            // 2.0.0 is not newer than 2, so trailing zero parts don't make a version newer, and a
            // non-numeric version is not taken as newer.
            Assert.IsFalse(Program.OtherVersionIsNewer("2", "2.0.0"));
            Assert.IsFalse(Program.OtherVersionIsNewer("1.0", "die"));
            Assert.IsFalse(Program.OtherVersionIsNewer("1.2", "1.1"));
        }

        [Test]
        public void RealTimeEventsMakeCallsTransfersAndNoAnswers()
        {
            Support.Fresh();
            CallParserNorstarRealTime parser = CallParserNorstarRealTime.Instance();
            parser.ActiveConnection = Support.Connection();
            // Seven records on two lines are all counted as read, though only three calls result.
            int records = parser.ParseFile(Support.WriteLog("RTRecord.20130705000000",
                Support.RealTime("070513", "103015", "001", "", "5551234", "", "G"),
                Support.RealTime("070513", "103020", "001", "", "5551234", "2000", "D"),
                Support.RealTime("070513", "103027", "001", "221", "5551234", "", "A"),
                Support.RealTime("070513", "103100", "001", "222", "5551234", "", "T"),
                Support.RealTime("070513", "103245", "001", "222", "5551234", "", "R"),
                Support.RealTime("070513", "110000", "002", "", "5559999", "", "G"),
                Support.RealTime("070513", "110030", "002", "", "5559999", "", "N")));
            parser.ActiveConnection.Close();
            Assert.AreEqual(7, records);
            var rows = Support.Query("select Line, Stn, Type, Result, CalledID, Ring_Duration, Call_Duration from calls order by id");
            // The first call rings 12 seconds, from 10:30:15 to 10:30:27, and lasts 45, from
            // 10:30:15 to 10:31:00, where the record for station 222 ends it as Transferred. Its
            // CalledID 2000 comes from the second record.
            Assert.AreEqual(new object[] { "001", "221", (short)CallTypes.Incoming, (short)CallResults.Transferred, "2000", 12, 45 }, rows[0]);
            // The transfer continues as its own FromTransfer call for station 222, lasting 105
            // seconds from 10:31:00 to 10:32:45, and keeps the CalledID.
            Assert.AreEqual(new object[] { "001", "222", (short)CallTypes.FromTransfer, (short)CallResults.Released, "2000", 0, 105 }, rows[1]);
            Assert.AreEqual(new object[] { "002", "", (short)CallTypes.Incoming, (short)CallResults.NoAnswer, "", 30, 0 }, rows[2]);
            Assert.AreEqual(3, rows.Count);
        }

        [Test]
        public void Sl1RecordsMakeCompletedAndStartEndCalls()
        {
            Support.Fresh();
            CallParserNorstarSL1 parser = CallParserNorstarSL1.Instance();
            parser.ActiveConnection = Support.Connection();
            // a file that fails to parse leaves the connection free for the next
            Assert.Throws<FormatException>(() => parser.ParseFile(Support.WriteLog("Record.20140331000001", Support.Sl1("N", "DN221", "T001", "3/31", "16:38", "0x:02:30", "5559876"))));
            // The expected year 2014 matches the file name, since the records themselves carry
            // only month/day.
            parser.ParseFile(Support.WriteLog("Record.20140331000000",
                Support.Sl1("N", "DN221", "T001", "3/31", "16:38", "00:02:30", "5559876"),
                Support.Sl1("N", "T002", "DN222", "3/31", "17:00", "00:01:00", ""),
                Support.Sl1("S", "DN223", "T003", "3/31", "18:00", "", "5551111"),
                Support.Sl1("E", "DN223", "T003", "3/31", "18:03", "", ""),
                Support.Sl1("E", "DN224", "T004", "3/31", "18:04", "", "")));
            parser.ActiveConnection.Close();
            var rows = Support.Query("select CallDateTime, Line, Stn, Type, CalledID, Call_Duration from calls order by id");
            Assert.AreEqual(new object[] { new DateTime(2014, 3, 31, 16, 38, 0), "001", "221", (short)CallTypes.Outgoing, "5559876", 150 }, rows[0]);
            // With the trunk first, the call is Incoming and lasts 60 seconds.
            Assert.AreEqual(new object[] { new DateTime(2014, 3, 31, 17, 0, 0), "002", "222", (short)CallTypes.Incoming, "", 60 }, rows[1]);
            // An S record and a later E record for the same parties form one call, dated at the
            // start and lasting 180 seconds from 18:00 to 18:03, with the number from the S
            // record.
            Assert.AreEqual(new object[] { new DateTime(2014, 3, 31, 18, 0, 0), "003", "223", (short)CallTypes.Outgoing, "5551111", 180 }, rows[2]);
            // The lone E record for DN224 has no start and makes no row.
            Assert.AreEqual(3, rows.Count);
        }

        [Test]
        public void ProcessedFilesAreSkippedWhateverTheirCase()
        {
            Settings settings = Support.Fresh();
            Support.WriteLog("StdRecord.20130705120000", Support.StandardLog);
            Support.WriteLog("Other.txt", Support.StandardLog);
            UnattendedProcesses up = UnattendedProcesses.Instance(settings);
            up.appSettings = settings;
            // Only the StdRecord file is picked, and Other.txt in the same folder is passed over.
            CollectionAssert.AreEqual(new[] { "StdRecord.20130705120000" }, up.getFilesToProcess());
            // The files table holds the name in upper case, and the file still drops out of the
            // list, so processed names are matched without regard to case.
            Support.Execute("insert into files (filename, modified_date, date_processed, number_items) values ('STDRECORD.20130705120000', now(), now(), 3)");
            CollectionAssert.IsEmpty(up.getFilesToProcess());
            // With a log path that doesn't exist, Instance returns null instead of an object.
            settings.LogFilePath = Path.Combine(Support.Home, "missing");
            Assert.IsNull(UnattendedProcesses.Instance(settings));
        }
    }
}
