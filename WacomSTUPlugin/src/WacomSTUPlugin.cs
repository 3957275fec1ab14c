/*
 * Drives a USB signature tablet through the wgssSTU COM library for the pad plugin interface.
 * StartSignature stores the field data, draws a background image (document name, signatory name,
 * baseline and, for some models, a dashed signable frame) and turns inking on. Pen samples
 * reaching Tablet_PenData are scaled from tablet units to screen pixels, shifted into the signable
 * area and passed out through PointData, with (-1, -1) marking a pen lift or an exit from the
 * area. GetDeviceInfo caches per-model layout values that both the drawing and the pen scaling
 * read. VerifyDeviceConnectivity, run from the poller timer, initialises the tablet when it is
 * absent and raises Connected or Disconnected when the status changes.
 */
using JalnoTro.LocalSign.SDK.Plugins;
using JalnoTro.LocalSign.SDK.Services;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Runtime.InteropServices;
using System.Timers;
using wgssSTU;

namespace WacomSTUPlugin
{
    public partial class WacomSTUPlugin : IPadPlugin, IDisposable
    {
        /// <summary>
        /// Its Elapsed handler runs VerifyDeviceConnectivity; Dispose stops it and detaches that
        /// handler before disconnecting.
        /// </summary>
        protected Timer _ConnectivityPoller;
        /// <summary>
        /// Cached layout for the current model, rebuilt by GetDeviceInfo whenever the tablet
        /// reports a different model name.
        /// </summary>
        protected WacomSTUDeviceInfo _DeviceInfo;
        /// <summary>
        /// Set by StartSignature and read through dynamic binding in DrawSignatureBackground, so
        /// the documentName and signatoryName members are only resolved at run time.
        /// </summary>
        protected dynamic _FieldData;
        protected bool _IsConnected;
        /// <summary>
        /// While true and a point arrived within the last three seconds, VerifyDeviceConnectivity
        /// skips its tablet query.
        /// </summary>
        protected bool _IsSigning;
        /// <summary>
        /// Last position in signable-area pixels, which may be negative while the pen is outside
        /// the area; null after a lift or exit has been reported.
        /// </summary>
        protected Point? _LastPoint;
        protected DateTime _LastPointTime;
        /// <summary>
        /// Pressure of the previous sample, kept so a drop to zero is reported as a pen lift only
        /// once.
        /// </summary>
        protected int _LastPressure;
        protected Tablet _Tablet;

        public event ConnectedDelegate Connected;
        /// <summary>
        /// Receives signable-area pixel coordinates, or (-1, -1) when the pen lifts or leaves the
        /// area.
        /// </summary>
        public event PointDataDelegate PointData;
        public event DisconnectedDelegate Disconnected;

        public WacomSTUPlugin()
        {
            _IsSigning = false;
            // MinValue makes the elapsed time huge, so the three-second shortcut in
            // VerifyDeviceConnectivity cannot skip a check before any point is recorded.
            _LastPointTime = DateTime.MinValue;
            _LastPressure = 0;
        }

        public void Blank()
        {
            if (_Tablet == null)
                return;

            _Tablet.setClearScreen();
        }

        /// <summary>
        /// Redraws the background from the last stored _FieldData, so StartSignature has to have
        /// run first.
        /// </summary>
        public void ClearSignature()
        {
            if (_Tablet == null)
                return;

            DrawSignatureBackground();
        }

        public void Dispose()
        {
            if (_ConnectivityPoller != null)
            {
                _ConnectivityPoller.Stop();
                // Stopping the timer and detaching the handler before Disconnect keeps later ticks
                // from re-initialising the tablet through VerifyDeviceConnectivity.
                _ConnectivityPoller.Elapsed -= ConnectivityPoller_Elapsed;
                _ConnectivityPoller.Dispose();
                _ConnectivityPoller = null;
            }

            Disconnect();
        }

        public Size GetSize()
        {
            if (_Tablet == null)
                return new Size();

            return GetDeviceInfo().SignableSize;
        }

