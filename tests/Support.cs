/*
 * Test support for the call logger program. It provides a temporary home per test process holding
 * config and log folders, resets the ODBC test database tables, runs raw SQL, builds fixed-column
 * log records, reaches non-public fields and handlers by reflection, and runs the program as a
 * separate process while answering its windows. Fresh points XDG_CONFIG_HOME into Home and saves
 * Settings there, and Start hands the same variable to the child process, so test and program
 * share one settings folder. FormDriver answers modal dialogs from a Windows Forms timer, one
 * queued step at a time.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Odbc;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using BCMCallLogger.Classes;

namespace Tests
{
    /// <summary>
    /// The MariaDB test database (BCM_TEST_ODBC, by default bcm_test on localhost), a settings
    /// folder of the test's own, and ways to drive the program's forms and process.
    /// </summary>
    public static class Support
    {
        /// <summary>
        /// BCM_TEST_ODBC, when set, replaces the local default connection string.
        /// </summary>
        public static readonly string Odbc = Environment.GetEnvironmentVariable("BCM_TEST_ODBC")
            ?? "Driver={MariaDB Unicode};Server=localhost;Database=bcm_test;User=bcm;Password=bcm;";

        /// <summary>
        /// The process id in the folder name keeps concurrent test runs from sharing settings or
        /// logs.
        /// </summary>
        public static readonly string Home = Path.Combine(Path.GetTempPath(), "bcm-tests-" + Process.GetCurrentProcess().Id);

        public static string LogDir
        {
            get { return Path.Combine(Home, "logs"); }
        }

        /// <summary>
        /// Empty tables, an empty log folder and settings that point at both.
        /// </summary>
        public static Settings Fresh(DateTime? firstRun = null)
        {
            // Set before Settings is touched, so the file deleted below and the one saved
            // afterwards are in this test's home.
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", Path.Combine(Home, ".config"));
            // Deleting and recreating the folder empties it of logs from earlier tests.
            if (Directory.Exists(LogDir))
                Directory.Delete(LogDir, true);
            Directory.CreateDirectory(LogDir);
            if (File.Exists(Settings.FileName))
                File.Delete(Settings.FileName);
            Execute("delete from calls", "delete from files");
            Settings settings = new Settings();
            settings.LogFilePath = LogDir;
            settings.DatabasePath = Odbc;
            settings.DatabaseType = "odbc";
            settings.FirstRun = firstRun ?? DateTime.Now;
            settings.Save();
            // The caller gets a new instance created after the save rather than the object that
            // was saved.
            return new Settings();
        }

        /// <summary>
        /// All statements run in order on one connection opened for this call; an exception stops
        /// the rest.
        /// </summary>
        public static void Execute(params string[] sql)
        {
            using (OdbcConnection con = new OdbcConnection(Odbc))
            {
                con.Open();
                foreach (string s in sql)
                    new OdbcCommand(s, con).ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Each row becomes an object array of FieldCount values; a query with no rows gives an
        /// empty list.
        /// </summary>
        public static List<object[]> Query(string sql)
        {
            List<object[]> rows = new List<object[]>();
            using (OdbcConnection con = new OdbcConnection(Odbc))
            {
                con.Open();
                using (IDataReader rdr = new OdbcCommand(sql, con).ExecuteReader())
                    while (rdr.Read())
                    {
                        object[] row = new object[rdr.FieldCount];
                        rdr.GetValues(row);
                        rows.Add(row);
                    }
            }
            return rows;
        }

        public static IDbConnection Connection()
        {
            return ConnectionPool.Instance().getConnection(Odbc, "odbc");
        }

        public static string WriteLog(string name, params string[] lines)
        {
            string path = Path.Combine(LogDir, name);
            File.WriteAllLines(path, lines);
            return path;
        }

        /// <summary>
        /// A real-time record: the fixed columns CallParserNorstarRealTime reads.
        /// </summary>
        public static string RealTime(string date, string time, string line, string stn, string caller, string called, string ev)
        {
            // A 70-space template takes each field at its fixed column, e.g. date from column 1
            // and time from column 8, and trailing spaces are trimmed. A value longer than its gap
            // overwrites the next field, and one reaching past column 70 throws.
            char[] s = new string(' ', 70).ToCharArray();
            Put(s, 0, "*"); Put(s, 1, date); Put(s, 8, time); Put(s, 15, line); Put(s, 23, stn); Put(s, 31, caller); Put(s, 48, called); Put(s, 66, ev);
            return new string(s).TrimEnd();
        }

        /// <summary>
        /// An SL-1 record: the fixed columns CallParserNorstarSL1 reads.
        /// </summary>
        public static string Sl1(string type, string from, string to, string monthDay, string time, string duration, string dialled)
        {
            char[] s = new string(' ', 70).ToCharArray();
            Put(s, 0, type); Put(s, 9, from); Put(s, 17, to); Put(s, 37, monthDay); Put(s, 43, time); Put(s, 49, duration); Put(s, 58, dialled);
            return new string(s).TrimEnd();
        }

        private static void Put(char[] s, int pos, string value)
        {
            // Copies the characters as they are, with no padding or truncation.
            value.CopyTo(0, s, pos, value.Length);
        }

        public static readonly string[] StandardLog = {
            "---------- 05/07/13 ----------",
            "001 10:30:15 LINE = 001 STN = 221 IN  00:00:12 00:02:30 CLID 5551234 DNIS 2000",
            "002 11:00:00 LINE = 002 STN = 222 OUT 00:00:00 00:01:05 DIAL 5559876",
            "003 11:05:00 LINE = 001 STN = 221 TR  00:00:03 00:00:40 CLID 5551234" };

        public static object Field(object target, string name)
        {
            // An unknown name gives a null FieldInfo, so the call then fails with a
            // NullReferenceException.
            return target.GetType().GetField(name, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public).GetValue(target);
        }

        public static object Call(object target, string name, params object[] args)
        {
            // Passing a Type calls a static method on it, for example Call(typeof(Settings),
            // name); any other object calls an instance method on its own type.
            Type type = target as Type ?? target.GetType();
            BindingFlags flags = BindingFlags.NonPublic | BindingFlags.Public | (target is Type ? BindingFlags.Static : BindingFlags.Instance);
            try
            {
                return type.GetMethod(name, flags).Invoke(target is Type ? null : target, args);
            }
            catch (TargetInvocationException ex)
            {
                // Rethrowing the inner exception lets a test catch the method's own exception type
                // instead of TargetInvocationException.
                throw ex.InnerException;
            }
        }

        public static void Click(object form, string handler)
        {
            // Handlers are called as (sender, EventArgs) with a null sender.
            Call(form, handler, null, EventArgs.Empty);
        }

        /// <summary>
        /// The text of a message box, or of another form.
        /// </summary>
        public static string TextOf(Form form)
        {
            FieldInfo field = form.GetType().GetField("msgbox_text", BindingFlags.Instance | BindingFlags.NonPublic);
            // Message box forms keep their text in the private field msgbox_text; any other form
            // falls back to its title.
            return field != null ? (string)field.GetValue(form) : form.Text;
        }

        public static bool IsMessageBox(Form form)
        {
            return form.GetType().Name == "MessageBoxForm";
        }

        /// <summary>
        /// Runs the program in a process of its own with this test's settings: the build output's,
        /// or a copy elsewhere (with its own .config) that loads its assemblies from the output.
        /// </summary>
        public static Process Start(string args, string exe = null)
        {
            // The program runs under mono with its path quoted; with no exe given, it runs the
            // assembly that holds Settings.
            ProcessStartInfo info = new ProcessStartInfo("mono", "\"" + (exe ?? typeof(Settings).Assembly.Location) + "\" " + args);
            info.UseShellExecute = false;
            info.EnvironmentVariables["XDG_CONFIG_HOME"] = Path.Combine(Home, ".config");
            // MONO_PATH lets a copy placed elsewhere load its assemblies from the build output.
            info.EnvironmentVariables["MONO_PATH"] = Path.GetDirectoryName(typeof(Settings).Assembly.Location);
            return Process.Start(info);
        }

        /// <summary>
        /// Finds an X window by its exact title and presses a key (Return by default) in it until
        /// the window is gone; false if it never showed or stayed.
        /// </summary>
        public static bool PressKeyIn(string title, int seconds, string key = "Return")
        {
            bool seen = false;
            // Polls four times a second: with seconds = 5 that is 20 tries of 250 ms each.
            for (int i = 0; i < seconds * 4; i++)
            {
                // The ^ and $ anchors ask for an exact title match, and the first non-blank output
                // line is the window id.
                string id = Run("xdotool", "search --name \"^" + title + "$\"").Split('\n').FirstOrDefault(s => s.Trim().Length > 0);
                // Returns true only once the window has been seen and is then gone; if it never
                // showed or is still there when time runs out, the result is false.
                if (id == null && seen)
                    return true;
                if (id != null)
                {
                    seen = true;
                    Run("xdotool", "windowfocus --sync " + id.Trim() + " key " + key);
                }
                System.Threading.Thread.Sleep(250);
            }
            return false;
        }

        public static string Run(string file, string args)
        {
            ProcessStartInfo info = new ProcessStartInfo(file, args);
            info.UseShellExecute = false;
            info.RedirectStandardOutput = true;
            info.RedirectStandardError = true;
            using (Process p = Process.Start(info))
            {
                // Output is read to the end before waiting, so the child cannot block on a full
                // output pipe while the test waits for it to exit.
                string output = p.StandardOutput.ReadToEnd();
                p.WaitForExit();
                return output;
            }
        }
    }

    /// <summary>
    /// Answers the program's modal forms and message boxes from a timer on the test's UI thread:
    /// each step is tried on the topmost visible form until it says it has handled it.
    /// </summary>
    public class FormDriver : IDisposable
    {
        /// <summary>
        /// A Windows Forms timer ticks on the UI thread whenever a message loop runs, including a
        /// modal dialog's, so steps can act on forms directly.
        /// </summary>
        private readonly Timer mTimer = new Timer();
        private readonly Queue<Func<Form, bool>> mSteps;
        /// <summary>
        /// Holds the text of each form a step handled, in the order they were handled.
        /// </summary>
        public readonly List<string> Seen = new List<string>();

        public FormDriver(params Func<Form, bool>[] steps)
        {
            mSteps = new Queue<Func<Form, bool>>(steps);
            mTimer.Interval = 100;
            mTimer.Tick += Tick;
            mTimer.Start();
        }

        private void Tick(object sender, EventArgs e)
        {
            if (mSteps.Count == 0)
                return;
            // The last visible form in Application.OpenForms is taken as the topmost.
            Form top = Application.OpenForms.Cast<Form>().LastOrDefault(f => f.Visible);
            if (top == null)
                return;
            // Stopping the timer keeps a step that opens or closes a modal dialog from being
            // re-entered by later ticks; finally restarts the timer even if the step throws.
            mTimer.Stop();
            try
            {
                // A step that returns false stays at the front and is tried again on the next
                // tick, against whatever form is topmost then.
                if (mSteps.Peek()(top))
                {
                    Seen.Add(Support.TextOf(top));
                    mSteps.Dequeue();
                }
            }
            finally
            {
                mTimer.Start();
            }
        }

        public static Func<Form, bool> Answer(DialogResult result)
        {
            return f =>
            {
                if (!Support.IsMessageBox(f))
                    return false;
                // Setting DialogResult on a modal form closes it with that result.
                f.DialogResult = result;
                return true;
            };
        }

        /// <summary>
        /// Presses the button of this text (access keys aside) in the form of this title.
        /// </summary>
        public static Func<Form, bool> Press(string title, string button)
        {
            return f =>
            {
                if (f.Text != title)
                    return false;
                Func<Control, IEnumerable<Control>> all = null;
                // all is declared as null first so the lambda can call itself, yielding every
                // nested control depth-first.
                all = c => c.Controls.Cast<Control>().SelectMany(x => new[] { x }.Concat(all(x)));
                // Ampersands are stripped before comparing, so "&OK" matches "OK"; First throws if
                // no button matches.
                all(f).OfType<Button>().First(b => b.Text.Replace("&", "") == button).PerformClick();
                return true;
            };
        }

        public bool Done
        {
            get { return mSteps.Count == 0; }
        }

        public void Dispose()
        {
            // Steps still queued are left as they are; Done tells whether every step was handled.
            mTimer.Stop();
            mTimer.Dispose();
        }
    }
}
