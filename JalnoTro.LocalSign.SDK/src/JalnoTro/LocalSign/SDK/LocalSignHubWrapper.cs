/*
 * Bridges a signature-pad plugin to LocalSignHub clients. Init attaches the plugin's connect and
 * disconnect events, which broadcast padConnectedChanged. StartSignature optionally fits a
 * pad-to-area transform, restarts capture and subscribes to points. Each point is then mapped and
 * broadcast as signatureData until StopSignature unsubscribes. Init must run before either call,
 * since both use the plugin.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Linq;
using JalnoTro.LocalSign.SDK.Plugins;
using JalnoTro.LocalSign.SDK.Services;
using Microsoft.AspNet.SignalR;
using Microsoft.AspNet.SignalR.Infrastructure;
using Newtonsoft.Json;

namespace JalnoTro.LocalSign.SDK
{
    public class LocalSignHubWrapper
    {
        private readonly IHubContext _hub;

        public static Lazy<LocalSignHubWrapper> Instance { get; } = new Lazy<LocalSignHubWrapper>(() => {
            return new LocalSignHubWrapper(
                Startup.resolver.Resolve<IConnectionManager>().GetHubContext<LocalSignHub>()
            );
        });

        private IPadPlugin _padPlugin;

        private LocalSignHubWrapper(IHubContext hub)
        {
            _hub = hub;
        }
        
        /// <summary>
        /// A replaced plugin loses all three handlers so it stops reaching the hub; PointData is
        /// attached only later, by StartSignature.
        /// </summary>
        public void Init(IPadPlugin plugin)
        {
            if (_padPlugin != null)
            {
                _padPlugin.Connected -= Connected;
                _padPlugin.Disconnected -= Disconnected;
                _padPlugin.PointData -= PointData;
            }

            _padPlugin = plugin;

            _padPlugin.Connected += Connected;
            _padPlugin.Disconnected += Disconnected;
        }
        
        public void StartSignature(dynamic data)
        {
            Console.WriteLine($"startSignature: {data}");
            // Without a size, the transform from an earlier call stays in use.
            if (data.size != null)
            {
                int width = (int)data.size.w;
                int height = (int)data.size.h;
                CalculateTransformMatrix(new Size(width, height));
            }
            
            // Stopping first removes any existing PointData handler, so repeated starts keep one
            // subscription and each point is broadcast once.
            StopSignature();
            
            _padPlugin.PointData += PointData;
            _padPlugin.StartSignature((string)data.fieldId, data);

            _sendPadInfo();
        }
        
        private void _sendPadInfo()
        {
            string padName = _padPlugin.GetTabletName();

            // A 20-character name, for example, is sent as its first 15 characters.
            var truncatedPadName = (padName.Length > 15) ? padName.Substring(0, 15) : padName;

            // Union compares whole key/value pairs, so an existing LocalSignVersion key with
            // another value yields two entries.
            _hub.Clients.All.padInformation(new
            {
                message = "",
                metadata = JsonConvert.SerializeObject(
                    _padPlugin.GetTabletMetadata().Union(new System.Collections.Generic.Dictionary<string, string>
                    {
                        {"LocalSignVersion", Utils.LocalSignVersion}
                    })),
                name = truncatedPadName
            });
        }

        public void StopSignature()
        {
            Console.WriteLine("stopSignature");
            _padPlugin.PointData -= PointData;
            _padPlugin.StopSignature();
        }

        private Matrix PadToSignatureAreaTransform { get; set; }

        /// <summary>
        /// Fits the pad at one uniform scale and centres it, disposing the previous matrix.
        /// Example: a pad of 800x400 in an area of 400x300 gives a scale of min(0.5, 0.75) = 0.5
        /// and margins of 0 and 50. Scale is prepended, so it applies before the translation:
        /// (800,400) maps to (400,250).
        /// </summary>
        private void CalculateTransformMatrix(Size signingAreaSize)
        {
            var padSize = _padPlugin.GetSize();
            
            PadToSignatureAreaTransform?.Dispose();
            PadToSignatureAreaTransform = new Matrix();

            var scaleX = (float)signingAreaSize.Width / padSize.Width;
            var scaleY = (float)signingAreaSize.Height / padSize.Height;
        
            var scale = scaleX < scaleY ? scaleX : scaleY;
        
            var scaledWidth = padSize.Width * scale;
            var scaledHeight = padSize.Height * scale;
        
            var marginX = (signingAreaSize.Width - scaledWidth) / 2;
            var marginY = (signingAreaSize.Height - scaledHeight) / 2;
        
            PadToSignatureAreaTransform.Translate(marginX, marginY);
            PadToSignatureAreaTransform.Scale(scale, scale);
        }

        private void Connected()
        {
            LoggingSerivce.Info("Connected");

            _hub.Clients.All.padConnectedChanged(true);
        }

        private void Disconnected()
        {
            Console.WriteLine("Disconnected");
            _hub.Clients.All.padConnectedChanged(false);
        }

        private void PointData(int x, int y)
        {
            Console.WriteLine($"Point data: {x}, {y}");

            try
            {
                var points = new Point[] { new Point(x, y) };

                // Points with -1 on either axis are sent unchanged; without any transform, every
                // point is sent as received.
                if (x != -1 && y != -1)
                {
                    PadToSignatureAreaTransform?.TransformPoints(points);
                }

                _hub.Clients.All.signatureData(new
                {
                    x = points[0].X,
                    y = points[0].Y
                });
            }
            catch (Exception ex)
            {
                // Errors are logged and not rethrown, so they do not propagate into the plugin's
                // event raiser.
                LoggingSerivce.Error("Error while receiving point data from signature pad", ex);
            }
        }
    }
}