        /// <summary>
        /// Returns null rather than an empty dictionary when no tablet is present; with an STU-430
        /// the entry reads "Wacom STU-430".
        /// </summary>
        public IDictionary<string, string> GetTabletMetadata()
        {
            if (_Tablet == null)
                return null;

            return new Dictionary<string, string>
            {
                { "ModelNumber", GetTabletName() },
            };
        }

        public string GetTabletName()
        {
            if (_Tablet == null)
                return null;

            return $"Wacom {GetDeviceInfo().Model}";
        }

        public bool IsConnected()
            => _IsConnected;

        public void StartSignature(string id, object other)
        {
            if (_Tablet == null)
                return;

            // Stored before drawing because DrawSignatureBackground reads the document and
            // signatory names from it.
            _FieldData = other;
            
            _Tablet.setClearScreen();
            DrawSignatureBackground();

            // Start signature
            _Tablet.setInkingMode((byte)InkingMode.InkingMode_On);
            _IsSigning = true;
        }

        public void StopSignature()
        {
            // Cleared before the null check so the flag resets even when no tablet is attached.
            _IsSigning = false;
            if (_Tablet == null)
                return;

            // Clears the screen before inking is switched off.
            Blank();
            _Tablet.setInkingMode((byte)InkingMode.InkingMode_Off);
        }


        protected void ConnectivityPoller_Elapsed(object sender, ElapsedEventArgs e)
        {
            VerifyDeviceConnectivity();
        }

        protected void DrawSignatureBackground()
        {
            if (_Tablet == null)
                return;

            // Each text position comes from the cached layout. For example, with height 200, a
            // signatory name measuring 15 pixels high and a vertical adjustment of 2, the name's
            // top sits at 185 and the baseline at 183, just above it.
            var Tablet = _Tablet;
            var DeviceInfo = GetDeviceInfo();
            var FieldData = _FieldData;
            var height = DeviceInfo.Size.Height;
            var width = DeviceInfo.Size.Width;

            // Create bitmap
            using var bitmap = new Bitmap(width, height, PixelFormat.Format32bppArgb);
            using var g = Graphics.FromImage(bitmap);

            // Step 1, create proper image (resize and flatten)
            g.Clear(Color.White);

            // Draw top background document name
            g.DrawString(FieldData.documentName.Value, DeviceInfo.BackgroundFont, Brushes.Black, DeviceInfo.BackgroundPadding, 0, StringFormat.GenericDefault);

            // Draw bottom background signatory name
            var signatoryNameSize = g.MeasureString(FieldData.signatoryName.Value, DeviceInfo.BackgroundFont, width, StringFormat.GenericDefault);
            // Right-aligns the name: its left edge is the width minus the measured text width
            // minus the padding.
            g.DrawString(FieldData.signatoryName.Value, DeviceInfo.BackgroundFont, Brushes.Black, width - signatoryNameSize.Width - DeviceInfo.BackgroundPadding, height - signatoryNameSize.Height, StringFormat.GenericDefault);
            var baselineY = height - signatoryNameSize.Height - DeviceInfo.BackgroundVertAdjustment;

            // Draw baseline
            g.DrawLine(Pens.Black, new PointF(DeviceInfo.BackgroundPadding, baselineY), new PointF(width - DeviceInfo.BackgroundPadding, baselineY));

            // Draw boundary
            if (DeviceInfo.SpecifySignableArea)
            {
                using var pen = new Pen(Color.Black);
                pen.DashStyle = System.Drawing.Drawing2D.DashStyle.Dash;
                // The dashed frame has three sides (left, top, right) and no bottom, since the
                // baseline closes it. For the STU-430 (padding 10, top corners at y 100), the top
                // edge runs at y 110 from x 10 to the width minus 10.
                g.DrawLine(
                    pen,
                    new PointF(DeviceInfo.SignableAreaBL.X + DeviceInfo.BackgroundPadding, baselineY),
                    new PointF(DeviceInfo.SignableAreaTL.X + DeviceInfo.BackgroundPadding, DeviceInfo.SignableAreaTL.Y + DeviceInfo.BackgroundPadding)
                    );

                g.DrawLine(
                    pen,
                    new PointF(DeviceInfo.SignableAreaTL.X + DeviceInfo.BackgroundPadding, DeviceInfo.SignableAreaTL.Y + DeviceInfo.BackgroundPadding),
                    new PointF(DeviceInfo.SignableAreaTR.X - DeviceInfo.BackgroundPadding, DeviceInfo.SignableAreaTR.Y + DeviceInfo.BackgroundPadding)
                    );

                g.DrawLine(
                    pen,
                    new PointF(DeviceInfo.SignableAreaTR.X - DeviceInfo.BackgroundPadding, DeviceInfo.SignableAreaTR.Y + DeviceInfo.BackgroundPadding),
                    new PointF(DeviceInfo.SignableAreaBR.X - DeviceInfo.BackgroundPadding, baselineY)
                    );
            }

            // Flatten to device
            using var stream = new MemoryStream();
            bitmap.Save(stream, ImageFormat.Png);
            // A ProtocolHelper COM object is created from its class id to resize and encode the
            // PNG into the tablet's native image format.
            var bm = (ProtocolHelper)Activator.CreateInstance(Marshal.GetTypeFromCLSID(new Guid("2000CF89-E182-40AD-A8C2-5694987EA5DF")));
            var encodingMode = GetDeviceEncodingMode();
            // The same encoding mode goes to both resizeAndFlatten and writeImage, so the encoded
            // bytes match what the tablet is told to expect; Scale_Fit fits the bitmap into the
            // full screen size.
            var encodedImage = (byte[])bm.resizeAndFlatten(stream.ToArray(), 0, 0, (uint)bitmap.Width, (uint)bitmap.Height, (ushort)DeviceInfo.Size.Width, (ushort)DeviceInfo.Size.Height, encodingMode, Scale.Scale_Fit, 0, 0);

            // Send image to device
            Tablet.writeImage(encodingMode, encodedImage);
        }

