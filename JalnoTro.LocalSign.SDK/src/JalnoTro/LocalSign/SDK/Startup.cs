/*
 * Sets up the self-hosted server. It allows any cross-origin request, maps SignalR with JSONP and
 * a shared dependency resolver, and serves static files from ./self-hosted-server with default
 * files and no directory listing.
 */
using Microsoft.AspNet.SignalR;
using Microsoft.Owin;
using Microsoft.Owin.Cors;
using Microsoft.Owin.FileSystems;
using Microsoft.Owin.StaticFiles;
using Owin;

namespace JalnoTro.LocalSign.SDK {
    public class Startup {
        public static DefaultDependencyResolver resolver { get; set; } = new DefaultDependencyResolver();
        public void Configuration(IAppBuilder app) {
            app.UseCors(CorsOptions.AllowAll);
            app.MapSignalR(new HubConfiguration() { EnableJSONP = true, Resolver = resolver });
            app.UseFileServer(new FileServerOptions {
                FileSystem = new PhysicalFileSystem("./self-hosted-server"),
                EnableDefaultFiles = true,
                EnableDirectoryBrowsing = false
            });
        }
    }
}
