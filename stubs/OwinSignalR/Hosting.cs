// Stand-in for the OWIN/Katana self-host packages (Owin, Microsoft.Owin, Microsoft.Owin.Hosting,
// .Cors, .StaticFiles, .FileSystems, .Host.HttpListener), which no registry serves here. It has only
// what LocalSign calls: WebApp.Start runs the Startup class and serves its pipeline with
// System.Net.HttpListener (over HTTPS, Mono takes the certificate bound to the port).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Owin;
using Microsoft.Owin.Cors;
using Microsoft.Owin.StaticFiles;
using Owin;

namespace Owin
{
    /// <summary>The pipeline: each handler answers a request and returns true, or passes it on.</summary>
    public interface IAppBuilder
    {
        IAppBuilder Use(Func<HttpListenerContext, bool> handler);

        /// <summary>Cancelled when the server stops.</summary>
        CancellationToken AppDisposing { get; }
    }

    public static class AppBuilderExtensions
    {
        /// <summary>Cross-origin requests are answered with the caller's origin; preflights end here.</summary>
        public static IAppBuilder UseCors(this IAppBuilder app, CorsOptions options)
        {
            return app.Use(context =>
            {
                var origin = context.Request.Headers["Origin"];
                if (origin == null)
                {
                    return false;
                }

                var response = context.Response;
                response.AddHeader("Access-Control-Allow-Origin", origin);
                response.AddHeader("Access-Control-Allow-Credentials", "true");
                var preflightMethod = context.Request.Headers["Access-Control-Request-Method"];
                if (context.Request.HttpMethod != "OPTIONS" || preflightMethod == null)
                {
                    return false;
                }

                response.AddHeader("Access-Control-Allow-Methods", preflightMethod);
                var headers = context.Request.Headers["Access-Control-Request-Headers"];
                if (headers != null)
                {
                    response.AddHeader("Access-Control-Allow-Headers", headers);
                }
                response.StatusCode = 204;
                response.Close();
                return true;
            });
        }

        /// <summary>Serves the files under options.FileSystem's root; a folder gets its index.html
        /// when EnableDefaultFiles is on, and is never listed.</summary>
        public static IAppBuilder UseFileServer(this IAppBuilder app, FileServerOptions options)
        {
            var root = options.FileSystem.Root;
            return app.Use(context =>
            {
                var path = Path.GetFullPath(Path.Combine(root, Uri.UnescapeDataString(context.Request.Url.AbsolutePath).TrimStart('/')));
                if (!path.StartsWith(root, StringComparison.Ordinal))
                {
                    return false;
                }

                if (Directory.Exists(path) && options.EnableDefaultFiles)
                {
                    path = Path.Combine(path, "index.html");
                }

                if (!File.Exists(path))
                {
                    return false;
                }

                var bytes = File.ReadAllBytes(path);
                context.Response.ContentType = MimeTypes.TryGetValue(Path.GetExtension(path).ToLowerInvariant(), out var type) ? type : "application/octet-stream";
                context.Response.ContentLength64 = bytes.Length;
                context.Response.OutputStream.Write(bytes, 0, bytes.Length);
                context.Response.Close();
                return true;
            });
        }

        private static readonly Dictionary<string, string> MimeTypes = new Dictionary<string, string>
        {
            { ".html", "text/html" }, { ".htm", "text/html" }, { ".js", "application/javascript" },
            { ".css", "text/css" }, { ".json", "application/json" }, { ".png", "image/png" },
            { ".jpg", "image/jpeg" }, { ".gif", "image/gif" }, { ".svg", "image/svg+xml" }, { ".ico", "image/x-icon" }
        };
    }
}

namespace Microsoft.Owin
{
    /// <summary>Runs the pipeline over an HttpListener; unanswered requests get 404.</summary>
    public class AppBuilder : IAppBuilder, IDisposable
    {
        private readonly List<Func<HttpListenerContext, bool>> _handlers = new List<Func<HttpListenerContext, bool>>();
        private readonly CancellationTokenSource _disposing = new CancellationTokenSource();
        private readonly HttpListener _listener = new HttpListener();

        public CancellationToken AppDisposing => _disposing.Token;

        public IAppBuilder Use(Func<HttpListenerContext, bool> handler)
        {
            _handlers.Add(handler);
            return this;
        }

        internal void Start(string url)
        {
            _listener.Prefixes.Add(url.TrimEnd('/') + "/");
            _listener.Start();
            Task.Run(_acceptLoop);
        }

        private async Task _acceptLoop()
        {
            while (_listener.IsListening)
            {
                HttpListenerContext context;
                try
                {
                    context = await _listener.GetContextAsync();
                }
                catch (Exception)
                {
                    if (!_listener.IsListening || _disposing.IsCancellationRequested) return;
                    continue;
                }

                var _ = Task.Run(() => _handle(context));
            }
        }

        private void _handle(HttpListenerContext context)
        {
            try
            {
                if (!_handlers.Any(handler => handler(context)))
                {
                    context.Response.StatusCode = 404;
                    context.Response.Close();
                }
            }
            catch (Exception ex)
            {
                Console.Error.WriteLine("Request to " + context.Request.Url + " failed: " + ex);
                try
                {
                    context.Response.StatusCode = 500;
                    context.Response.Close();
                }
                catch
                {
                    // the client has gone
                }
            }
        }

        public void Dispose()
        {
            _disposing.Cancel();
            _listener.Close();
        }
    }
}

namespace Microsoft.Owin.Hosting
{
    public static class WebApp
    {
        /// <summary>
        /// Builds the pipeline with the loaded assemblies' Startup class (a class named Startup with
        /// Configuration(IAppBuilder)) and serves url. Disposing the result stops the server.
        /// </summary>
        public static IDisposable Start(string url)
        {
            var startup = LoadedTypes()
                .First(t => t.Name == "Startup" && t.GetMethod("Configuration", new[] { typeof(IAppBuilder) }) != null);

            var app = new AppBuilder();
            startup.GetMethod("Configuration", new[] { typeof(IAppBuilder) }).Invoke(Activator.CreateInstance(startup), new object[] { app });
            app.Start(url);
            return app;
        }

        /// <summary>The types of every loaded assembly, less those that cannot be loaded.</summary>
        internal static IEnumerable<Type> LoadedTypes()
        {
            return AppDomain.CurrentDomain.GetAssemblies()
                .SelectMany(assembly => { try { return assembly.GetTypes(); } catch (ReflectionTypeLoadException ex) { return ex.Types.Where(t => t != null).ToArray(); } });
        }
    }
}

namespace Microsoft.Owin.Cors
{
    public class CorsOptions
    {
        public static CorsOptions AllowAll { get; } = new CorsOptions();
    }
}

namespace Microsoft.Owin.FileSystems
{
    public class PhysicalFileSystem
    {
        /// <summary>A relative root is taken from the working directory.</summary>
        public PhysicalFileSystem(string root)
        {
            Root = Path.GetFullPath(root).TrimEnd(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar;
        }

        public string Root { get; }
    }
}

namespace Microsoft.Owin.StaticFiles
{
    public class FileServerOptions
    {
        public FileSystems.PhysicalFileSystem FileSystem { get; set; }
        public bool EnableDefaultFiles { get; set; }
        public bool EnableDirectoryBrowsing { get; set; }
    }
}
