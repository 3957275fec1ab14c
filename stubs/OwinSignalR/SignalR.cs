// Stand-in for the ASP.NET SignalR 2 server (Microsoft.AspNet.SignalR.Core and its OWIN host),
// which no registry serves here. Only what LocalSign calls: hubs, hub contexts and MapSignalR
// speaking SignalR 2 to its .NET and JavaScript clients over server-sent events (no WebSockets).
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
using Microsoft.AspNet.SignalR;
using Microsoft.AspNet.SignalR.Infrastructure;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Owin;

namespace Microsoft.AspNet.SignalR
{
    /// <summary>A new instance answers each call; Clients reaches every client of the hub.</summary>
    public abstract class Hub
    {
        public HubConnectionContext Clients { get; internal set; }

        public virtual Task OnConnected()
        {
            return Task.FromResult(0);
        }
    }

    public class HubConnectionContext
    {
        internal HubConnectionContext(ConnectionManager manager, string hubName)
        {
            All = new ClientProxy(manager, hubName);
        }

        /// <summary>All.method(args) calls method on every client connected to the hub.</summary>
        public dynamic All { get; }
    }

    public interface IHubContext
    {
        HubConnectionContext Clients { get; }
    }

    public class HubConfiguration
    {
        public bool EnableJSONP { get; set; }
        public DefaultDependencyResolver Resolver { get; set; } = new DefaultDependencyResolver();
    }

    /// <summary>Holds the connection manager whose hub contexts reach the clients of the server
    /// that MapSignalR gave this resolver to.</summary>
    public class DefaultDependencyResolver
    {
        internal ConnectionManager ConnectionManager { get; } = new ConnectionManager();

        public T Resolve<T>()
        {
            // Only the connection manager, or a type it implements such as IConnectionManager,
            // resolves here, and any other type gives default; the library's resolver also serves
            // its other registered services.
            return ConnectionManager is T manager ? manager : default(T);
        }
    }

    internal class ClientProxy : DynamicObject
    {
        private readonly ConnectionManager _manager;
        private readonly string _hubName;

        public ClientProxy(ConnectionManager manager, string hubName)
        {
            _manager = manager;
            _hubName = hubName;
        }

        public override bool TryInvokeMember(InvokeMemberBinder binder, object[] args, out object result)
        {
            _manager.Broadcast(_hubName, binder.Name, args);
            // The broadcast has already been written to every stream by the time this returns, so
            // the caller gets a finished task, where the library returns a task for the send.
            result = Task.FromResult(0);
            return true;
        }
    }

    /// <summary>One client's server-sent event stream; writes are serialised.</summary>
    internal class Connection
    {
        private readonly object _lock = new object();
        private HttpListenerResponse _stream;
        private int _messageId;
        private readonly object _order = new object();
        private int _nextInvocation;

        public Connection(IEnumerable<string> hubs)
        {
            Hubs = new HashSet<string>(hubs, StringComparer.OrdinalIgnoreCase);
        }

        public HashSet<string> Hubs { get; }

        public void Attach(HttpListenerResponse stream)
        {
            lock (_lock)
            {
                _stream?.Abort();
                _stream = stream;
            }
        }

        /// <summary>Writes one "data:" line; false once the client has gone.</summary>
        public bool Send(string data)
        {
            lock (_lock)
            {
                if (_stream == null) return true;
                try
                {
                    var bytes = Encoding.UTF8.GetBytes("data: " + data + "\n\n");
                    _stream.OutputStream.Write(bytes, 0, bytes.Length);
                    _stream.OutputStream.Flush();
                    return true;
                }
                catch (Exception)
                {
                    _stream = null;
                    return false;
                }
            }
        }

        /// <summary>Runs a hub invocation after those the client numbered before it (waiting at most
        /// a second for them), so the hub gets them in the order they were sent.</summary>
        public T InOrder<T>(string callId, Func<T> invoke)
        {
            if (!int.TryParse(callId, out var id))
            {
                return invoke();
            }

            lock (_order)
            {
                var deadline = DateTime.UtcNow.AddSeconds(1);
                while (id > _nextInvocation && DateTime.UtcNow < deadline)
                {
                    Monitor.Wait(_order, deadline - DateTime.UtcNow);
                }
            }

            try
            {
                return invoke();
            }
            finally
            {
                lock (_order)
                {
                    _nextInvocation = Math.Max(_nextInvocation, id + 1);
                    Monitor.PulseAll(_order);
                }
            }
        }

        public bool SendMessages(object messages, bool init = false)
        {
            var id = "d-" + Interlocked.Increment(ref _messageId);
            return Send(JsonConvert.SerializeObject(init ? (object)new { C = id, S = 1, M = messages } : new { C = id, M = messages }));
        }

        public void Close()
        {
            lock (_lock)
            {
                try { _stream?.Close(); } catch (Exception) { /* the client has gone */ }
                _stream = null;
            }
        }
    }
}

