/*
 * Shared helpers for tests that talk to a local PhoneServer over HTTP on port 9100. The server is
 * started once, when the static Server field is first initialized, so touching any member of this
 * class starts it; tests then call Get or Ring against Url. Wait polls a condition for about ten
 * seconds, and CloseMessageBox relies on it to find a message box form, read its text and close
 * it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using PhoneServer;

namespace CloudPhoneSystems.Tests
{
    public static class StandIn
    {
        public const string Url = "http://localhost:9100/";

        public static Server Server = Start();

        public static Server Start()
        {
            var server = new Server(9100, new Dictionary<string, string> { { "heartbeat", "pw" }, { "rules", "pw" }, { "ringout", "pw" }, { "wrong", "pw" }, { "busy", "pw" }, { "disposed", "pw" } });
            server.Start();
            // Raises the connection limit for this host so that parallel tests making requests at
            // the same moment are not queued behind each other.
            ServicePointManager.FindServicePoint(new Uri(Url)).ConnectionLimit = 20;
            return server;
        }

        public static string Get(string path)
        {
            using (var client = new WebClient())
                return client.DownloadString(Url + path);
        }

        public static string Ring(string user)
        {
            return Get("ring?user=" + Uri.EscapeDataString(user) + "&from=%2B16505550101&name=Ann%20Lee&to=%2B16505550100");
        }

        /// <summary>
        /// Checks up to 100 times with 100 ms sleeps in between, then checks once more for the
        /// result, so the condition may run over 100 times and must tolerate repeated calls.
        /// </summary>
        public static bool Wait(Func<bool> condition)
        {
            for (var i = 0; i < 100 && !condition(); i++)
                Thread.Sleep(100);
            return condition();
        }

        public static string CloseMessageBox()
        {
            Form box = null;
            // The lambda assigns box as a side effect, so after a true result box holds the form
            // found by the last check.
            Xunit.Assert.True(Wait(() => (box = Application.OpenForms.Cast<Form>().FirstOrDefault(f => f.GetType().Name == "MessageBoxForm")) != null), "no message box");
            var text = (string)box.GetType().GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(box);
            // Invoke runs Close on the thread that owns the form, as Windows Forms requires.
            box.Invoke(new MethodInvoker(box.Close));
            return text;
        }
    }
}
