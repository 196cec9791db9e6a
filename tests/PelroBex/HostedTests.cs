using System;
using System.Collections;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using NUnit.Framework;
using PelroBex.Data.Search;
using PelroBex.Util;
using PelroBex.Util.Http;

namespace Tests.PelroBex
{
    /// <summary>
    /// The web parts of the framework (P12, P14-P19) in the hosted example application
    /// (002_PelroBex/web) behind nginx and fastcgi-mono-server4 on 127.0.0.1:18480.
    /// </summary>
    [TestFixture, NonParallelizable]
    public class HostedTests
    {
        /// <summary>
        /// Walks four folders up from the test output directory to the example application's web
        /// folder. Setup reads the shipped schemas from that folder's parent.
        /// </summary>
        public static readonly string Web = Path.GetFullPath(Path.Combine(TestContext.CurrentContext.TestDirectory, "..", "..", "..", "..", "002_PelroBex", "web"));

        private static void StartScript(string args)
        {
            // Runs start.sh under bash with its path quoted, so spaces in the path survive. args
            // is "stop" to stop, or empty to start.
            ProcessStartInfo info = new ProcessStartInfo("bash", "\"" + Path.Combine(Web, "start.sh") + "\" " + args);
            info.UseShellExecute = false;
            using (Process p = Process.Start(info))
            {
                // Waits up to two minutes for the script, then requires exit code 0.
                p.WaitForExit(120000);
                Assert.AreEqual(0, p.ExitCode, "start.sh " + args);
            }
        }

        [OneTimeSetUp]
        public void StartTheWebApplication()
        {
            // Reuses the data fixture's cleanup for the Default broker. The MariaDB item table is
            // therefore empty and that broker's caches unloaded before item 1 is inserted with a
            // fixed id.
            new DataTests("Default").EmptyTables();
            Support.Execute("insert into item (id, modified, Name, Quantity) values (1, now(), 'hammer', 3)");
            // Stopping first and removing the run folder keep a leftover instance or earlier mail
            // from affecting the tests; P16_P18, for instance, expects exactly one mail file.
            StartScript("stop");
            if (Directory.Exists(Path.Combine(Web, "run")))
                Directory.Delete(Path.Combine(Web, "run"), true);
            StartScript("");
        }

        [OneTimeTearDown]
        public void StopTheWebApplication()
        {
            StartScript("stop");
        }

        private static RobustHttpResponse Get(string path)
        {
            // A GET against the hosted application with a 60000 ms timeout and an empty upload
            // list.
            return HttpHelper.RobustHttpRequest(new Uri("http://127.0.0.1:18480" + path), "GET", null, null, null, null, null, 60000, new HttpUploadFile[0], null);
        }

        [Test]
        public void P14_ActionsRenderRedirectAndFallBack()
        {
            RobustHttpResponse item = Get("/item/view/1.do");
            Assert.AreEqual(HttpStatusCode.OK, item.ResponseCode);
            StringAssert.Contains("<h1>Item 1</h1><p>hammer (3)</p>", item.Body);
            // A non-numeric id and an unknown action both render the Not found page.
            StringAssert.Contains("<h1>Not found</h1>", Get("/item/view/abc.do").Body);
            StringAssert.Contains("<h1>Not found</h1>", Get("/item/nope/1.do").Body);

            // "home" answers 302 to /index.aspx, "old" answers 301 to item 1's page, and "away"
            // redirects to a file served on another port.
            RobustHttpResponse home = Get("/item/view/home.do");
            Assert.AreEqual(HttpStatusCode.Found, home.ResponseCode);
            Assert.AreEqual("/index.aspx", home.Headers["Location"]);
            RobustHttpResponse moved = Get("/item/view/old.do");
            Assert.AreEqual(HttpStatusCode.MovedPermanently, moved.ResponseCode);
            Assert.AreEqual("/item/view/1.do", moved.Headers["Location"]);
            Assert.AreEqual("http://127.0.0.1:18451/hello.txt", Get("/item/view/away.do").Headers["Location"]);
        }

        [Test]
        public void P10_BrokerWebMethodsUseTheApplicationsCaches()
        {
            Support.Execute("insert into item (id, modified, Name, Quantity) values (2, now(), 'saw', 1)");
            StringAssert.Contains("saw (1)", Get("/item/view/2.do").Body);
            // The direct update bypasses the application, so the page still shows the cached
            // quantity 1. It shows 4 only after the UnloadAll web method on Items.asmx has cleared
            // the application's cache.
            Support.Execute("update item set Quantity = 4 where id = 2");
            StringAssert.Contains("saw (1)", Get("/item/view/2.do").Body);
            HttpHelper.UseWebService("http://127.0.0.1:18480/Items.asmx", "http://schemas.example/tornenia/xmlns-2.4-schema", "UnloadAll");
            StringAssert.Contains("saw (4)", Get("/item/view/2.do").Body);
        }

        [Test]
        public void P14_ActionHandlerActsFromCode()
        {
            // Seen is static and shared, so it is cleared first. The expected list fixes the order
            // in which ActionHandler.Act calls the action's steps, with the first argument "7"
            // reaching Validate.
            ViewRecordingAction.Seen.Clear();
            new ActionHandler().Act("ViewRecording", "7", "x");
            Assert.AreEqual(new[] { "Validate 7", "Acl", "Fetch", "Persist", "WrapUp" }, ViewRecordingAction.Seen.ToArray());
        }