        protected byte GetDeviceEncodingMode()
        {
            if (_Tablet == null)
                return 0xFF;

            var bm = (ProtocolHelper)Activator.CreateInstance(Marshal.GetTypeFromCLSID(new Guid("2000CF89-E182-40AD-A8C2-5694987EA5DF")));
            
            var productId = _Tablet.getProductId();
            // Encoding capability is looked up from the product id. The deepest colour depth wins
            // (24-bit, then 16-bit, else 1-bit), and the bulk variant is chosen when supportsWrite
            // is true.
            var encodingFlags = (encodingFlag)((IProtocolHelper5)bm).simulateEncodingFlag(productId, 0);

            var encodingMode = wgssSTU.encodingMode.EncodingMode_1bit;
            if ((encodingFlags & encodingFlag.EncodingFlag_24bit) != 0)
                encodingMode = _Tablet.supportsWrite() ? wgssSTU.encodingMode.EncodingMode_24bit_Bulk : wgssSTU.encodingMode.EncodingMode_24bit;
            else if ((encodingFlags & encodingFlag.EncodingFlag_16bit) != 0)
                encodingMode = _Tablet.supportsWrite() ? wgssSTU.encodingMode.EncodingMode_16bit_Bulk : wgssSTU.encodingMode.EncodingMode_16bit;
            else
                encodingMode = wgssSTU.encodingMode.EncodingMode_1bit;
            return (byte)encodingMode;
        }

