/*
 * Checks MessageHub broadcasting through the site's ~/signalr endpoint. Each Page opens a browser,
 * takes a connection id and polls for broadcastMessage entries. One test calls Send from one page
 * and expects both pages to receive the message. The other publishes to the station queue and
 * expects delivery before and after two Home/Restart calls, with one consumer left at the end.
 */
using System;
using System.Linq;
using System.Net.Http;
using System.Threading;
using CALNELIA.Utility.Queue;
using Newtonsoft.Json.Linq;
using Xunit;

namespace CALNELIA.Tests
{
    /// <summary>
    /// MessageHub over the SignalR stand-in: pages connect to ~/signalr, call Send and receive
    /// broadcastMessage from other pages and from the station queue, also after Home/Restart.
    /// </summary>
    [Collection("site")]
    public class MessageHubTests
    {
        private readonly SiteFixture _site;

        public MessageHubTests(SiteFixture site) => _site = site;

        private sealed class Page : IDisposable
        {
            public readonly Browser Browser;
            public readonly string Id;

            public Page(SiteFixture site)
            {
                Browser = site.Open();
                // Connecting to the hub returns a JSON object whose id identifies this page in
                // later polls and sends.
                Id = (string)JObject.Parse(Browser.Get("signalr?hub=MessageHub"))["id"];
            }

            /// <summary>Polls for up to 15 s until a broadcastMessage whose message is text arrives.</summary>
            public JToken Receive(string text)
            {
                // 30 polls 500 ms apart make the 15 s limit; null means nothing arrived in time,
                // and the callers' assertions then fail.
                for (var i = 0; i < 30; i++)
                {
                    var found = JObject.Parse(Browser.Get("signalr?id=" + Id))["messages"]
                        .FirstOrDefault(m => (string)m["method"] == "broadcastMessage" && ((string)m["args"][1]).Contains(text));
                    if (found != null) return found["args"];
                    Thread.Sleep(500);
                }
                return null;
            }

            public void Dispose() => Browser.Dispose();
        }

        private static string Publish()
        {
            // A random text makes this message identifiable among others already queued.
            var text = Guid.NewGuid().ToString("N");
            using (var queue = new QueueHelper())
                queue.Publish(new QueueImpl("0001.Message"), text);
            return text;
        }

        [Fact]
        public void SendReachesEveryConnectedPage()
        {
            using (var sender = new Page(_site))
            using (var other = new Page(_site))
            {
                var text = Guid.NewGuid().ToString("N");
                sender.Browser.Send(HttpMethod.Post, "signalr",
                    new JObject { ["id"] = sender.Id, ["hub"] = "MessageHub", ["method"] = "Send", ["args"] = new JArray("张三", text) }.ToString());
                Assert.Equal("张三", (string)other.Receive(text)?[0]);
                Assert.NotNull(sender.Receive(text));
            }
        }

        [Fact]
        public void QueueMessagesReachPagesBeforeAndAfterRestart()
        {
            using (var page = new Page(_site))
            using (var admin = _site.Open(SiteFixture.Admin, SiteFixture.AdminPassword))
            {
                Assert.NotNull(page.Receive(Publish()));
                for (var i = 0; i < 2; i++)
                {
                    var status = JObject.Parse(admin.Get("Home/Restart"));
                    Assert.True((bool)status["IsOpen"]);
                    Assert.NotNull(page.Receive(Publish()));
                }
                // After two restarts exactly one consumer must remain.
                Assert.Equal(1, (int)JObject.Parse(admin.Get("Home/Status"))["Consumers"]);
            }
        }
    }
}
