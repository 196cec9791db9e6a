/*
 * Drives the call logger end to end and checks what each job leaves behind. Every test except B15
 * starts from Support.Fresh settings. A test then writes call logs and takes one of three routes:
 * it calls private form handlers by name through reflection, runs Program.Main, or starts the
 * executable as its own process. It then checks exit codes, the program's log file and the calls
 * and files tables. Each FormDriver wraps the calls that open dialogs and is given lambdas that
 * return true only for the form they act on; after the call, its Seen[0] is compared with the text
 * of the first message. Both fixtures are non-parallel and ordered, so the exit-dialog test in
 * CallLoggerExitTests runs after these.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Windows.Forms;
using BCMCallLogger;
using BCMCallLogger.Classes;
using BCMCallLogger.Forms;
using Heijden.DNS;
using NUnit.Framework;

namespace Tests
{
    /// <summary>
    /// One test a job of the BCM Call Logger (B1-B15), each started as the program starts it.
    /// </summary>
    [TestFixture, NonParallelizable, Order(1)]
    public class CallLoggerJobTests
    {
        /// <summary>
        /// Program's type is looked up by name in the program's assembly; Main and
        /// HandleUnhandledException are both invoked on it through Support.Call.
        /// </summary>
        private static readonly Type ProgramType = typeof(Util).Assembly.GetType("BCMCallLogger.Program");

        /// <summary>
        /// appSettings is set before Show or Application.Run, so the form's Load reads these
        /// settings (see ReportingTab).
        /// </summary>
        private static frmMain MainForm(Settings settings)
        {
            frmMain main = new frmMain();
            main.appSettings = settings;
            return main;
        }

        private static void ImportStandardLog()
        {
            ImportLog("StdRecord.20130705120000", Support.StandardLog);
        }

        /// <summary>
        /// Imports a log through the parser alone, without any form. The connection is closed after
        /// each file, so every import gives the parser from CallParser.Instance() a new one.
        /// DateFormat is reset to null on each call, which clears any format an earlier import left
        /// on that parser.
        /// </summary>
        private static void ImportLog(string name, params string[] lines)
        {
            CallParser cp = CallParser.Instance();
            cp.ActiveConnection = Support.Connection();
            cp.DateFormat = null;
            cp.ParseFile(Support.WriteLog(name, lines));
            cp.ActiveConnection.Close();
        }

        [Test]
        public void B1_StartShowsDemoDaysThenMainWindowWithFourTabs()
        {
            // The first run lies ten days back, and the demo message is expected to report 20 days
            // remaining.
            Support.Fresh(DateTime.Now.AddDays(-10));
            int tabs = 0;
            // The first handler answers the demo message with OK. The second handles only frmMain:
            // it reads the tab count of the private tabMain, then closes the form so that Main's
            // message loop ends and the call returns.
            using (FormDriver driver = new FormDriver(FormDriver.Answer(DialogResult.OK),
                f => { if (!(f is frmMain)) return false; tabs = ((TabControl)Support.Field(f, "tabMain")).TabCount; f.Close(); return true; }))
            {
                // Main takes a string array; casting it to object passes the empty array as the
                // one argument rather than spreading it as the argument list.
                Support.Call(ProgramType, "Main", (object)new string[0]);
                StringAssert.StartsWith("You have 20 days remaining", driver.Seen[0]);
            }
            Assert.AreEqual(4, tabs);
        }

        [Test]
        public void B2_HelpArgumentShowsTheHelpBox()
        {
            Support.Fresh();
            using (FormDriver driver = new FormDriver(FormDriver.Answer(DialogResult.OK)))
            {
                // /? is passed the same way, as Main's single string-array argument.
                Support.Call(ProgramType, "Main", (object)new[] { "/?" });
                StringAssert.Contains("/processlogs - Process all new log files and exit", driver.Seen[0]);
            }
        }

        [Test]
        public void B3_ProcessLogsImportsEachNewFileOnceAndExitsWithTheCount()
        {
            Support.Fresh();
            Support.WriteLog("StdRecord.20130705120000", Support.StandardLog);
            // The second log is the standard log with its first line replaced by a month-first
            // header.
            Support.WriteLog("UsRecord.20130705130000", new[] { "---------- 07/05/13 ----------" }.Concat(Support.StandardLog.Skip(1)).ToArray());
            // A third log, in the real-time record format: two records for the same number, the
            // first with no station and the second with station 221.
            Support.WriteLog("RTRecord.20130705000000", Support.RealTime("070513", "103015", "001", "", "5551234", "", "G"),
                Support.RealTime("070513", "103245", "001", "221", "5551234", "", "R"));
            // notes.txt is expected not to count, since the first run must exit with 3, one for
            // each log file.
            Support.WriteLog("notes.txt", "not a log");

            // each file's date format is detected from that file
            Process first = Support.Start("/processlogs");
            first.WaitForExit();
            Assert.AreEqual(3, first.ExitCode);
            // Every call must fall on one day, which holds only if the month-first header of the
            // second log was read as month first.
            CollectionAssert.AreEqual(new[] { new DateTime(2013, 7, 5) }, Support.Query("select distinct date(CallDateTime) from calls").Select(r => r[0]));
            Assert.AreEqual(7L, Convert.ToInt64(Support.Query("select count(*) from calls")[0][0]));

            // A second run finds no new files even with /forceuk, so it exits with 0; the
            // program's log file must still hold the count of three processed files.
            Process second = Support.Start("/processlogs /forceuk");
            second.WaitForExit();
            Assert.AreEqual(0, second.ExitCode);
            StringAssert.Contains("3 log file(s) were processed", File.ReadAllText(Util.LogFileName));
        }

        [Test]
        public void B3_ExpiredDemoProcessesNothing()
        {
            // the demo ends once 31 days have passed since the first run
            Support.Fresh(DateTime.Now.AddDays(-31).AddMinutes(-1));
            Support.WriteLog("StdRecord.20130705120000", Support.StandardLog);
            Process run = Support.Start("/processlogs");
            run.WaitForExit();
            // 255 is the exit code expected when the demo has ended.
            Assert.AreEqual(255, run.ExitCode);

            // so does it for a settings file that holds no first run
            Support.Fresh();
            // Rewrites the settings file without its FirstRun= line.
            File.WriteAllLines(Settings.FileName, File.ReadAllLines(Settings.FileName).Where(l => !l.StartsWith("FirstRun=")));
            run = Support.Start("/processlogs");
            run.WaitForExit();
            Assert.AreEqual(255, run.ExitCode);
            // The files table stays empty, so neither run imported anything.
            Assert.AreEqual(0L, Convert.ToInt64(Support.Query("select count(*) from files")[0][0]));
        }

        [Test]
        public void B4_FirstRunWizardSavesTheAdvancedDatabaseAndLogFolder()
        {
            Settings settings = Support.Fresh();
            // With both saved paths set to n/a, the wizard is expected to open when the main form
            // runs.
            settings.DatabasePath = "n/a";
            settings.LogFilePath = "n/a";
            settings.Save();
            // frmMain gets a new Settings, which reads the n/a values just saved.
            frmMain main = MainForm(new Settings());
            // Clicks Advanced on the wizard. A nested driver then sets an ODBC connection on
            // frmWizardAdvanced and presses its OK.
            Action<Form> advancedOdbc = f =>
            {
                using (FormDriver advanced = new FormDriver(f2 =>
                {
                    if (!(f2 is frmWizardAdvanced)) return false;
                    ((frmWizardAdvanced)f2).SetConnectionType("odbc");
                    ((frmWizardAdvanced)f2).SetConnectionString(Support.Odbc);
                    Support.Click(f2, "cmdOK_Click");
                    return true;
                }))
                    Support.Click(f, "cmdDBAdvanced_Click");
            };
            // The database type after creating a file and after choosing one, each taken right
            // after Advanced has set ODBC.
            string[] typesOfFiles = new string[2];
            string cwd = Environment.CurrentDirectory;
            // The scratch folder becomes current. In it, master.md_ is the template that creating
            // a database copies (B5_CreateDatabase checks the copy), and call_log.mdb is an
            // existing file. The old folder is restored in finally.
            Environment.CurrentDirectory = Directory.CreateDirectory(Path.Combine(Support.Home, "wizard")).FullName;
            File.WriteAllText("master.md_", "template");
            File.WriteAllText("call_log.mdb", "existing");
            try
            {
                using (FormDriver driver = new FormDriver(
                    f =>
                    {
                        if (!(f is frmWizard)) return false;
                        // a database file created or chosen after Advanced is an access one
                        advancedOdbc(f);
                        // The save dialog titled Choose location for database is answered with its
                        // Save button.
                        using (FormDriver save = new FormDriver(FormDriver.Press("Choose location for database", "Save")))
                            Support.Click(f, "cmdCreateNew_Click");
                        typesOfFiles[0] = (string)Support.Field(f, "mDatabaseType");
                        advancedOdbc(f);
                        using (FormDriver open = new FormDriver(FormDriver.Press("Open", "Open")))
                            Support.Click(f, "cmdSelectExisting_Click");
                        typesOfFiles[1] = (string)Support.Field(f, "mDatabaseType");
                        // Advanced is chosen once more before Next, so ODBC is the type the wizard
                        // ends with and saves.
                        advancedOdbc(f);
                        Support.Click(f, "cmdNext_Click");
                        ((TextBox)Support.Field(f, "txtCurrentlySelectedLogPath")).Text = Support.LogDir;
                        typeof(frmWizard).GetField("mLogPath", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).SetValue(f, Support.LogDir);
                        Support.Click(f, "cmdNext_Click");
                        return true;
                    },
                    f => { if (!(f is frmMain)) return false; f.Close(); return true; }))
                {
                    // Runs the main form's message loop; the second handler closes frmMain after
                    // the wizard, which ends Run.
                    Application.Run(main);
                }
            }
            finally
            {
                Environment.CurrentDirectory = cwd;
            }
            // Creating or choosing a database file after Advanced turns the type back to access.
            Assert.AreEqual(new[] { "access", "access" }, typesOfFiles);
            // A new Settings reads back what the wizard saved.
            Settings saved = new Settings();
            Assert.AreEqual("odbc", saved.DatabaseType);
            Assert.AreEqual(Support.Odbc, saved.DatabasePath);
            Assert.AreEqual(Support.LogDir, saved.LogFilePath);
        }

        [Test]
        public void B5_AdvancedDatabaseSettingsAreSavedAndUsedByTheReports()
        {
            Settings settings = Support.Fresh();
            ImportStandardLog();
            settings.DatabasePath = "elsewhere.mdb";
            settings.DatabaseType = "access";
            frmMain main = MainForm(settings);
            // The private mDatabase is set to match the settings, so the change made below shows
            // up in it.
            typeof(frmMain).GetField("mDatabase", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).SetValue(main, "elsewhere.mdb");
            // Yes answers the message box the click shows; the second handler fills in
            // frmWizardAdvanced and presses OK.
            using (FormDriver driver = new FormDriver(FormDriver.Answer(DialogResult.Yes),
                f =>
                {
                    frmWizardAdvanced advanced = f as frmWizardAdvanced;
                    if (advanced == null) return false;
                    advanced.SetConnectionType("odbc");
                    advanced.SetConnectionString(Support.Odbc);
                    Support.Click(advanced, "cmdOK_Click");
                    return true;
                }))
            {
                Support.Click(main, "cmdAdvancedDatabase_Click");
            }
            // The ODBC choice is saved in the settings and is also taken into the form's own
            // mDatabase and mDatabaseType.
            Assert.AreEqual("odbc", new Settings().DatabaseType);
            Assert.AreEqual(Support.Odbc, Support.Field(main, "mDatabase"));
            Assert.AreEqual("odbc", Support.Field(main, "mDatabaseType"));
        }

        [Test]
        public void B6_WrongLicenceCodeIsRefusedAndNotSaved()
        {
            Settings settings = Support.Fresh();
            frmMain main = MainForm(settings);
            ((TextBox)Support.Field(main, "txtLicensee")).Text = "Some Company";
            ((TextBox)Support.Field(main, "txtLicenseCode")).Text = "0123456789ABCDEF0123456789ABCDEF";
            // OK dismisses the refusal message, whose text is checked from Seen[0].
            using (FormDriver driver = new FormDriver(FormDriver.Answer(DialogResult.OK)))
            {
                Support.Click(main, "cmdUpdateLicense_Click");
                StringAssert.StartsWith("The license entered does not appear to be valid", driver.Seen[0]);
            }
            // After the refusal the saved Licensee stays empty, and Util.CheckLicenseStatus also
            // refuses the same pair when called directly.
            Assert.AreEqual("", new Settings().Licensee);
            Assert.IsFalse(Util.CheckLicenseStatus("Some Company", "0123456789ABCDEF0123456789ABCDEF"));
        }

        [Test]
        public void B6_ExpiredDemoShowsTheLicenceDialogAndExits()
        {
            // Exactly 31 days since the first run, and no arguments on start.
            Support.Fresh(DateTime.Now.AddDays(-31));
            Process run = Support.Start("");
            // Waits up to 30 for a window titled Demo license expired and presses Escape. The
            // process must then exit on its own within 30000 ms, with code 0.
            Assert.IsTrue(Support.PressKeyIn("Demo license expired", 30, "Escape"), "licence dialog shown");
            Assert.IsTrue(run.WaitForExit(30000), "exits after the dialog");
            Assert.AreEqual(0, run.ExitCode);
        }

        [Test]
        public void B7_ProcessIndividualFileAutoDetectsTheFormat()
        {
            Settings settings = Support.Fresh();
            frmMain main = MainForm(settings);
            string log = Support.WriteLog("StdRecord.20130705120000", Support.StandardLog);
            ((TextBox)Support.Field(main, "txtFileToProcess")).Text = log;
            ((RadioButton)Support.Field(main, "radAutoFormat")).Checked = true;
            using (FormDriver driver = new FormDriver(FormDriver.Answer(DialogResult.OK)))
            {
                Support.Click(main, "cmdProcessFile_Click");
                StringAssert.Contains("3 lines of call data analysed", driver.Seen[0]);
            }
            var rows = Support.Query("select CallDateTime, Line, Stn, Type, CalledID, CallerID, Ring_Duration, Call_Duration from calls order by CallDateTime");
            Assert.AreEqual(3, rows.Count);
            Assert.AreEqual(new DateTime(2013, 7, 5, 10, 30, 15), rows[0][0]);
            // Columns follow the query's order; Type comes back as a short. The durations are
            // whole seconds: 12 and 150 are the 00:00:12 ring and 00:02:30 call that B12 sums for
            // station 221.
            Assert.AreEqual(new object[] { "001", "221", (short)0, "2000", "5551234", 12, 150 }, rows[0].Skip(1).ToArray());

            // the same file again asks first, and No keeps it out
            using (FormDriver driver = new FormDriver(FormDriver.Answer(DialogResult.No)))
                Support.Click(main, "cmdProcessFile_Click");
            Assert.AreEqual(3, Support.Query("select id from calls").Count);

            // Auto detects the next file's date format from that file
            ((TextBox)Support.Field(main, "txtFileToProcess")).Text = Support.WriteLog("UsRecord.20130705130000", "---------- 07/05/13 ----------", Support.StandardLog[1]);
            using (FormDriver driver = new FormDriver(FormDriver.Answer(DialogResult.OK)))
                Support.Click(main, "cmdProcessFile_Click");
            // The newest row carries the first call's time, so the month-first header was read as
            // month first.
            Assert.AreEqual(new DateTime(2013, 7, 5, 10, 30, 15), Support.Query("select CallDateTime from calls order by id desc")[0][0]);

            // Norstar All reads the dates in the chosen format; one record is analysed like any other
            ((RadioButton)Support.Field(main, "radNorstarAll")).Checked = true;
            ((RadioButton)Support.Field(main, "radDateFormatUK")).Checked = true;
            ((TextBox)Support.Field(main, "txtFileToProcess")).Text = Support.WriteLog("UkRecord.20250905130000", "---------- 05/09/25 ----------", Support.StandardLog[1]);
            using (FormDriver driver = new FormDriver(FormDriver.Answer(DialogResult.OK)))
            {
                Support.Click(main, "cmdProcessFile_Click");
                // The file holds a single call line, so 1 line is analysed.
                StringAssert.Contains("1 lines of call data analysed", driver.Seen[0]);
            }
            // With the UK choice, the header's first number is read as the day.
            Assert.AreEqual(new DateTime(2025, 9, 5, 10, 30, 15), Support.Query("select CallDateTime from calls order by id desc")[0][0]);
        }

        [Test]
        public void B8_ProcessSelectedImportsTheListedFiles()
        {
            Settings settings = Support.Fresh();
            Support.WriteLog("StdRecord.20130705120000", Support.StandardLog);
            // A second log in another record format, built by Support.Sl1, holding one call.
            Support.WriteLog("Record.20140331000000", Support.Sl1("N", "DN221", "T001", "3/31", "16:38", "00:02:30", "5559876"));
            frmMain main = MainForm(settings);
            // Points the private log folder at the test logs. The tab's Selected handler then
            // lists both unprocessed files.
            typeof(frmMain).GetField("mLogPath", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).SetValue(main, Support.LogDir);
            Support.Call(main, "tabPageCallData_Selected");
            Assert.AreEqual(2, ((CheckedListBox)Support.Field(main, "clistFilesToProcess")).Items.Count);
            using (FormDriver driver = new FormDriver(FormDriver.Answer(DialogResult.OK)))
                Support.Click(main, "cmdProcessSelected_Click");
            // Each listed file is recorded once in files, and the list is empty after processing.
            Assert.AreEqual(2, Support.Query("select id from files").Count);
            Assert.AreEqual(0, ((CheckedListBox)Support.Field(main, "clistFilesToProcess")).Items.Count);
        }

        [Test]
        public void B9_HomeTabShowsQuickStats()
        {
            Settings settings = Support.Fresh();
            ImportStandardLog();
            frmMain main = MainForm(settings);
            // The driver closes frmMain as soon as it is shown, so Application.Run returns after
            // Load has filled the Home tab.
            using (FormDriver driver = new FormDriver(f => { if (!(f is frmMain)) return false; f.Close(); return true; }))
            {
                // The labels are checked in FormClosed, while they still hold what Load put there.
                main.FormClosed += (s, e) =>
                {
                    Assert.AreEqual("3", ((Label)Support.Field(main, "lblNumCallsValue")).Text);
                    Assert.AreEqual("1", ((Label)Support.Field(main, "lblNumFilesValue")).Text);
                    // Time out matches station 222's 00:01:05 call in B12, and time in matches
                    // station 221's 00:02:30 call.
                    Assert.AreEqual("0 hours, 1 min, 5 secs.", ((Label)Support.Field(main, "lblTotalTimeOutValue")).Text);
                    Assert.AreEqual("0 hours, 2 mins, 30 secs.", ((Label)Support.Field(main, "lblTotalTimeInValue")).Text);
                };
                Application.Run(main);
            }
        }

        /// <summary>
        /// frmMain shown (its Load reads the settings) with every period chosen on the Reporting tab.
        /// </summary>
        private static frmMain ReportingTab(Settings settings)
        {
            frmMain main = MainForm(settings);
            main.Show();
            ((RadioButton)Support.Field(main, "radPeriodAll")).Checked = true;
            return main;
        }

        /// <summary>
        /// Returns the newest open form of type T after the click. When the click opens nothing,
        /// this is an earlier form, which is how B10 sees that no form opened; with no form of that
        /// type at all, Last throws.
        /// </summary>
        private static T Opened<T>(object form, string handler) where T : Form
        {
            Support.Click(form, handler);
            return Application.OpenForms.OfType<T>().Last();
        }

        private static DataTable Rows(frmReport list)
        {
            // The grid's rows are the first table of the report form's private dsMain.
            return ((DataSet)Support.Field(list, "dsMain")).Tables[0];
        }

        /// <summary>
        /// Selects the first row whose column holds the value and clicks a menu item on it.
        /// </summary>
        private static frmReport LookUp(frmReport list, string column, string value, string handler)
        {
            DataGridView grid = (DataGridView)Support.Field(list, "gridReport");
            grid.ClearSelection();
            // Cells are read by column header name and compared as text. First throws when no row
            // matches, which fails the test.
            grid.Rows.Cast<DataGridViewRow>().First(r => Convert.ToString(r.Cells[column].Value) == value).Selected = true;
            return Opened<frmReport>(list, handler);
        }

        [Test]
        public void B10_CallListFiltersLooksUpAndExports()
        {
            Settings settings = Support.Fresh();
            ImportStandardLog();
            frmMain main = ReportingTab(settings);
            try
            {
                // With all periods and no filter, the list holds the standard log's three calls.
                frmReport all = Opened<frmReport>(main, "cmdReport_Click");
                Assert.AreEqual(3, Rows(all).Rows.Count);
                ((RadioButton)Support.Field(main, "radCallFilterOutgoing")).Checked = true;
                // Outgoing alone gives 1 call; incoming with transferred calls, below, gives 2.
                Assert.AreEqual(1, Rows(Opened<frmReport>(main, "cmdReport_Click")).Rows.Count);
                ((RadioButton)Support.Field(main, "radCallFilterIncoming")).Checked = true;
                ((CheckBox)Support.Field(main, "chkCallFilterIncomingTransferred")).Checked = true;
                Assert.AreEqual(2, Rows(Opened<frmReport>(main, "cmdReport_Click")).Rows.Count);
                ((RadioButton)Support.Field(main, "radPeriodBetween")).Checked = true;
                ((DateTimePicker)Support.Field(main, "dtpFrom")).Value = new DateTime(2014, 1, 1);
                ((DateTimePicker)Support.Field(main, "dtpTo")).Value = new DateTime(2014, 2, 1);
                // A range with no calls gives an empty list.
                frmReport none = Opened<frmReport>(main, "cmdReport_Click");
                Assert.AreEqual(0, Rows(none).Rows.Count);
                // a lookup on an empty list opens nothing
                Assert.AreSame(none, Opened<frmReport>(none, "lookupCallerToolStripMenuItem_Click"));

                // The lookups run on the first, unfiltered list: by caller, by called number and
                // by station.
                Assert.AreEqual(2, Rows(LookUp(all, "Incoming No.", "5551234", "lookupCallerToolStripMenuItem_Click")).Rows.Count);
                Assert.AreEqual(1, Rows(LookUp(all, "No. Called", "5559876", "lookupCalledNumberToolStripMenuItem_Click")).Rows.Count);
                Assert.AreEqual(2, Rows(LookUp(all, "Ext", "221", "allCallsToThisStationToolStripMenuItem_Click")).Rows.Count);

                string csv = Path.Combine(Support.Home, "export.csv");
                // exportGrid is private, so it is called by reflection with the file name and the
                // grid; it must return true.
                Assert.IsTrue((bool)Support.Call(all, "exportGrid", csv, Support.Field(all, "gridReport")));
                string[] lines = File.ReadAllLines(csv);
                Assert.AreEqual("Date/Time,Line,Ext,<=>,Result,No. Called,Incoming No.,Ring Time,Hold Time,Call Time", lines[0]);
                // A header line plus the three calls.
                Assert.AreEqual(4, lines.Length);
            }
            finally
            {
                // Closes every report form opened here, and the main form, even when an assertion
                // fails.
                foreach (Form f in Application.OpenForms.OfType<frmReport>().ToArray())
                    f.Close();
                main.Close();
            }
        }

        [Test]
        public void B11_OverviewExtensionAndLineReportsShowTheCalls()
        {
            Settings settings = Support.Fresh();
            ImportStandardLog();
            frmMain main = ReportingTab(settings);
            ((RadioButton)Support.Field(main, "radCallFilterIncoming")).Checked = true;
            // Reports 2 to 4 sit at combo indexes 0 to 2. The name array below is indexed by
            // reportNo, so its first two entries only fill places 0 and 1.
            foreach (int reportNo in new[] { 2, 3, 4 })
            {
                ((ComboBox)Support.Field(main, "cmbAdvancedReport")).SelectedIndex = reportNo - 2;
                frmCrystalViewer viewer = Opened<frmCrystalViewer>(main, "cmdAdvanced_Click");
                // The viewer's private crvMain shows the report as text.
                string text = ((Control)Support.Field(viewer, "crvMain")).Text;
                viewer.Close();
                // The incoming filter leaves one record in each report.
                StringAssert.Contains("1 records", text);
                StringAssert.Contains(new[] { "", "", "Overview.rpt", "ExtensionOverview.rpt", "LineOverview.rpt" }[reportNo], text);
            }
            main.Close();
        }

        [Test]
        public void B11_DisplayReportWithADatabaseSetAfterStartCountsTodaysCallsInTheLast30Days()
        {
            Settings settings = Support.Fresh();
            // A single incoming call, in a log whose name and day-first header carry today's date.
            ImportLog("StdRecord." + DateTime.Today.ToString("yyyyMMdd") + "000000", "---------- " + DateTime.Today.ToString("dd/MM/yy") + " ----------", "001 00:00:01 LINE = 001 STN = 221 IN  00:00:12 00:02:30 CLID 5551234");
            string database = settings.DatabasePath;
            // The form starts with a database path of n/a; the saved path is kept so it can be set
            // on the form after start.
            settings.DatabasePath = "n/a";
            frmMain main = MainForm(settings);
            main.Show();
            // the database is then set on the Settings tab
            typeof(frmMain).GetField("mDatabase", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).SetValue(main, database);
            ((RadioButton)Support.Field(main, "radPeriodMonth")).Checked = true;
            frmCrystalViewer viewer = Opened<frmCrystalViewer>(main, "cmdAdvanced_Click");
            string text = ((Control)Support.Field(viewer, "crvMain")).Text;
            viewer.Close();
            main.Close();
            StringAssert.Contains("Overview.rpt", text);
            StringAssert.Contains("1 records", text);
        }

        [Test]
        public void B12_CallDetailReportHasStationSubtotalsAndGrandTotals()
        {
            Settings settings = Support.Fresh();
            ImportStandardLog();
            frmMain main = ReportingTab(settings);
            ((ComboBox)Support.Field(main, "cmbAdvancedReport")).SelectedItem = "Call Detail Report";
            frmReportViewer viewer = Opened<frmReportViewer>(main, "cmdAdvanced_Click");
            string[] lines = viewer.Viewer.Text.Split(new[] { Environment.NewLine }, StringSplitOptions.None);
            viewer.Close();
            main.Close();
            // station subtotals: 221 rings 00:00:12 + 00:00:03 and talks 00:02:30 + 00:00:40
            string[] subtotals = lines.Where(l => !l.Contains("-20") && l.Contains(" 00:")).Select(l => string.Join(" ", l.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries))).ToArray();
            // Station 221: ring 12 + 3 = 15 seconds and call 2:30 + 0:40 = 3:10. If the line is
            // missing, the whole report is shown as the message.
            CollectionAssert.Contains(subtotals, "221 00:00:15 00:00:00 00:03:10", string.Join("\n", lines));
            CollectionAssert.Contains(subtotals, "222 00:00:00 00:00:00 00:01:05");
            // The last line is the grand total: ring 15 seconds, call 3:10 + 1:05 = 4:15.
            Assert.IsTrue(lines.Last().TrimEnd().EndsWith("00:00:15 00:00:00 00:04:15"), lines.Last());
        }

        [Test]
        public void B13_CheckinRunsOnTheWorkerOfflineAndTracesItsHardwareQueries()
        {
            // the program copied beside a .config naming a trace file, as a user sets it
            Support.Fresh(DateTime.Now.AddDays(-10));
            string dir = Path.Combine(Support.Home, "traced");
            Directory.CreateDirectory(dir);
            string exe = Path.Combine(dir, "BCMCallLogger.exe");
            string trace = Path.Combine(dir, "trace.log");
            // Copies the program and writes its .config with the empty traceFile value replaced by
            // the trace path.
            File.Copy(typeof(Settings).Assembly.Location, exe, true);
            File.WriteAllText(exe + ".config", File.ReadAllText(typeof(Settings).Assembly.Location + ".config")
                .Replace("key=\"traceFile\" value=\"\"", "key=\"traceFile\" value=\"" + trace + "\""));
            // Start's extra argument runs this copy instead of the built program.
            Process run = Support.Start("", exe);
            try
            {
                // Waits up to 30 for a window titled Demo license; no key is passed to it.
                Assert.IsTrue(Support.PressKeyIn("Demo license", 30), "demo days shown");
                Stopwatch watch = Stopwatch.StartNew();
                // Polls every 250 ms, for about 60 seconds at most, until the trace holds the
                // serial-number line.
                while (!(File.Exists(trace) && File.ReadAllText(trace).Contains("GetWindowsSerialNumber() threw")) && watch.Elapsed.TotalSeconds < 60)
                    System.Threading.Thread.Sleep(250);
                // Both hardware queries are expected to throw and be written to the trace rather
                // than shown.
                StringAssert.Contains("GetCpuIds() threw NotImplementedException", File.ReadAllText(trace));
                StringAssert.Contains("GetWindowsSerialNumber() threw", File.ReadAllText(trace));
                // its stages passed without a message box (which would hold the worker before these
                // lines) and the program goes on
                System.Threading.Thread.Sleep(1000);
                Assert.IsFalse(run.HasExited);
            }
            finally
            {
                // The program is still running at this point, so it is killed here.
                Run.Kill(run);
            }
        }

        [Test]
        public void B5_CreateDatabaseMakesTheNewAccessDatabaseTheOneInUse()
        {
            Settings settings = Support.Fresh();
            string cwd = Environment.CurrentDirectory;
            // Home becomes the current folder, so master.md_ is written there; the old folder is
            // restored in finally.
            Environment.CurrentDirectory = Support.Home;
            try
            {
                File.WriteAllText("master.md_", "template");
                frmMain main = MainForm(settings);
                using (FormDriver driver = new FormDriver(FormDriver.Press("Choose location for database", "Save")))
                    Support.Click(main, "cmdCreateDB_Click");
                // The new database is a copy of master.md_, and it becomes the access database in
                // use, both in Settings and in the form's field.
                Assert.AreEqual("template", File.ReadAllText(new Settings().DatabasePath));
                Assert.AreEqual("access", new Settings().DatabaseType);
                Assert.AreEqual("access", Support.Field(main, "mDatabaseType"));
            }
            finally
            {
                Environment.CurrentDirectory = cwd;
            }
        }

        [Test]
        public void B14_AboutBox()
        {
            Support.Fresh();
            frmMain main = MainForm(new Settings());
            string about = null;
            // Reads the About box text, then closes the box so the click returns.
            using (FormDriver driver = new FormDriver(f => { if (!(f is frmAbout)) return false; about = ((Label)Support.Field(f, "lblAbout")).Text; f.Close(); return true; }))
                Support.Click(main, "mnuHelpAbout_Click");
            StringAssert.Contains("Version 1.0.0\n", about);
        }

        [Test]
        public void B15_ResolverReadsTxtRecordsFromADnsServer()
        {
            // A local DNS server on port 5399 that answers one TXT record.
            Process dns = Run.Dnsmasq(5399, "--txt-record=www.product-vendor.example,valid");
            try
            {
                Resolver resolver = new Resolver(new IPEndPoint(IPAddress.Loopback, 5399));
                Response response = resolver.Query("www.product-vendor.example", QType.TXT, QClass.IN);
                // An empty Error means the query got an answer.
                Assert.AreEqual("", response.Error);
                Assert.AreEqual("valid", response.RecordsTXT.Single().TXT);
                // The record's name comes back fully qualified, with a trailing dot.
                Assert.AreEqual("www.product-vendor.example.", response.RecordsTXT[0].RR.NAME);
            }
            finally
            {
                Run.Kill(dns);
            }
        }
    }

    /// <summary>
    /// The unhandled-exception dialog ends with Application.Exit, which also ends any message
    /// loop after it, so this runs after the other fixtures that show forms.
    /// </summary>
    [TestFixture, NonParallelizable, Order(2)]
    public class CallLoggerExitTests
    {
        [Test]
        public void B14_UnhandledExceptionDialogIsShownAndLogged()
        {
            Support.Fresh();
            // The exception is HandleUnhandledException's one argument; closing the dialog lets
            // the call return.
            using (FormDriver driver = new FormDriver(f => { if (!(f is UnhandledExceptionForm)) return false; f.Close(); return true; }))
                Support.Call(typeof(Util).Assembly.GetType("BCMCallLogger.Program"), "HandleUnhandledException", new InvalidOperationException("broken on purpose"));
            // The log must get a Critical line with the exception's type and message.
            StringAssert.Contains("[Critical] Unhandled exception: System.InvalidOperationException: broken on purpose", File.ReadAllText(Util.LogFileName));
        }

    }

    public static class Run
    {
        /// <summary>
        /// Starts dnsmasq in the foreground with no upstream servers, hosts file or config file,
        /// listening only on loopback at the given port; the records are passed as extra arguments.
        /// The 700 ms sleep gives it time to bind, since nothing checks that it is ready.
        /// </summary>
        public static Process Dnsmasq(int port, string records)
        {
            ProcessStartInfo info = new ProcessStartInfo("dnsmasq", "--keep-in-foreground --no-resolv --no-hosts --no-daemon --conf-file=/dev/null --user=root --listen-address=127.0.0.1 --bind-interfaces --port=" + port + " " + records);
            info.UseShellExecute = false;
            info.RedirectStandardError = true;
            Process p = Process.Start(info);
            System.Threading.Thread.Sleep(700);
            return p;
        }

        /// <summary>
        /// Kills the process only if it is still running, then waits for its exit so it is gone
        /// before the next test.
        /// </summary>
        public static void Kill(Process p)
        {
            if (!p.HasExited)
                p.Kill();
            p.WaitForExit();
        }
    }
}