        protected WacomSTUDeviceInfo GetDeviceInfo()
        {
            if (_Tablet == null)
                return null;

            var deviceInfo = _DeviceInfo;
            // The tablet is queried on every call so a swapped device with a different model name
            // triggers a rebuild.
            var info = _Tablet.getInformation();

            if (deviceInfo == null || deviceInfo.Model != info.modelName)
            {
                // Create the device
                var cap = _Tablet.getCapability();
                // Pixel size comes from the screen, and the tablet maxima are kept so
                // Tablet_PenData can convert raw pen units into screen pixels.
                deviceInfo = _DeviceInfo = new WacomSTUDeviceInfo
                {
                    Model = info.modelName,
                    MaxTabletX = cap.tabletMaxX,
                    MaxTabletY = cap.tabletMaxY,
                    Size = new Size((int)cap.screenWidth, (int)cap.screenHeight)
                };

                // Sizes
                switch (info.modelName)
                {
                    case "STU-300":
                    case "STU-540":
                        deviceInfo.BackgroundFont = new Font(FontFamily.GenericSansSerif, 10, FontStyle.Bold);
                        deviceInfo.BackgroundPadding = 5;
                        deviceInfo.BackgroundVertAdjustment = 2;
                        break;
                    case "STU-430":
                        deviceInfo.BackgroundFont = new Font(FontFamily.GenericSansSerif, 10, FontStyle.Bold);
                        deviceInfo.BackgroundPadding = 10;
                        deviceInfo.BackgroundVertAdjustment = 2;
                        deviceInfo.SpecifySignableArea = true;
                        // Signable corners are in screen pixels; only the top corners' y value
                        // (100 here) offsets pen points, and the bottom corners only mark where
                        // the dashed sides start at the baseline.
                        deviceInfo.SignableAreaBL = new Point(0, deviceInfo.Size.Height);
                        deviceInfo.SignableAreaBR = new Point(deviceInfo.Size.Width, deviceInfo.Size.Height);
                        deviceInfo.SignableAreaTL = new Point(0, 100);
                        deviceInfo.SignableAreaTR = new Point(deviceInfo.Size.Width, 100);
                        break;
                    case "STU-500":
                    case "STU-520":
                    case "STU-530":
                        deviceInfo.BackgroundFont = new Font(FontFamily.GenericSansSerif, 14, FontStyle.Bold);
                        deviceInfo.BackgroundPadding = 10;
                        deviceInfo.BackgroundVertAdjustment = 2;
                        deviceInfo.SpecifySignableArea = true;
                        deviceInfo.SignableAreaBL = new Point(0, deviceInfo.Size.Height);
                        deviceInfo.SignableAreaBR = new Point(deviceInfo.Size.Width, deviceInfo.Size.Height);
                        deviceInfo.SignableAreaTL = new Point(0, 300);
                        deviceInfo.SignableAreaTR = new Point(deviceInfo.Size.Width, 300);
                        break;
                    default:
                        // Any model not listed fails here, which also fails every caller that
                        // needs layout values, including drawing and pen scaling.
                        throw new NotSupportedException($"The specified Wacom device '{deviceInfo.Model}' is not currently supported.");
                }
            }

            // Logs on every call, including the cached path used for each pen sample.
            LoggingSerivce.Info("Device Info: " + deviceInfo.Model);
            return deviceInfo;
        }

