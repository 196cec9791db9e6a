/*
 * Starts the framework's services in-process, as an application would. A one-time setup empties
 * the item table, calls Bootstrap.InitialiseServices, starts four named socket listeners, then
 * waits for ports 18450 and 18454. Tests reach those ports over raw TCP or through
 * RemoteTorneniaInstance and check the daemon scheduler, deployment ids, the remote management
 * methods, the document sources, counter-event flushing, the audit log and settings lookups. P1
 * halts the services and calls StartServices again, so the services are running again for the
 * tests that follow it.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Xml;
using NUnit.Framework;
using PelroBex;
using PelroBex.Data.Query;
using PelroBex.Data.Search;
using PelroBex.DocumentRetrieval.Listener;
using PelroBex.DocumentRetrieval.Listener.Impl;
using PelroBex.Licensing;
using PelroBex.Util.Cache;
using PelroBex.Util.Daemon;
using PelroBex.Util.Logging;
using PelroBex.Util.Performance;
using PelroBex.Util.Remote;
using PelroBex.Util.Settings;

namespace Tests.PelroBex
{
    /// <summary>
    /// The framework's services (P1-P9), started as the framework starts them, on 127.0.0.1.
    /// </summary>
    [TestFixture, NonParallelizable]
    public class ServicesTests
    {
        /// <summary>
        /// Address of the remote management interface: the port StartServices waits on and P1
        /// expects to open and close.
        /// </summary>
        private const string Remote = "http://127.0.0.1:18450";

        private static ItemBroker Items { get { return ItemBroker.Named("Default"); } }

        [OneTimeSetUp]
        public void StartServices()
        {
            new DataTests("Default").EmptyTables();
            Bootstrap.InitialiseServices();
            // Starts a ServerSocketRequestListener for each of the four names, alongside the
            // remote interface on 18450.
            foreach (string name in new[] { "docs", "proxy", "debug", "raw" })
                RequestListenerController.Instance().Start(new ServerSocketRequestListener(name));
            WaitForPort(18450);
            WaitForPort(18454);
        }

        /// <summary>
        /// Tries to connect up to 50 times, 100 ms apart (about five seconds). It returns quietly
        /// even if the port never opens, so a port that opens late shows up later as a failing
        /// assertion in a test.
        /// </summary>
        private static void WaitForPort(int port)
        {
            for (int i = 0; i < 50; i++)
            {
                try { using (new TcpClient("127.0.0.1", port)) return; }
                catch (SocketException) { Thread.Sleep(100); }
            }
        }

        /// <summary>
        /// A refused connection raises SocketException, which counts as closed.
        /// </summary>
        private static bool PortOpen(int port)
        {
            try { using (new TcpClient("127.0.0.1", port)) return true; }
            catch (SocketException) { return false; }
        }

        /// <summary>
        /// Sends the request as ASCII, then shuts down the sending side so the server sees the end
        /// of input, and reads until the server closes. The reply is decoded as UTF-8 so that the é
        /// in served text compares correctly, and the 10 s receive timeout bounds a stalled read.
        /// </summary>
        private static string Raw(int port, string request)
        {
            using (TcpClient client = new TcpClient("127.0.0.1", port))
            {
                client.ReceiveTimeout = 10000;
                NetworkStream stream = client.GetStream();
                byte[] bytes = Encoding.ASCII.GetBytes(request);
                stream.Write(bytes, 0, bytes.Length);
                client.Client.Shutdown(SocketShutdown.Send);
                return new StreamReader(stream, Encoding.UTF8).ReadToEnd();
            }
        }

        /// <summary>
        /// An HTTP/1.0 GET with an X-Test header, which P4 expects the source on 18453 to send
        /// back.
        /// </summary>
        private static string Get(int port, string path)
        {
            return Raw(port, "GET " + path + " HTTP/1.0\r\nHost: 127.0.0.1\r\nX-Test: yes\r\n\r\n");
        }

        [Test]
        public void P1_BootstrapStartsAndHaltsItsServices()
        {
            // Exactly one daemon is scheduled.
            Assert.IsTrue(DaemonScheduler.Instance().IsRunning);
            Assert.AreEqual(1, DaemonScheduler.Instance().Daemons.Length);
            Assert.IsTrue(PortOpen(18450));

            // After the halt and a 200 ms pause, the scheduler must be stopped and both 18450 and
            // 18451 must refuse connections. StartServices then reopens them so the remaining
            // tests can reach them.
            Bootstrap.HaltServicesPendingDomainUnload();
            Thread.Sleep(200);
            Assert.IsFalse(DaemonScheduler.Instance().IsRunning);
            Assert.IsFalse(PortOpen(18450));
            Assert.IsFalse(PortOpen(18451));

            StartServices();
            Assert.IsTrue(PortOpen(18450));
        }

        [Test]
        public void P2_DeploymentIdsAndLicenceCodes()
        {
            string id = LicenseHelper.Instance().GenerateDeploymentId();
            // The deployment id is 20 upper-case hex digits and is the same on each call.
            StringAssert.IsMatch("^[0-9A-F]{20}$", id);
            Assert.AreEqual(id, LicenseHelper.Instance().GenerateDeploymentId());
            string user = LicenseHelper.Instance().GenerateUserDeploymentId(id, "A/B", "Co");
            StringAssert.StartsWith(id, user);
            // The user id is the deployment id followed by hex bytes. Taking the characters after
            // the first 20 in pairs, parsing each pair as hex and decoding as UTF-8 must give
            // "/AB/Co": the slash inside "A/B" is dropped and each part is preceded by "/".
            Assert.AreEqual("/AB/Co", Encoding.UTF8.GetString(Enumerable.Range(0, (user.Length - 20) / 2).Select(i => Convert.ToByte(user.Substring(20 + i * 2, 2), 16)).ToArray()));
            // A well-formed code that doesn't belong to this deployment is rejected.
            Assert.IsFalse(LicenseHelper.Instance().CheckLicenseCode("0123456789ABCDEF0123456789ABCDEF01234567", id));
        }

        [Test]
        public void P3_RemoteInterfaceAnswersEachMethod()
        {
            RemoteTorneniaInstance remote = new RemoteTorneniaInstance("local", Remote, null, null, 5000);
            Assert.AreEqual(ExceptionStackCount(), remote.GetHealthSnapshot().ExceptionStackSize);
            ParameterSnapshot parameters = remote.GetParameterSnapshot();
            Assert.AreEqual(Environment.MachineName, parameters.LocalHostname);
            Assert.AreEqual(LicenseHelper.Instance().GenerateDeploymentId(), parameters.DeploymentId);

            Item item = (Item)Items.Add(new Item("remote", 1));
            SearchCriteria byName = SearchCriteria.GetSearchCriteria(Items, "ByName", "remote");
            Items.GetRelationship(byName);
            // Brokers are addressed remotely by their type name, a colon and the broker name.
            string key = typeof(ItemBroker) + ":Default";
            Assert.IsTrue(Cache.Instance(Items).Contains(item.Id));
            remote.Unload(key, new[] { item.Id }, true);
            Assert.IsFalse(Cache.Instance(Items).Contains(item.Id));
            Assert.IsFalse(RelationshipCache.Instance(Items).Contains(byName), "relationships referring to it go too");

            Items.GetRelationship(byName);
            remote.UnloadRelationship(key, byName);
            Assert.IsFalse(RelationshipCache.Instance(Items).Contains(byName));

            Items.Get(item.Id);
            Items.GetRelationship(byName);
            // An unknown broker name in the list does not stop the known broker from being
            // unloaded.
            remote.UnloadAll(new[] { "No.Such.Broker:Default", key });
            Assert.IsFalse(Cache.Instance(Items).Contains(item.Id));
            remote.UnloadAllRelationships(new[] { "No.Such.Broker:Default", key });
            Assert.IsFalse(RelationshipCache.Instance(Items).Contains(byName));

            // The Default broker's activity appears in the monitor data, and the item select
            // appears in the query statistics.
            Assert.IsTrue(remote.GetRawMonitorData(60).Any(s => s.BrokerName == "Default" && s.BrokerType == typeof(ItemBroker).ToString()));
            Assert.IsTrue(remote.GetQueryStatistics().Any(q => q.Query.StartsWith("SELECT id, modified, Name, Quantity FROM item")));
        }

        [Test]
        public void P3_RemoteCallsCarryTheInstancesCredentials()
        {
            // Port 0 lets the operating system choose a free port. The test accepts the remote
            // call itself and reads the request headers.
            TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            try
            {
                string remote = "http://127.0.0.1:" + ((IPEndPoint)listener.LocalEndpoint).Port;
                // The call runs on its own thread because it blocks waiting for a reply. Any
                // exception it raises is swallowed; only the request bytes matter here.
                Thread call = new Thread(() => { try { new RemoteTorneniaInstance("local", remote, "admin", "secret", 5000).UnloadAll(new string[0]); } catch (Exception) { } });
                call.Start();
                using (TcpClient client = listener.AcceptTcpClient())
                {
                    byte[] request = new byte[8192];
                    string headers = Encoding.ASCII.GetString(request, 0, client.GetStream().Read(request, 0, request.Length));
                    // Basic credentials are the base64 of "user:password" taken as ASCII.
                    StringAssert.Contains("Authorization: Basic " + Convert.ToBase64String(Encoding.ASCII.GetBytes("admin:secret")) + "\r\n", headers);
                }
                call.Join();
            }
            finally
            {
                listener.Stop();
            }
        }

        private static int ExceptionStackCount()
        {
            return global::PelroBex.Util.ExceptionStack.Instance().Count;
        }

        [Test]
        public void P3_BadRequestIsAnsweredAndTheListenerGoesOn()
        {
            // A POST whose body isn't SOAP gets a 500, and a request that isn't HTTP gets whatever
            // answer comes back. The health call afterwards proves the listener still serves
            // requests.
            StringAssert.StartsWith("HTTP/1.1 500", Raw(18450, "POST /service HTTP/1.0\r\nContent-Length: 9\r\n\r\nnot soap!"));
            Raw(18450, "garbage");
            Assert.IsNotNull(new RemoteTorneniaInstance("local", Remote, null, null, 5000).GetHealthSnapshot());
        }

        [Test]
        public void P4_DocumentServerServesEachSource()
        {
            // A query string doesn't prevent the file lookup. A path that climbs out with ".."
            // gets 404 just like a missing file.
            string file = Get(18451, "/hello.txt?x=1");
            StringAssert.StartsWith("HTTP/1.1 200 OK\r\n", file);
            StringAssert.Contains("Content-Type: text/plain", file);
            StringAssert.EndsWith("\r\n\r\nhello from the document root, café\n", file);
            StringAssert.StartsWith("HTTP/1.1 404", Get(18451, "/missing.txt"));
            StringAssert.StartsWith("HTTP/1.1 404", Get(18451, "/../App.config"));

            StringAssert.EndsWith("\r\n\r\nhello from the document root, café\n", Get(18452, "/hello.txt"));
            StringAssert.Contains("X-Test: yes", Get(18453, "/anything"));
            // The posted body holds control bytes and must still be answered with 200. Further
            // down, a HEAD request gets 501.
            StringAssert.StartsWith("HTTP/1.1 200", Raw(18453, "POST /upload HTTP/1.0\r\nContent-Length: 4\r\n\r\na\u0003\u0004b"));
            StringAssert.StartsWith("HTTP/1.1 501", Raw(18451, "HEAD /hello.txt HTTP/1.0\r\n\r\n"));
            // Port 18454 takes a bare resource URI with no HTTP framing and returns the raw
            // content, or "Not found." with no status line.
            StringAssert.Contains("{exceptionSummary}", Raw(18454, "resource://GalnoMex/PelroBex.Resources.Email.ExceptionTemplate.html"));
            Assert.AreEqual("Not found.", Raw(18454, "resource://GalnoMex/No.Such.Resource"));
        }

        [Test]
        public void P5_P6_DaemonFlushesCounterEventsIntoTheDatabase()
        {
            Support.Execute("delete from counterEvent");
            // The same flyweight object is added twice, with value 3 and then 4. The sum of 7 in
            // the table shows that each Add kept its own reading.
            CounterEventFlyweight reading = new CounterEventFlyweight();
            reading.OriginatingHost = "host"; reading.OriginatingClass = "test"; reading.Context = "web/home"; reading.Counter = "hits"; reading.Value = 3; reading.Created = DateTime.Now;
            CounterEventBroker.Instance().Add(reading);
            reading.Value = 4;
            CounterEventBroker.Instance().Add(reading);
            // Polls up to 30 times, 100 ms apart, for the buffer to drain into the database.
            for (int i = 0; i < 30 && CounterEventBroker.Instance().BufferSize() > 0; i++)
                Thread.Sleep(100);
            Assert.AreEqual(0, CounterEventBroker.Instance().BufferSize());
            Assert.AreEqual(7m, Convert.ToDecimal(Support.Query("select sum(value) from counterEvent where context = 'web/home'")[0][0]));
        }

        [Test]
        public void P8_AuditLogIsWritten()
        {
            Support.Execute("delete from log");
            Logger.Instance().LogVisitedPage(42, "/home");
            Logger.Instance().LogUserAuthentication(42);
            var rows = Support.Query("select action, userId, filename from log order by id");
            // Rows are ordered by id, so the page visit comes before the authentication. action is
            // compared as int, userId as long and filename as text.
            Assert.AreEqual(new object[] { (int)LoggedAction.VisitedUrl, 42L, "/home" }, rows[0]);
            Assert.AreEqual((int)LoggedAction.UserAuthentication, rows[1][0]);
        }

        [Test]
        public void P9_SettingsFollowTheirLocations()
        {
            // Builds a settings document with a host section for this machine and a deployment
            // section for this deployment id and encoded application name, each giving colour a
            // different value. Once it is written to the test www folder, "redirected" resolves to
            // the host's value and "redirectedHttp" to the deployment's value.
            string live = "<settings><host name=\"" + Environment.MachineName + "\"><redirected><add key=\"colour\" value=\"from the file\" /></redirected></host>"
                + "<deployment id=\"" + LicenseHelper.Instance().GenerateDeploymentId() + "\"><application name=\"" + XmlConvert.EncodeName(LicenseHelper.Instance().ApplicationName)
                + "\"><redirected><add key=\"colour\" value=\"over http\" /></redirected></application></deployment></settings>";
            File.WriteAllText(Path.Combine(TestContext.CurrentContext.TestDirectory, "PelroBex", "www", "live.xml"), live);
            Assert.AreEqual("from the file", AppSettingsHelper.GetAppSettings("tornenia/redirected", "colour"));
            Assert.AreEqual("over http", AppSettingsHelper.GetAppSettings("tornenia/redirectedHttp", "colour"));
            Assert.AreEqual("from a resource", AppSettingsHelper.GetAppSettings("tornenia/redirectedResource", "colour"));
            // The daemon interval reads as 300, not the default of 0 passed here.
            Assert.AreEqual(300, AppSettingsHelper.GetAppSettingsAsInt("tornenia/daemons", "PelroBex.Util.Performance.CounterEventPersistanceDaemon,GalnoMex:Interval", 0));
            Assert.IsFalse(AppSettingsHelper.HasAppSettings("tornenia/daemons", "missing"));

            // an appSettings file named with a folder is read beside the configuration file
            string dir = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "pelrobex-" + Guid.NewGuid(), "conf")).Parent.FullName;
            // The appSettings file attribute conf/extra.config is resolved relative to
            // app.config's own folder, so the merged collection holds both keys.
            File.WriteAllText(Path.Combine(dir, "app.config"), "<configuration><appSettings file=\"conf/extra.config\"><add key=\"a\" value=\"main\" /></appSettings></configuration>");
            File.WriteAllText(Path.Combine(dir, "conf", "extra.config"), "<appSettings><add key=\"b\" value=\"extra\" /></appSettings>");
            System.Collections.Specialized.NameValueCollection merged = (System.Collections.Specialized.NameValueCollection)ExplicitConfigurationSettings.GetConfig("appSettings", Path.Combine(dir, "app.config"));
            Assert.AreEqual(new[] { "main", "extra" }, new[] { merged["a"], merged["b"] });
        }
    }
}