namespace Microsoft.AspNet.SignalR.Infrastructure
{
    public interface IConnectionManager
    {
        IHubContext GetHubContext<T>() where T : Hub;
    }

    internal class ConnectionManager : IConnectionManager
    {
        private readonly ConcurrentDictionary<string, Connection> _connections = new ConcurrentDictionary<string, Connection>();

        public IHubContext GetHubContext<T>() where T : Hub
        {
            return new HubContext(new HubConnectionContext(this, typeof(T).Name));
        }

        public Connection Get(string token)
        {
            return _connections.TryGetValue(token ?? "", out var connection) ? connection : null;
        }

        public Connection Add(string token, IEnumerable<string> hubs)
        {
            return _connections.GetOrAdd(token, _ => new Connection(hubs));
        }

        public void Remove(string token)
        {
            if (_connections.TryRemove(token ?? "", out var connection))
            {
                connection.Close();
            }
        }

        public void Broadcast(string hubName, string method, object[] args)
        {
            var message = new[] { new { H = hubName, M = method, A = args } };
            foreach (var pair in _connections.Where(p => p.Value.Hubs.Contains(hubName)))
            {
                if (!pair.Value.SendMessages(message))
                {
                    Remove(pair.Key);
                }
            }
        }

        public void KeepAlive()
        {
            foreach (var pair in _connections)
            {
                if (!pair.Value.Send("{}"))
                {
                    Remove(pair.Key);
                }
            }
        }

        public void CloseAll()
        {
            foreach (var token in _connections.Keys)
            {
                Remove(token);
            }
        }

        private class HubContext : IHubContext
        {
            public HubContext(HubConnectionContext clients)
            {
                Clients = clients;
            }

            public HubConnectionContext Clients { get; }
        }
    }

    /// <summary>The /signalr endpoints: negotiate, connect, reconnect, start, send, ping, abort.</summary>
    internal class HubDispatcher
    {
        private const int KeepAliveSeconds = 20;
        private readonly ConnectionManager _manager;
        private readonly bool _jsonp;
        private readonly Timer _keepAlive;

        public HubDispatcher(HubConfiguration configuration, CancellationToken appDisposing)
        {
            _manager = configuration.Resolver.ConnectionManager;
            _jsonp = configuration.EnableJSONP;
            _keepAlive = new Timer(_ => _manager.KeepAlive(), null, KeepAliveSeconds * 1000 / 3, KeepAliveSeconds * 1000 / 3);
            appDisposing.Register(() => { _keepAlive.Dispose(); _manager.CloseAll(); });
        }

        public bool Handle(HttpListenerContext context)
        {
            var path = context.Request.Url.AbsolutePath;
            if (!path.StartsWith("/signalr", StringComparison.OrdinalIgnoreCase))
            {
                return false;
            }

            var query = context.Request.QueryString;
            var token = query["connectionToken"];
            // The transport query field is read nowhere: connect and reconnect always answer as
            // server-sent events and there is no poll endpoint, unlike the library, which also
            // serves WebSockets, forever frame and long polling.
            switch (path.Substring("/signalr".Length).Trim('/').ToLowerInvariant())
            {
                case "negotiate":
                    // The connection token is the bare connection id and is used as it stands,
                    // whereas the library hands out a protected token that it checks on every
                    // later request.
                    var id = Guid.NewGuid().ToString("N");
                    var protocol = query["clientProtocol"];
                    _reply(context, new
                    {
                        Url = "/signalr",
                        ConnectionToken = id,
                        ConnectionId = id,
                        KeepAliveTimeout = (double)KeepAliveSeconds,
                        DisconnectTimeout = 30.0,
                        ConnectionTimeout = 110.0,
                        TryWebSockets = false,
                        ProtocolVersion = protocol != null && decimal.TryParse(protocol, System.Globalization.NumberStyles.Number, System.Globalization.CultureInfo.InvariantCulture, out var version) && version >= 1.4m && version <= 2.1m ? protocol : "1.5",
                        // Generous: the first TLS handshake of a freshly started Mono process can be slow.
                        TransportConnectTimeout = 30.0,
                        LongPollDelay = 0.0
                    });
                    break;
                case "connect":
                    _connect(context, token, true);
                    break;
                case "reconnect":
                    _connect(context, token, false);
                    break;
                case "start":
                    _reply(context, new { Response = "started" });
                    break;
                case "ping":
                    _reply(context, new { Response = "pong" });
                    break;
                case "send":
                    var invocation = JObject.Parse(_readData(context));
                    var connection = _manager.Get(token);
                    _reply(context, connection != null ? connection.InOrder((string)invocation["I"], () => _invoke(invocation)) : _invoke(invocation));
                    break;
                case "abort":
                    // Removing the connection only closes its stream: no hub's OnDisconnected runs
                    // here, unlike the library.
                    _manager.Remove(token);
                    _reply(context, null);
                    break;
                default:
                    context.Response.StatusCode = 404;
                    context.Response.Close();
                    break;
            }

            return true;
        }