        protected void Tablet_PenData(IPenData args)
        {
            if (_Tablet == null)
                return;
            
            // Points are only forwarded while a PointData handler is attached, but _LastPressure
            // is updated below regardless.
            if (args.pressure > 0)
            {
                // Data logger is there to accept
                if (PointData != null)
                {
                    // Calculate the x and y
                    var DeviceInfo = GetDeviceInfo();
                    // Scales tablet units to pixels with integer arithmetic. For example, x 4800
                    // on a 9600-unit-wide tablet with a 320-pixel screen gives 160.
                    var x = (args.x * DeviceInfo.Size.Width) / DeviceInfo.MaxTabletX;
                    var y = (args.y * DeviceInfo.Size.Height) / DeviceInfo.MaxTabletY;
                    LoggingSerivce.Info($"Before Signable X:{x} Y:{y}");
                    if (DeviceInfo.SpecifySignableArea)
                    {
                        // Moves the origin to the signable area's top-left, so on an STU-500
                        // family model a raw y of 250 becomes -50 and counts as outside.
                        x -= DeviceInfo.SignableAreaTL.X;
                        y -= DeviceInfo.SignableAreaTL.Y;
                    }
                    LoggingSerivce.Info($"After Signable X:{x} Y:{y}");

                    // A point outside the area produces one (-1, -1) when the previous point was
                    // inside; further outside points are stored silently, so no repeated lift
                    // markers are sent.
                    if (x < 0 || y < 0)
                    {
                        // Is this a leave?
                        if (_LastPoint != null && _LastPoint.Value.X >= 0 && _LastPoint.Value.Y >= 0)
                        {
                            PointData(-1, -1);
                            _LastPoint = null;
                        }
                        else
                        {
                            // Swallow it, we're not interested until within the digitization area
                            _LastPoint = new Point(x, y);
                        }
                    }
                    else
                    {
                        // Indicate the point
                        PointData(x, y);
                        _LastPoint = new Point(x, y);
                    }
                }
            }
            else if (_LastPressure > 0)
            {
                // Data logger is there to accept
                if (PointData != null)
                {
                    // If there's no pressure, indicate that the pen is no longer touching
                    PointData(-1, -1);
                    _LastPoint = null;
                }
            }
            // Recorded after handling so the next sample can tell a pressure drop from continued
            // zero pressure.
            _LastPressure = args.pressure;
        }

        public void VerifyDeviceConnectivity()
        {
            // If we're signing and have had recent points, there's no reason to check - we know, implicitly, that we are connected
            var Timeout = TimeSpan.FromSeconds(3);
            // Returns early only while signing and within three seconds of the last point time.
            if (_IsSigning && (DateTime.UtcNow - _LastPointTime) <= Timeout)
                return;

            try
            {
                // Verify the connectivity
                var wasConnected = _IsConnected;
                var isConnected = false;
                try
                {
                    // Info
                    if (_Tablet == null)
                        Initialize();

                    // The field is written here, so Connected handlers run after IsConnected
                    // already reports true.
                    isConnected = _IsConnected = _Tablet.isConnected();

                    // The result is unused; the call exists so a silently removed device throws a
                    // COMException (see below).
                    var info = _Tablet.getInformation();
                }
                catch (COMException comex)
                {
                    // Wacom STU 300 has a nasty habbit of just disconnecting from USB when we suspend the entire system
                    // and won't reconnect on a STU SDK COM level until wacstusrv.exe is restarted (!)
                    // We need however to know when the device has been disconnected for whatever reason and let the plugin
                    // work out that the dang thing has reconnected when it's been dropped from USB.
                    // We can detect this behaviour by attempting to get information from the tablet.  We don't care about what's
                    // returned, just that when the device was removed from USB with the COM wrapper not noticing,
                    // we catch it here
                    if (comex.Message == "device_removed_error")
                    {
                        // Forcing false makes the transition check below raise Disconnected when
                        // the device was previously connected.
                        isConnected = false;
                        Disconnect();
                    }
                    else
                    {
                        LoggingSerivce.Warn("Error while verifying device connectivity", comex);
                    }
                }

                // Events fire only on a change. If isConnected itself throws a COMException other
                // than device removal, isConnected stays false, so a previously connected device
                // is reported as disconnected.
                if (wasConnected != isConnected)
                {
                    // Device has new connectivity status
                    if (isConnected)
                    {
                        // Device connected
                        if (Connected != null)
                            Connected();
                    }
                    else
                    {
                        // Device disconnected
                        Disconnect();
                        if (Disconnected != null)
                            Disconnected();
                    }
                }
            }
            catch (Exception ex)
            {
                // Covers failures outside the COM catch, such as Initialize throwing; the status
                // is marked down without raising Disconnected.
                _IsConnected = false;
                LoggingSerivce.Warn("Error while verifying device connectivity", ex);
            }
        }
    }
}
