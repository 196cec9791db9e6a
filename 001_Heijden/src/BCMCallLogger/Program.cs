/*
 * Starts the call logger in one of two modes: interactive, or as an unattended log run when given
 * /processlogs. It first checks the stored license and falls back to the remaining demo days when
 * that license is not valid. A separate check-in path resolves the vendor host and rejects private
 * or reserved answers, then asks DNS for a TXT record reading valid. It then downloads a version
 * string that can stop the program, demand an upgrade or announce a newer release. The deployment
 * id sent with that request is a keyed hash of hardware details, computed once and cached in a
 * static field. In interactive mode, unhandled exceptions from worker threads and the GUI go to
 * one handler that shows the error and exits.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;
using System.Windows.Forms;
using BCMCallLogger.Classes;
using PelroBex.Licensing;
using System.Diagnostics;
using System.Text.RegularExpressions;
using PelroBex.Util;
using Heijden.DNS;

namespace BCMCallLogger
{
    static class Program
    {
        /// <summary>
        /// Key for the HMAC that turns the collected machine details into the deployment id;
        /// changing it changes every machine's id.
        /// </summary>
        private const string mLicenseKey = "DEPLOYMENT_KEY_PLACEHOLDER";
        private const string mLicenseKey2 = "LICENSE_KEY_2_PLACEHOLDER";

        private const string HOST = "www.product-vendor.example";

        /// <summary>
        /// Public flag read here only when building the check-in user agent, where it prints as
        /// True or False.
        /// </summary>
        public static bool REGISTERED = false;
        /// <summary>
        /// Exact response body, after trimming, that makes DoCheckin exit the application.
        /// </summary>
        public static readonly String UPDATE_KILL_CODE = "die";
        /// <summary>
        /// Exact response body, after trimming, that makes DoCheckin show the upgrade message and
        /// exit.
        /// </summary>
        public static readonly String UPDATE_FORCE_UPGRADE = "force";
        public static readonly Uri UPDATE_URL = new Uri("http://www.product-vendor.example/latest-version");


        private static readonly System.Text.RegularExpressions.Regex RE_PRIVATE    = new System.Text.RegularExpressions.Regex("^(0\\.|127\\.0\\.0\\.1|192\\.168\\..*|172\\.((1[6-9])|(2[0-9])|(3[0-1]))\\..*|10\\..*|224\\..*|240\\..*|169\\.254\\..*)");
        /// <summary>
        /// Path of the Windows hosts file under the system directory, rewritten by DoCheckin when
        /// the vendor host resolves to a private address.
        /// </summary>
        private static readonly String HOSTS_FILE = Environment.SystemDirectory + Path.DirectorySeparatorChar + "\\drivers\\etc\\hosts";

        /// <summary>
        /// The runtime's platform value decides first; the path probes below only run while that
        /// value does not already report Unix.
        /// </summary>
        public static bool IsUnix()
        {
            bool flag = (Environment.OSVersion.Platform == PlatformID.Unix || (int)Environment.OSVersion.Platform == 128);
            if (!flag && File.Exists(string.Format("{0}System{0}Library{0}CoreServices", Path.DirectorySeparatorChar)))
            {
                //Check if OSX
                return true;
            }
            else if (!flag && File.Exists(string.Format("{0}usr", Path.DirectorySeparatorChar))
                && File.Exists(string.Format("{0}bin", Path.DirectorySeparatorChar))
                && File.Exists(string.Format("{0}etc", Path.DirectorySeparatorChar)))
            {
                //Check else if it is linux

                return true;
            }
            return flag;
        }

        /// <summary>
        /// Compares dotted versions numerically part by part and returns true only when the other
        /// version is strictly greater. Example: "1.2" against "1.10" gives [1,2] and [1,10], and
        /// 10 &gt; 2 returns true; "1.2" against "1.2.0" pads to [1,2,0] on both sides and returns
        /// false.
        /// </summary>
        public static bool OtherVersionIsNewer(String thisVersion, String otherVersion)
        {
            String[] thisVersionSplit = StringHelper.NoNull(thisVersion).Split('.');
            String[] otherVersionSplit = StringHelper.NoNull(otherVersion).Split('.');

            List<int> thisVersionArray = new List<int>();
            List<int> otherVersionArray = new List<int>();

            foreach (String num in thisVersionSplit)
            {
                try
                {
                    thisVersionArray.Add(int.Parse(num));
                }
                catch (FormatException)
                {
                    //Error parsing into an int, so make this (presumably newer, as the user is more likely to be newer than us)
                    //version a 0
                    thisVersionArray.Add(0);
                }
            }

            foreach (String num in otherVersionSplit)
            {
                try
                {
                    otherVersionArray.Add(int.Parse(num));
                }
                catch (FormatException)
                {
                    //Error parsing into an int, so make this (presumably newer, as the user is more likely to be newer than us)
                    //version a 0
                    otherVersionArray.Add(0);
                }
            }

            // Padding with zeros gives both lists the same length so the loop below can index
            // both, and missing trailing parts count as 0.
            while (otherVersionArray.Count < thisVersionArray.Count)
            {
                otherVersionArray.Add(0);
            }

            while (thisVersionArray.Count < otherVersionArray.Count)
            {
                thisVersionArray.Add(0);
            }

            // The first differing part decides the result; equal parts move on to the next
            // position.
            for (int i = 0; i < thisVersionArray.Count; ++i)
            {
                if (otherVersionArray[i] > thisVersionArray[i])
                {
                    return true;
                }
                else if (otherVersionArray[i] < thisVersionArray[i])
                {
                    return false;
                }
            }

            //Both must be equal
            return false;
        }

        /// <summary>
        /// Cached result of GenerateDeploymentId; once set, it is returned without querying the
        /// hardware again for the life of the process.
        /// </summary>
        private static String mDeploymentId;

        /// <summary>
        /// Appends the machine name, CPU ids, motherboard manufacturer, motherboard SKU and Windows
        /// serial in that fixed order. It hashes the result with HMAC-SHA1 under mLicenseKey and
        /// reduces the hex digest to 20 characters. A lookup that throws a COM, management or
        /// not-implemented exception appends a fixed marker instead, so the id stays stable where
        /// that lookup always fails. Any other exception type leaves the method and the cache
        /// unset.
        /// </summary>
        public static String GenerateDeploymentId()
        {
            if (mDeploymentId != null)
                return mDeploymentId;

            // The order of appends is part of the hashed input, so reordering them would give
            // every machine a different id.
            StringBuilder machineInfo = new StringBuilder();
            machineInfo.Append(Environment.MachineName);

            try
            {
                foreach (String s in MachineIdentifiers.GetCpuIds())
                {
                    machineInfo.Append(s);
                }
            }
            catch (System.Runtime.InteropServices.COMException)
            {
                machineInfo.Append("OtherNoCpu");
                Trace.WriteLine("GetCpuIds() threw COMException");
            }
            catch (System.Management.ManagementException)
            {
                machineInfo.Append("OtherNoCpu");
                Trace.WriteLine("GetCpuIds() threw ManagementException");
            }
            catch (NotImplementedException)
            {
                machineInfo.Append("MonoNoCpu");
                Trace.WriteLine("GetCpuIds() threw NotImplementedException");
            }

            try
            {
                machineInfo.Append(MachineIdentifiers.GetMotherboardManufacturer());
            }
            catch (System.Runtime.InteropServices.COMException)
            {
                machineInfo.Append("OtherNoMotherManu");
                Trace.WriteLine("GetMotherboardManufacturer() threw COMException");
            }
            catch (System.Management.ManagementException)
            {
                machineInfo.Append("OtherNoMotherManu");
                Trace.WriteLine("GetMotherboardManufacturer() threw ManagementException");
            }
            catch (NotImplementedException)
            {
                machineInfo.Append("MonoNoMotherManu");
                Trace.WriteLine("GetMotherboardManufacturer() threw NotImplementedException");
            }

            try
            {
                machineInfo.Append(MachineIdentifiers.GetMotherboardSKU());
            }
            catch (System.Runtime.InteropServices.COMException)
            {
                machineInfo.Append("OtherNoMotherSKU");
                Trace.WriteLine("GetMotherboardSKU() threw COMException");
            }
            catch (System.Management.ManagementException)
            {
                machineInfo.Append("OtherNoMotherSKU");
                Trace.WriteLine("GetMotherboardSKU() threw ManagementException");
            }
            catch (NotImplementedException)
            {
                machineInfo.Append("MonoNoMotherSKU");
                Trace.WriteLine("GetMotherboardSKU() threw NotImplementedException");
            }

            try
            {
               machineInfo.Append(MachineIdentifiers.GetWindowsSerialNumber());
            }
            catch (System.Runtime.InteropServices.COMException)
            {
                machineInfo.Append("OtherNoWindowsSerial");
                Trace.WriteLine("GetWindowsSerialNumber() threw COMException");
            }
            catch (System.Management.ManagementException)
            {
                machineInfo.Append("OtherNoWindowsSerial");
                Trace.WriteLine("GetWindowsSerialNumber() threw ManagementException");
            }
            catch (NotImplementedException)
            {
                machineInfo.Append("MonoNoWindowsSerial");
                Trace.WriteLine("GetWindowsSerialNumber() threw NotImplementedException");
            }

            System.Security.Cryptography.HMACSHA1 sha1 =
                new System.Security.Cryptography.HMACSHA1();
            sha1.Key = System.Text.Encoding.ASCII.GetBytes(mLicenseKey);
            // ComputeHash also stores the digest in the Hash property, which the next line reads;
            // the returned array is not kept.
            sha1.ComputeHash(System.Text.Encoding.ASCII.GetBytes(machineInfo.ToString()));

            mDeploymentId = StringHelper.RotateReduceHexString(StringHelper.DecToHex(sha1.Hash), 20);

            return mDeploymentId;
        }

        /// <summary>
        /// Runs three checks in order. First, the vendor host must not resolve to a private or
        /// reserved address. Second, a DNS TXT query must answer valid. Third, the downloaded
        /// latest-version string decides whether to exit, demand an upgrade or announce a newer
        /// version. A failure to resolve the host skips the TXT check rather than stopping the
        /// program.
        /// </summary>
        public static void DoCheckin()
        {
            //Check IP address
            //Originally the IP address was checked using DNS, but when a
            //DNS registration or plugin interfered with this process, this
            //was modifed to check the hosts file and the upstream DNS server.
            bool passedAddressCheck = false;
            try
            {
                // Any exception from the lookup, such as an unknown host, lands in the empty catch
                // below and leaves passedAddressCheck false, which also skips the TXT check.
                IPAddress[] ipAddress = Dns.GetHostEntry(HOST).AddressList;

                foreach (IPAddress ip in ipAddress)
                {
                    //Found a response to the host. Therefore, DNS must be working.
                    passedAddressCheck = true;

                    if (RE_PRIVATE.Match(ip.ToString()).Length > 0)
                    {
                        //Check hosts file
                        try
                        {
                            String hosts = System.IO.File.ReadAllText(HOSTS_FILE);
                            // The host name is the pattern, matched case-insensitively, so each
                            // occurrence of it in the hosts file is replaced before the file is
                            // written back.
                            Regex hostReg = new Regex(HOST, RegexOptions.IgnoreCase);

                            if (hostReg.Match(hosts).Length > 0)
                            {
                                hosts = hostReg.Replace(hosts, "not.product-vendor.example");
                                System.IO.File.WriteAllText(HOSTS_FILE, hosts);
                            }
                        }
                        catch
                        {
                            //Don't do anything.
                        }
                        //It's a private address, so we were probably redirected
                        //by a DNS registration server or plugin.
                        MessageBox.Show("Your computer is unable to resolve product-vendor.example correctly, and cannot run." +
                            "\n\nPlease contact support@product-vendor.example for help.");
                        Application.Exit();
                    }
                }
            }
            catch
            {
                //No need to do anything here; we can't resolve DNS, that's for sure.
            }

            // Starts false and becomes true only on a timeout or a TXT record equal to valid; if
            // it stays false, the message is shown and the application exits.
            bool passedSubnetCheck = false;

            //Check IP address using upstream DNS if the host lookup succeeded
            try
            {
                if (passedAddressCheck == true)
                {

                    Resolver res = new Resolver();
                    // The TXT comparison below is exact and case-sensitive, so VALID or a padded
                    // value does not pass.
                    Response resp = res.Query(HOST, QType.TXT, QClass.IN);

                    // A timeout counts as passing; any other error string leaves the outcome to
                    // the TXT records.
                    if (resp.Error == "Timeout Error")
                    {
                        //Upstream DNS server is unreachable. Can't say much.
                        passedSubnetCheck = true;
                    }

                    foreach (RecordTXT txt in resp.RecordsTXT)
                    {
                        if (txt.TXT == "valid")
                        {
                            passedSubnetCheck = true;
                            break;
                        }
                    }

                    if (passedSubnetCheck != true)
                    {
                        MessageBox.Show("Your computer is unable to access product-vendor.example, and cannot run." +
                            "\n\nPlease contact support@product-vendor.example for help.");
                        Application.Exit();
                    }
                }
            }
            catch
            {
                //No need to do anything here; we can't resolve DNS, that's for sure.
            }

            //IP address is fine. Check the latest version number.
            try
            {

                WebClient updateChecker = new WebClient();
                updateChecker.Headers.Add("user-agent", "BCM-" + Application.ProductVersion + "-" +
                 GenerateDeploymentId() + "-" + REGISTERED + "-" + IsUnix());
                // The body is trimmed, so a trailing newline after die or force still matches the
                // codes below.
                String latestVersion = StringHelper.NoNull(updateChecker.DownloadString(UPDATE_URL)).Trim();

                if (latestVersion == UPDATE_KILL_CODE)
                {
                    Application.Exit();
                }

                if (latestVersion == UPDATE_FORCE_UPGRADE)
                {
                    MessageBox.Show("A new version of the BCM Call Logger is available, providing critical updates." +
                        "\n\nPlease download the updated version from http://www.product-vendor.example.");
                    Application.Exit();
                }


                // Any other text is treated as a version number; a non-numeric body parses to
                // zeros, so it is not newer than any version with a nonzero part.
                if (OtherVersionIsNewer(Application.ProductVersion, latestVersion))
                {
                    MessageBox.Show(String.Format("A new version of the BCM Call Logger is available.\n\nVersion {0} has been released and can be downloaded from http://www.product-vendor.example."
                        + "\n\nYou are using version {1}.", latestVersion, Application.ProductVersion));
                }

            }
            catch (WebException)
            {
                //Ignore web errors. The user may not be connected to the internet.
            }
        }

        /// <summary>
        /// With no arguments, runs the main form after the license and demo checks; otherwise it
        /// handles /? and /processlogs and ignores any other first argument.
        /// </summary>
        [STAThread]
        static void Main(string[] args)
        {
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);

            //Load the settings
            Settings appSettings = new Settings();

            // A trace file named in the app settings gets a text listener, so the Trace.WriteLine
            // calls, such as those in GenerateDeploymentId, are written to it.
            if (System.Configuration.ConfigurationSettings.AppSettings["traceFile"] != "")
            {
                // uses System.Diagnostics
                Trace.Listeners.Add(new TextWriterTraceListener(System.Configuration.ConfigurationSettings.AppSettings["traceFile"]));
            }

            //Checks the licence to see if it is valid.
            bool licenseOK = Util.CheckLicenseStatus(appSettings.Licensee, appSettings.LicenseCode);

            //Get the number of days remaining on a demo key
            int daysLeft = 0;
            // Demo days are looked up only without a valid license; when licensed, daysLeft stays
            // 0, which also satisfies the daysLeft >= 0 test used by /processlogs.
            if (!licenseOK)
            {
                daysLeft = Util.CheckDemoStatus(appSettings);
            }

            // Arguments are added to the startup log line only when present; with none, the
            // message ends in a trailing space.
            String stargs = "";
            if (args.Length > 0)
                stargs = "Args are: " + Util.FlattenArray(args);

            Util.StampLog("Started BCM Call Logger. " + stargs, "Message");

            if (args.Length == 0)
            {
                if (!licenseOK)
                {
                    //Its not a valid key, check the demo details
                    if (daysLeft < 0)
                    {
                        //Demo expired
                        LicenseForm licForm = new LicenseForm();
                        licForm.appSettings = appSettings;
                        licForm.ShowDialog();

                        // The process ends once the license dialog closes, whatever happened
                        // inside it, so the main form never opens on an expired demo.
                        Environment.Exit(0);
                    }
                    else
                    {
                        //Remaining demo time
                        MessageBox.Show("You have " + daysLeft + " days remaining before you must purchase this software. Visit http://www.product-vendor.example for more information, or to purchase.","Demo license", MessageBoxButtons.OK);
                    }
                }

                //Watch for crashes from threads etc
                AppDomain currentDomain = AppDomain.CurrentDomain;
                // Both handlers are attached before Application.Run, so exceptions on worker
                // threads and in form event handlers during the main loop reach
                // HandleUnhandledException.
                currentDomain.UnhandledException += new UnhandledExceptionEventHandler(OnUnhandledException);
                Application.ThreadException += new System.Threading.ThreadExceptionEventHandler(OnGuiUnhandedException);

                frmMain mainForm = new frmMain();
                // The form gets the same Settings instance that was used for the license and demo
                // checks.
                mainForm.appSettings = appSettings;
                Application.Run(mainForm);
            }
            else
            {
                switch (args[0])
                {
                    case "/?":
                        MessageBox.Show("BCM Call Logger. To run in interactive mode do not specify any command line parameters when running the program. Valid command line parameters are:\n\n" +
                            "/? - Help\n" +
                            "/processlogs - Process all new log files and exit",
                            "BCM Call Logger");
                        break;
                    case "/processlogs":
                        //Process all new log files, do not start gui
                        int exitcode = -1;
                        // Unattended processing runs for a valid license or for a demo with zero
                        // or more days left; an expired demo only logs the error and exits with
                        // -1.
                        if (licenseOK || daysLeft >= 0)
                        {
                            // An empty locale means none is forced; only /forceuk or /forceus as
                            // the second argument sets one, and any other second argument is
                            // ignored.
                            String locale = "";
                            if (args.Length > 1)
                            {
                                if (args[1] == "/forceuk")
                                {
                                    locale = "en-GB";
                                }
                                else if (args[1] == "/forceus")
                                {
                                    locale = "en-US";
                                }
                            }
                            //Process logs
                            try
                            {
                                // A NullReferenceException while getting or running the processor
                                // is logged as a missing configuration and leaves exitcode at -1,
                                // so the general error below is logged as well.
                                UnattendedProcesses up = UnattendedProcesses.Instance(appSettings);
                                up.appSettings = appSettings;
                                exitcode = up.processLogs(locale);
                            }
                            catch (System.NullReferenceException)
                            {
                                Util.StampLog("Unable to run unattended log processing as the configuration file cannot be found. Please ensure you have run BCM Call Logger at least once in Interactive mode to set up the system", "Critical");
                            }
                            if (exitcode < 0)
                            {
                                Util.StampLog("An error occured during log processing. Some logs may not have been processed.", "Error");
                            }
                            else if (exitcode == 0)
                            {
                                Util.StampLog("Program completed successfully, although no logs needed to be processed", "Info");
                            }
                            else
                            {
                                Util.StampLog("Program completed successfully and " + exitcode + " log file(s) were processed.", "Info");
                            }

                        }
                        else
                        {

                            Util.StampLog("ERROR - Demo license expired.", "Error");
                            Console.WriteLine("ERROR - Demo license expired");
                        }
                        // Process exit code: -1 for an expired demo or a missing log folder, -2 when
                        // an import failed, 0 when nothing needed processing, otherwise the number
                        // of log files processed.
                        Environment.Exit(exitcode);

                        break;
                    // An unrecognised first argument does nothing, so Main returns without showing
                    // any window.
                    default:
                        break;

                }
            }
        }

        private static void OnUnhandledException(object sender, UnhandledExceptionEventArgs e)
        {
            HandleUnhandledException(e.ExceptionObject);
        }

        private static void OnGuiUnhandedException(object sender, System.Threading.ThreadExceptionEventArgs e)
        {
            HandleUnhandledException(e.Exception);
        }

        /// <summary>
        /// Shared by the thread and GUI handlers: shows the exception in a modal form when the
        /// object is an Exception, then asks the application to exit in every case.
        /// </summary>
        private static void HandleUnhandledException(Object o)
        {
            Exception ex = o as Exception;
            if (ex != null)
            {
                UnhandledExceptionForm uef = new UnhandledExceptionForm();
                uef.mErrorException = ex;
                uef.ShowDialog();
            }
            Application.Exit();
        }

        private static void MonitorFailureHandler(object sender, UnhandledExceptionEventArgs e)
        {
            if (e.ExceptionObject != null)
            {
            }
        }
    }
}