        private void _connect(HttpListenerContext context, string token, bool init)
        {
            var hubs = JArray.Parse(context.Request.QueryString["connectionData"] ?? "[]")
                .Select(hub => (string)((JObject)hub).GetValue("name", StringComparison.OrdinalIgnoreCase))
                .ToList();
            var response = context.Response;
            response.ContentType = "text/event-stream";
            response.SendChunked = true;
            response.AddHeader("Cache-Control", "no-cache");

            var connection = _manager.Add(token, hubs);
            connection.Attach(response);
            // A reconnect only attaches the new stream and sends a keep-alive; no hub hears of it,
            // unlike the library, which calls OnReconnected.
            if (!init)
            {
                connection.Send("{}");
                return;
            }

            // The JavaScript client waits for "initialized"; the .NET client for the S:1 message.
            connection.Send("initialized");
            connection.SendMessages(new object[0], true);
            foreach (var hubName in hubs)
            {
                var hubType = _findHub(hubName);
                if (hubType != null)
                {
                    _createHub(hubType).OnConnected();
                }
            }
        }

        private object _invoke(JObject invocation)
        {
            var callId = (string)invocation["I"];
            try
            {
                var hubType = _findHub((string)invocation["H"]) ?? throw new InvalidOperationException($"'{invocation["H"]}' Hub could not be resolved.");
                var args = (JArray)invocation["A"] ?? new JArray();
                var method = hubType.GetMethods(BindingFlags.Public | BindingFlags.Instance)
                    .FirstOrDefault(m => m.DeclaringType != typeof(Hub) && m.DeclaringType != typeof(object)
                        && string.Equals(m.Name, (string)invocation["M"], StringComparison.OrdinalIgnoreCase)
                        && m.GetParameters().Length == args.Count)
                    ?? throw new InvalidOperationException($"'{invocation["M"]}' method could not be resolved on hub '{invocation["H"]}'.");

                // An object (or dynamic) parameter gets the JSON itself; others are converted.
                var parameters = method.GetParameters()
                    .Select((p, i) => p.ParameterType == typeof(object) ? args[i] : args[i].ToObject(p.ParameterType))
                    .ToArray();

                object result;
                try
                {
                    result = method.Invoke(_createHub(hubType), parameters);
                }
                catch (TargetInvocationException ex)
                {
                    throw ex.InnerException;
                }

                if (result is Task task)
                {
                    task.GetAwaiter().GetResult();
                    result = task.GetType().IsGenericType ? task.GetType().GetProperty("Result").GetValue(task) : null;
                }

                return method.ReturnType == typeof(void) || method.ReturnType == typeof(Task)
                    ? (object)new { I = callId }
                    : new { I = callId, R = result };
            }
            catch (Exception ex)
            {
                Console.Error.WriteLine("Hub invocation failed: " + ex);
                // The client always gets the exception's own message, whereas the library sends a
                // generic error text unless detailed errors are turned on.
                return new { I = callId, E = ex.Message };
            }
        }

        private Hub _createHub(Type hubType)
        {
            var hub = (Hub)Activator.CreateInstance(hubType);
            hub.Clients = new HubConnectionContext(_manager, hubType.Name);
            return hub;
        }

        private static Type _findHub(string name)
        {
            return Microsoft.Owin.Hosting.WebApp.LoadedTypes()
                .FirstOrDefault(t => typeof(Hub).IsAssignableFrom(t) && !t.IsAbstract && string.Equals(t.Name, name, StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>The "data" form field of a POST body, or of the query for JSONP.</summary>
        private static string _readData(HttpListenerContext context)
        {
            string body;
            using (var reader = new StreamReader(context.Request.InputStream, Encoding.UTF8))
            {
                body = reader.ReadToEnd();
            }

            var field = body.Split('&').FirstOrDefault(f => f.StartsWith("data="));
            return field != null ? WebUtility.UrlDecode(field.Substring(5)) : context.Request.QueryString["data"];
        }

        private void _reply(HttpListenerContext context, object answer)
        {
            var json = answer == null ? "" : JsonConvert.SerializeObject(answer);
            var callback = context.Request.QueryString["callback"];
            var response = context.Response;
            if (_jsonp && callback != null)
            {
                json = callback + "(" + json + ");";
                response.ContentType = "application/javascript; charset=UTF-8";
            }
            else
            {
                response.ContentType = "application/json; charset=UTF-8";
            }

            var bytes = Encoding.UTF8.GetBytes(json);
            response.ContentLength64 = bytes.Length;
            response.OutputStream.Write(bytes, 0, bytes.Length);
            response.Close();
        }
    }
}

namespace Owin
{
    public static class SignalRExtensions
    {
        /// <summary>Serves the hubs at /signalr.</summary>
        public static IAppBuilder MapSignalR(this IAppBuilder app, HubConfiguration configuration)
        {
            var dispatcher = new HubDispatcher(configuration, app.AppDisposing);
            return app.Use(dispatcher.Handle);
        }
    }
}
