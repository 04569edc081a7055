/*
 * Checks that TipOfTheDay fetches its tip file over HTTP from the configured address. A local
 * HttpListener answers one request, and the tips raised during the following second are collected.
 * Every call resets the environment, so each request comes from a new TipOfTheDay instance.
 */
using SpecificComponents;
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Xunit;

namespace Tracker.Tests
{
    public class TipOfTheDayTests
    {
        /// <summary>
        /// Serves one request from the address set in settings.ini: the content at servedPath, a
        /// 404 for any other path.
        /// </summary>
        private List<string> tipsRaisedWhenServing(string servedPath, string content)
        {
            // Binding port 0 lets the system pick a free port, which is released again so
            // HttpListener can take it.
            TcpListener freePort = new TcpListener(IPAddress.Loopback, 0);
            freePort.Start();
            string address = "http://127.0.0.1:" + ((IPEndPoint)freePort.LocalEndpoint).Port + "/";
            freePort.Stop();
            HttpListener listener = new HttpListener();
            listener.Prefixes.Add(address);
            listener.Start();

            // The listener is already running, so TipOfTheDay's request waits until
            // BeginGetContext below. The handler is attached before that request is answered, so
            // no tip can be raised unseen.
            TestEnvironment.reset("[tipOfTheDay]\ntipOfTheDayUrl=" + address + "tips/\n");
            List<string> tips = new List<string>();
            TipOfTheDay.getInstance().onChangeTip += (string tip) => tips.Add(tip);

            IAsyncResult request = listener.BeginGetContext(null, null);
            // Fails the test if no request arrives within 10 s.
            Assert.True(request.AsyncWaitHandle.WaitOne(10000));
            HttpListenerContext context = listener.EndGetContext(request);
            bool found = context.Request.Url.AbsolutePath == servedPath;
            byte[] body = Encoding.UTF8.GetBytes(found ? content : "");
            context.Response.StatusCode = found ? 200 : 404;
            context.Response.OutputStream.Write(body, 0, body.Length);
            context.Response.Close();
            // Gives TipOfTheDay a second to read the response and raise its tip before the
            // listener stops.
            Thread.Sleep(1000);
            listener.Stop();
            return tips;
        }

        [Fact]
        public void aTipIsRaisedFromTheSetAddressButNotFromAMissingFileOrANonArray()
        {
            // The file name carries the application's version, 1.0.0.
            string tipPath = "/tips/tip1_0_0.txt";

            List<string> tips = tipsRaisedWhenServing(tipPath, "[\"first tip\", \"second tip\"]");
            // Exactly one tip is raised, and it comes from the served array.
            Assert.Contains(Assert.Single(tips), new[] { "first tip", "second tip" });

            // A 404 for the expected file, or a body that is not a JSON array, raises no tip.
            Assert.Empty(tipsRaisedWhenServing("/tips/another.txt", "[\"first tip\"]"));
            Assert.Empty(tipsRaisedWhenServing(tipPath, "first tip"));
        }
    }
}