        [Test]
        public void P16_P18_FailedRequestIsMailedOnceAndListed()
        {
            Get("/index.aspx");
            RobustHttpResponse failed = HttpHelper.RobustHttpRequest(new Uri("http://127.0.0.1:18480/fail.aspx?colour=blue"), "POST", "application/x-www-form-urlencoded",
                "password=secret&size=large", null, null, null, 60000, new HttpUploadFile[0], null);
            Assert.AreEqual(HttpStatusCode.InternalServerError, failed.ResponseCode);
            string[] mails = new string[0];
            // Polls the mail folder up to 50 times, 100 ms apart (about five seconds), and stops
            // as soon as a file appears; exactly one mail must be there afterwards.
            for (int i = 0; i < 50 && mails.Length == 0; i++)
            {
                System.Threading.Thread.Sleep(100);
                mails = Directory.GetFiles(Path.Combine(Web, "run", "mail", "new"));
            }
            Assert.AreEqual(1, mails.Length);
            string mail = File.ReadAllText(mails[0]);
            // The subject carries the exception type, its message and the full request URL
            // including the query. The posted size value must appear in the mail body, but the
            // password field's value must not.
            StringAssert.Contains("Subject: InvalidOperationException(\"a page failed on purpose\") thrown by http://127.0.0.1:18480/fail.aspx?colour=blue", mail);
            StringAssert.Contains("To: errors@localhost", mail);
            StringAssert.Contains("large", mail);
            StringAssert.DoesNotContain("secret", mail);

            RobustHttpResponse exceptions = Get("/tornenia/exceptions.aspx");
            Assert.AreEqual(HttpStatusCode.OK, exceptions.ResponseCode);
            StringAssert.Contains("a page failed on purpose", exceptions.Body);
        }

        [Test]
        public void P17_IncludesAndDirectives()
        {
            string page = Get("/include.aspx").Body;
            // Splitting on the fragment gives one more piece than there are occurrences, so a
            // length minus one of 2 means the fragment was included exactly twice.
            Assert.AreEqual(2, page.Split(new[] { "<p>an included fragment</p>" }, StringSplitOptions.None).Length - 1);
            StringAssert.Contains("[CDP Error: FileDirective reported bad arguments \"a file argument is required\"]", page);
            StringAssert.Contains("[CDP Error: Couldn't load NothingDirective", page);
            // a name given twice takes the later value
            StringAssert.Contains("[CDP Error: Couldn't load NothingDirective", global::PelroBex.Util.Templating.ConditionalDirectiveParser.Parse("<!-- cdp:Nothing file=\"x\" file=\"y\" -->"));
        }

        [Test]
        public void P15_ForumProxyPassesStatusCookiesAndBody()
        {
            RobustHttpResponse forum = Get("/forum/index.php");
            Assert.AreEqual(HttpStatusCode.OK, forum.ResponseCode);
            // The upstream's session cookie, status and body reach the client. The body must start
            // with the exact markup shown, and a missing upstream page passes its 404 through.
            StringAssert.Contains("forum_session=abc123", forum.Headers["Set-Cookie"]);
            // the upstream's UTF-8 page is passed on in UTF-8, which the proxy declares
            StringAssert.EndsWith("charset=utf-8", forum.Headers["Content-Type"]);
            StringAssert.StartsWith("<html><body><p>forum index, café</p><img src=\"http://forums.partner.example/logo.png\"><a href=\"/forum/index.php?x=1\">", forum.Body);
            Assert.AreEqual(HttpStatusCode.NotFound, Get("/forum/missing.php").ResponseCode);
        }

        [Test]
        public void P12_RemoteFactoryReadsTheBrokerWebService()
        {
            // The "Remote" broker reads items through the broker web service. Its caches are
            // unloaded first so that the get and the search reach the service.
            ItemBroker remote = ItemBroker.Named("Remote");
            remote.UnloadAll();
            remote.UnloadAllRelationships();
            Assert.AreEqual("hammer", remote.Get(1).Name);
            SearchCriteria byName = SearchCriteria.GetSearchCriteria(remote, "ByName", "hammer");
            CollectionAssert.AreEqual(new long[] { 1 }, remote.GetRelationship(byName).Relations);
            // Only hammer matches ByName, so the count fetched without the relationship cache is
            // 1.
            Assert.AreEqual(1L, remote.GetUncachedRelationshipCount(byName));
        }
    }

    /// <summary>
    /// An action the tests hand in, which records the order of its steps.
    /// </summary>
    public class ViewRecordingAction : global::PelroBex.Util.Action
    {
        /// <summary>
        /// Records step names in the order the action base class calls them. The page name WrapUp
        /// returns is not checked.
        /// </summary>
        public static readonly System.Collections.Generic.List<string> Seen = new System.Collections.Generic.List<string>();
        protected override void Validate(object[] args, IDictionary variables) { Seen.Add("Validate " + args[0]); }
        protected override void Acl(object[] args, IDictionary variables) { Seen.Add("Acl"); }
        protected override void Fetch(object[] args, IDictionary variables) { Seen.Add("Fetch"); }
        protected override void Persist(object[] args, IDictionary variables) { Seen.Add("Persist"); }
        protected override string WrapUp(object[] args, IDictionary variables) { Seen.Add("WrapUp"); return "page.aspx"; }
    }
}
