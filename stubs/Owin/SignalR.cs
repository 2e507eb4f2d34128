// Stand-in for the ASP.NET SignalR 2 server (Microsoft.AspNet.SignalR), which NuGet does not serve here.
// Hub with Context.Request.Environment, Clients.Others, OnConnected/OnDisconnected; HubServer speaks the part of the
// SignalR 2 protocol the real Microsoft.AspNet.SignalR.Client uses with one transport (server-sent events):
// negotiate, connect, start, send (hub invocation), abort, plus keep-alives.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Dynamic;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Web;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Microsoft.AspNet.SignalR
{
    public interface IRequest
    {
        IDictionary<string, object> Environment { get; }
    }

    public class HubCallerContext
    {
        public HubCallerContext(IRequest request)
        {
            Request = request;
        }

        /// <summary>
        /// The caller context carries only Request here; the real HubCallerContext also has
        /// ConnectionId, User, Headers and QueryString.
        /// </summary>
        public IRequest Request { get; }
    }

    public class HubCallerConnectionContext
    {
        internal HubCallerConnectionContext(HubServer server, string hubName, string callerId)
        {
            // Only Others exists here; the real context also offers All, Caller, Client(id), Group
            // and other targets.
            Others = new ClientsProxy(server, hubName, callerId);
        }

        /// <summary>Every connection of the hub except the caller; a method called on it is invoked on those clients.</summary>
        public dynamic Others { get; }
    }

    internal class ClientsProxy : DynamicObject
    {
        private readonly HubServer server;
        private readonly string hubName;
        private readonly string exceptId;

        public ClientsProxy(HubServer server, string hubName, string exceptId)
        {
            this.server = server;
            this.hubName = hubName;
            this.exceptId = exceptId;
        }

        public override bool TryInvokeMember(InvokeMemberBinder binder, object[] args, out object result)
        {
            server.Broadcast(hubName, binder.Name, args, exceptId);
            result = Task.FromResult<object>(null);
            return true;
        }
    }

    public abstract class Hub : IDisposable
    {
        public HubCallerContext Context { get; set; }
        public HubCallerConnectionContext Clients { get; set; }

        public virtual Task OnConnected()
        {
            return Task.FromResult<object>(null);
        }

        public virtual Task OnDisconnected(bool stopCalled)
        {
            return Task.FromResult<object>(null);
        }

        /// <summary>
        /// Dispose does nothing here, while the real Hub calls its virtual Dispose(bool) so derived
        /// hubs can release resources.
        /// </summary>
        public void Dispose()
        {
        }
    }

    internal class OwinRequest : IRequest
    {
        public OwinRequest(HttpListenerRequest request)
        {
            // The environment holds only the remote IP address, not the full OWIN environment that
            // the real server passes to hubs.
            Environment = new Dictionary<string, object>
            {
                { "server.RemoteIpAddress", request.RemoteEndPoint?.Address.ToString() },
            };
        }

        public IDictionary<string, object> Environment { get; }
    }

    internal class ClientConnection
    {
        public string Id;
        public string[] Hubs;
        public HttpListenerResponse Response;
        public IRequest Request;
        public readonly object WriteLock = new object();
    }

    /// <summary>
    /// Serves the hubs at one path. Each connection holds one open server-sent-events response; messages to the
    /// client are written to it, calls from the client arrive as separate "send" requests.
    /// </summary>
    internal class HubServer
    {
        private const int KeepAliveSeconds = 10;
        private readonly string path;
        private readonly ConcurrentDictionary<string, ClientConnection> connections = new ConcurrentDictionary<string, ClientConnection>();
        private Dictionary<string, Type> hubTypes;
        private long cursor;
        private readonly Timer keepAlive;

        public HubServer(string path)
        {
            this.path = path;
            keepAlive = new Timer(_ => SendKeepAlive(), null, KeepAliveSeconds * 1000, KeepAliveSeconds * 1000);
        }

        public bool Handle(HttpListenerContext context)
        {
            string localPath = context.Request.Url.AbsolutePath.TrimEnd('/');
            if (!localPath.StartsWith(path, StringComparison.OrdinalIgnoreCase))
            {
                return false;
            }
            var query = context.Request.QueryString;
            string transport = query["transport"];
            ClientConnection connection = null;
            if (query["connectionToken"] != null)
            {
                connections.TryGetValue(query["connectionToken"], out connection);
            }
            switch (localPath.Substring(path.Length).Trim('/').ToLowerInvariant())
            {
                case "negotiate":
                    // The token is the bare connection id, whereas the real server sends a
                    // protected token that also carries the user name.
                    string id = Guid.NewGuid().ToString();
                    WriteJson(context.Response, new JObject
                    {
                        ["Url"] = path,
                        ["ConnectionToken"] = id,
                        ["ConnectionId"] = id,
                        ["KeepAliveTimeout"] = KeepAliveSeconds * 2.0,
                        ["DisconnectTimeout"] = 30.0,
                        ["ConnectionTimeout"] = 110.0,
                        ["TryWebSockets"] = false,
                        ["ProtocolVersion"] = query["clientProtocol"] ?? "1.5",
                        ["TransportConnectTimeout"] = 5.0,
                        ["LongPollDelay"] = 0.0,
                    });
                    return true;
                case "connect":
                case "reconnect":
                    if (transport != "serverSentEvents" || query["connectionToken"] == null)
                    {
                        return Fail(context.Response, 400, "Only the serverSentEvents transport is served.");
                    }
                    Connect(context, query["connectionToken"], ParseHubNames(query["connectionData"]), localPath.EndsWith("/connect", StringComparison.OrdinalIgnoreCase));
                    return true;
                case "start":
                    if (connection == null)
                    {
                        return Fail(context.Response, 400, "Unknown connection.");
                    }
                    WriteJson(context.Response, new JObject { ["Response"] = "started" });
                    return true;
                case "send":
                    if (connection == null)
                    {
                        return Fail(context.Response, 400, "Unknown connection.");
                    }
                    string body;
                    using (var reader = new StreamReader(context.Request.InputStream, Encoding.UTF8))
                    {
                        body = reader.ReadToEnd();
                    }
                    string data = HttpUtility.ParseQueryString(body)["data"];
                    WriteJson(context.Response, Invoke(connection, new OwinRequest(context.Request), JObject.Parse(data)));
                    return true;
                case "abort":
                    if (connection != null)
                    {
                        Drop(connection, new OwinRequest(context.Request), true);
                    }
                    context.Response.Close();
                    return true;
                default:
                    return Fail(context.Response, 400, "Unknown request.");
            }
        }

        private void Connect(HttpListenerContext context, string id, string[] hubs, bool isNew)
        {
            var connection = new ClientConnection { Id = id, Hubs = hubs, Response = context.Response, Request = new OwinRequest(context.Request) };
            context.Response.ContentType = "text/event-stream";
            context.Response.SendChunked = true;
            Write(connection, "initialized");
            connections[id] = connection;
            // A reconnect runs no hub callback, whereas the real server calls OnReconnected, a
            // method this Hub lacks.
            if (isNew)
            {
                foreach (string hub in hubs)
                {
                    RunOnHub(hub, connection, connection.Request, h => h.OnConnected());
                }
            }
            Write(connection, new JObject { ["C"] = NextCursor(), ["S"] = 1, ["M"] = new JArray() }.ToString(Formatting.None));
        }

        private JObject Invoke(ClientConnection connection, IRequest request, JObject invocation)
        {
            var reply = new JObject { ["I"] = invocation.Value<string>("I") };
            try
            {
                string hubName = invocation.Value<string>("H");
                string methodName = invocation.Value<string>("M");
                JArray args = invocation["A"] as JArray ?? new JArray();
                Type hubType = FindHub(hubName);
                MethodInfo method = hubType?.GetMethods(BindingFlags.Instance | BindingFlags.Public)
                    .FirstOrDefault(m => m.DeclaringType != typeof(Hub) && m.DeclaringType != typeof(object)
                        && string.Equals(m.Name, methodName, StringComparison.OrdinalIgnoreCase) && m.GetParameters().Length == args.Count);
                if (method == null)
                {
                    throw new MissingMethodException(hubName, methodName);
                }
                object[] values = method.GetParameters().Select((p, i) => args[i].ToObject(p.ParameterType)).ToArray();
                RunOnHub(hubName, connection, request, h => method.Invoke(h, values));
            }
            catch (Exception e)
            {
                Exception inner = e is TargetInvocationException || e is AggregateException ? e.GetBaseException() : e;
                // The exception message goes to the client as it is; the real server sends a
                // generic message unless detailed errors are enabled.
                reply["E"] = inner.Message;
            }
            return reply;
        }

        private object RunOnHub(string hubName, ClientConnection connection, IRequest request, Func<Hub, object> action)
        {
            Type hubType = FindHub(hubName);
            if (hubType == null)
            {
                return null;
            }
            using (var hub = (Hub)Activator.CreateInstance(hubType))
            {
                hub.Context = new HubCallerContext(request);
                hub.Clients = new HubCallerConnectionContext(this, hubType.Name, connection.Id);
                object result = action(hub);
                (result as Task)?.Wait();
                return result;
            }
        }

        internal void Broadcast(string hubName, string method, object[] args, string exceptId)
        {
            var message = new JObject
            {
                ["C"] = NextCursor(),
                ["M"] = new JArray(new JObject { ["H"] = hubName, ["M"] = method, ["A"] = JArray.FromObject(args) }),
            }.ToString(Formatting.None);
            // No message is buffered, so a client that is not connected when this runs never gets
            // it, unlike the real server, which replays missed messages by cursor on reconnect.
            foreach (ClientConnection connection in connections.Values.ToArray())
            {
                if (connection.Id != exceptId && connection.Hubs.Contains(hubName, StringComparer.OrdinalIgnoreCase))
                {
                    Write(connection, message);
                }
            }
        }

        private void SendKeepAlive()
        {
            foreach (ClientConnection connection in connections.Values.ToArray())
            {
                Write(connection, "{}");
            }
        }

        /// <summary>Writes one event; a connection whose stream fails is dropped as disconnected.</summary>
        private void Write(ClientConnection connection, string data)
        {
            byte[] bytes = Encoding.UTF8.GetBytes("data: " + data + "\n\n");
            try
            {
                lock (connection.WriteLock)
                {
                    connection.Response.OutputStream.Write(bytes, 0, bytes.Length);
                    connection.Response.OutputStream.Flush();
                }
            }
            catch (Exception)
            {
                // The connection is dropped and OnDisconnected(false) runs at once, where the real
                // server first waits DisconnectTimeout for a reconnect.
                Drop(connection, connection.Request, false);
            }
        }

        private void Drop(ClientConnection connection, IRequest request, bool stopCalled)
        {
            ClientConnection removed;
            if (!connections.TryRemove(connection.Id, out removed))
            {
                return;
            }
            try { removed.Response.Abort(); } catch (Exception) { }
            foreach (string hub in removed.Hubs)
            {
                try
                {
                    RunOnHub(hub, removed, request, h => h.OnDisconnected(stopCalled));
                }
                catch (Exception)
                {
                }
            }
        }

        public void CloseAll()
        {
            keepAlive.Dispose();
            foreach (ClientConnection connection in connections.Values.ToArray())
            {
                connections.TryRemove(connection.Id, out _);
                try { connection.Response.Abort(); } catch (Exception) { }
            }
        }

        private Type FindHub(string name)
        {
            if (hubTypes == null)
            {
                var found = new Dictionary<string, Type>(StringComparer.OrdinalIgnoreCase);
                foreach (Assembly assembly in AppDomain.CurrentDomain.GetAssemblies())
                {
                    Type[] types;
                    try { types = assembly.GetTypes(); }
                    catch (ReflectionTypeLoadException e) { types = e.Types.Where(t => t != null).ToArray(); }
                    foreach (Type type in types.Where(t => typeof(Hub).IsAssignableFrom(t) && !t.IsAbstract))
                    {
                        // Hubs register by class name only; a HubName attribute, which the real
                        // server honours, has no effect here.
                        found[type.Name] = type;
                    }
                }
                hubTypes = found;
            }
            Type hubType;
            return name != null && hubTypes.TryGetValue(name, out hubType) ? hubType : null;
        }

        private static string[] ParseHubNames(string connectionData)
        {
            if (string.IsNullOrEmpty(connectionData))
            {
                return new string[0];
            }
            return JArray.Parse(connectionData).OfType<JObject>()
                .Select(o => (string)o.GetValue("name", StringComparison.OrdinalIgnoreCase)).Where(n => n != null).ToArray();
        }

        private string NextCursor()
        {
            return Interlocked.Increment(ref cursor).ToString();
        }

        private static void WriteJson(HttpListenerResponse response, JObject json)
        {
            byte[] bytes = Encoding.UTF8.GetBytes(json.ToString(Formatting.None));
            response.ContentType = "application/json; charset=UTF-8";
            response.ContentLength64 = bytes.Length;
            response.OutputStream.Write(bytes, 0, bytes.Length);
            response.Close();
        }

        private static bool Fail(HttpListenerResponse response, int status, string message)
        {
            byte[] bytes = Encoding.UTF8.GetBytes(message);
            response.StatusCode = status;
            response.OutputStream.Write(bytes, 0, bytes.Length);
            response.Close();
            return true;
        }
    }
}
