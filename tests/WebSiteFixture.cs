/*
 * Starts the site once for the "web" test collection by running the site's start script with a
 * fixed port, and stops it with the same script on Dispose. Its static members give the tests one
 * place to find the site folder, open isolated cookie sessions, make blocking GET requests and
 * follow the Home/ServerPush progress feed until a run ends.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Text.RegularExpressions;
using System.Threading;

namespace Tests
{
    /// <summary>
    /// The web application as its start script serves it (nginx + fastcgi-mono-server4 on 127.0.0.1).
    /// </summary>
    public class WebSiteFixture : IDisposable
    {
        /// <summary>
        /// Every session and the start and stop commands use this port.
        /// </summary>
        public const int Port = 8191;
        /// <summary>
        /// Four directories above the test assembly's base directory; the site folder lies beneath
        /// it.
        /// </summary>
        public static readonly string Root = Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "../../../.."));
        public static readonly string Site = Path.Combine(Root, "BTermServices");

        public WebSiteFixture()
        {
            // Startup counts as successful only when the script output contains "serving".
            // Otherwise the constructor throws with that output and the whole collection fails.
            var output = Script("start.sh", Port.ToString());
            if (!output.Contains("serving"))
                throw new Exception("the site did not start: " + output);
        }

        public void Dispose()
        {
            // Calls the same script with "stop" and the port.
            Script("start.sh", "stop " + Port);
        }

        public static string Script(string script, string args)
        {
            var psi = new ProcessStartInfo("bash", Path.Combine(Site, script) + " " + args) { RedirectStandardOutput = true, RedirectStandardError = true, UseShellExecute = false };
            using (var p = Process.Start(psi))
            {
                // Returns standard output followed by standard error, joined into one string.
                var output = p.StandardOutput.ReadToEnd() + p.StandardError.ReadToEnd();
                p.WaitForExit();
                return output;
            }
        }

        /// <summary>A browser session: keeps its cookies, follows redirects only when asked.</summary>
        public static HttpClient NewSession(bool followRedirects = false)
        {
            // Each session has its own cookie container, so no state is shared between sessions.
            // Without redirects, a 302 reply reaches the test as is.
            return new HttpClient(new HttpClientHandler { CookieContainer = new CookieContainer(), AllowAutoRedirect = followRedirects })
            { BaseAddress = new Uri("http://127.0.0.1:" + Port + "/"), Timeout = TimeSpan.FromMinutes(2) };
        }

        public static string Get(HttpClient client, string url)
        {
            // Blocks for the body. GetStringAsync throws on a non-success status, and .Result
            // wraps that exception in an AggregateException.
            return client.GetStringAsync(url).Result;
        }

        /// <summary>Polls Home/ServerPush until the progress reaches 100; returns the whole log.</summary>
        public static string PollToEnd(HttpClient client, out int lastId)
        {
            var log = "";
            // Starting from id 0 collects the whole log from the beginning.
            lastId = 0;
            // Up to 200 polls with 100 ms pauses, plus the time each request takes.
            for (int i = 0; i < 200; i++)
            {
                var reply = Get(client, "Home/ServerPush?lastId=" + lastId);
                // Keeps the highest "ID" seen so the next poll asks only for newer entries.
                foreach (Match m in Regex.Matches(reply, "\"ID\":(\\d+)")) lastId = Math.Max(lastId, int.Parse(m.Groups[1].Value));
                // Captures each JSON "Msg" string, escaped quotes included, and turns its escapes
                // back into characters before adding it to the log.
                foreach (Match m in Regex.Matches(reply, "\"Msg\":\"((?:[^\"\\\\]|\\\\.)*)\"")) log += Regex.Unescape(m.Groups[1].Value);
                // The log returned includes the messages of the reply that reached 100.
                if (reply.Contains("\"BarProgress\":100")) return log;
                Thread.Sleep(100);
            }
            // The log gathered so far becomes the exception message.
            throw new TimeoutException(log);
        }
    }
}
