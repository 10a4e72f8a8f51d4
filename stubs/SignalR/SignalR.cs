// Stands in for Microsoft.AspNet.SignalR, which can't be hosted here (SignalR.Core needs Owin, its
// System.Web host is not served): hubs, GlobalHost's hub contexts and dynamic clients, over plain
// polling. GET ~/signalr?hub=Name&id=... connects (an unknown id gets a new connection and a new hub,
// as SignalR creates one on connect) and answers {id, messages: [{method, args}]} addressed to it
// since the last poll; POST ~/signalr {id, hub, method, args} calls a hub's public method on a new hub.
// Every connection receives the calls to All of every hub; a connection not polled for a minute is dropped.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Dynamic;
using System.IO;
using System.Linq;
using System.Web;
using System.Web.Routing;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Microsoft.AspNet.SignalR
{
    public interface IHubContext
    {
        HubClients Clients { get; }
    }

    public abstract class Hub : IHubContext
    {
        public HubClients Clients => HubClients.Instance;
    }

    public static class GlobalHost
    {
        public static ConnectionManager ConnectionManager { get; } = new ConnectionManager();
    }

    public class ConnectionManager
    {
        private class HubContext : IHubContext
        {
            public HubClients Clients => HubClients.Instance;
        }

        public IHubContext GetHubContext<T>() where T : Hub => new HubContext();
    }

    public class HubClients
    {
        internal static readonly HubClients Instance = new HubClients();
        internal static readonly ConcurrentDictionary<string, Connection> Connections = new ConcurrentDictionary<string, Connection>();

        public dynamic All => new ClientProxy(Connections.Values);

        public dynamic Client(string connectionId) =>
            new ClientProxy(Connections.TryGetValue(connectionId, out var c) ? new[] { c } : new Connection[0]);
    }

    internal class Connection
    {
        public readonly ConcurrentQueue<object> Messages = new ConcurrentQueue<object>();
        public DateTime Seen = DateTime.Now;
    }

    internal class ClientProxy : DynamicObject
    {
        private readonly IEnumerable<Connection> _targets;

        public ClientProxy(IEnumerable<Connection> targets) => _targets = targets;

        public override bool TryInvokeMember(InvokeMemberBinder binder, object[] args, out object result)
        {
            foreach (var c in _targets) c.Messages.Enqueue(new { method = binder.Name, args });
            result = null;
            return true;
        }
    }

    public class HubHandler : IRouteHandler, IHttpHandler, IRouteConstraint
    {
        public bool IsReusable => true;

        public IHttpHandler GetHttpHandler(RequestContext requestContext) => this;

        // keeps Url.Action from generating ~/signalr?controller=...
        public bool Match(HttpContextBase h, Route r, string p, RouteValueDictionary v, RouteDirection direction) =>
            direction == RouteDirection.IncomingRequest;

        private static Hub CreateHub(string name) => (Hub)Activator.CreateInstance(typeof(Hub).Assembly.GetTypes()
            .First(t => t.IsSubclassOf(typeof(Hub)) && string.Equals(t.Name, name, StringComparison.OrdinalIgnoreCase)));

        public void ProcessRequest(HttpContext context)
        {
            var request = context.Request;
            context.Response.ContentType = "application/json";
            if (request.HttpMethod == "POST")
            {
                var call = JObject.Parse(new StreamReader(request.InputStream).ReadToEnd());
                var hub = CreateHub((string)call["hub"]);
                var method = hub.GetType().GetMethod((string)call["method"]);
                var args = (JArray)call["args"];
                var result = method.Invoke(hub, method.GetParameters().Select((p, i) => args[i].ToObject(p.ParameterType)).ToArray());
                context.Response.Write(JsonConvert.SerializeObject(new { result }));
                return;
            }
            var id = request["id"];
            if (string.IsNullOrEmpty(id) || !HubClients.Connections.TryGetValue(id, out var connection))
            {
                CreateHub(request["hub"]);
                id = Guid.NewGuid().ToString();
                connection = HubClients.Connections[id] = new Connection();
            }
            connection.Seen = DateTime.Now;
            var messages = new List<object>();
            while (connection.Messages.TryDequeue(out var m)) messages.Add(m);
            foreach (var stale in HubClients.Connections.Where(c => c.Value.Seen < DateTime.Now.AddMinutes(-1)).ToList())
                HubClients.Connections.TryRemove(stale.Key, out _);
            context.Response.Write(JsonConvert.SerializeObject(new { id, messages }));
        }
    }

    public static class RouteExtensions
    {
        public static void MapHubs(this RouteCollection routes)
        {
            var handler = new HubHandler();
            routes.Add(new Route("signalr", null, new RouteValueDictionary { ["hubs"] = handler }, handler));
        }
    }
}
