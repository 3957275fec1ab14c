/*
 * Connects the LocalSign pad-plugin interface to a Topaz signature tablet through one
 * CustomSigPlusNET object shared by the whole process. Initialize must run first. It takes the
 * shared tablet and builds two timers: a 10 ms sampler that turns new tablet points into PointData
 * events, and a 5 s poller whose connectivity test raises Connected or Disconnected when the
 * result changes. Configure picks the model; its device profile trims the tablet's logical
 * signature area and sets the LCD layout. StartSignature and StopSignature move the tablet and LCD
 * into and out of capture and start or stop sampling, and Dispose stops both timers and releases
 * the shared tablet.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using JalnoTro.LocalSign.SDK;
using JalnoTro.LocalSign.SDK.Plugins;
using System.Drawing;
using System.IO;
using System.Text.RegularExpressions;
using System.Collections;
using System.Timers;
using System.Runtime.CompilerServices;
using System.Runtime.ExceptionServices;
using System.Web.Helpers;
using JalnoTro.LocalSign.SDK.Common;
using JalnoTro.LocalSign.SDK.Plugins.Configuration;
using JalnoTro.LocalSign.SDK.Services;
using Timer = System.Timers.Timer;

namespace TopazPlugin
{
    public class TopazPlugin : IPadPlugin, IConfigurablePadPlugin 
    {
        /// <summary>
        /// The lock and the instance are static, so every TopazPlugin in the process shares one
        /// tablet object; GetTabletInstance and DisposeTabletInstance take the lock around each
        /// read or change of it.
        /// </summary>
        protected volatile static object _TabletInstanceLock = new object();
        protected static CustomSigPlusNET _TabletInstance;

        /// <summary>
        /// Read cursors for Sampler_Elapsed: lastStroke is the stroke index the next tick starts
        /// from, and lastPoint is the index of the last point handled, with -1 meaning none yet.
        /// </summary>
        protected int lastStroke;
        protected int lastPoint = -1;
        /// <summary>
        /// MinValue keeps the 3 s quiet window in VerifyDeviceConnectivity long past until the
        /// first point is sent.
        /// </summary>
        protected DateTime lastPointTime = DateTime.MinValue;
        /// <summary>
        /// Previous point seen by the sampler; it is null after a stroke change or a new session,
        /// so the next point always compares as different and is sent.
        /// </summary>
        protected int? lastX;
        protected int? lastY;

        protected CustomSigPlusNET Tablet { get; set; }
        protected Timer Sampler { get; set; }
        protected Timer ConnectivityPoller { get; set; }
        /// <summary>
        /// True between StartSignature and StopSignature; while true, VerifyDeviceConnectivity is
        /// skipped if a point was sent in the last 3 s.
        /// </summary>
        protected bool Signing { get; set; }
        /// <summary>
        /// StartSignature draws the LCD background only while this is false; StopSignature resets
        /// it on LCD models.
        /// </summary>
        protected bool LcdBackgroundDrawn { get; set; }
        protected TopazConfiguration Configuration { get; set; }
        protected TopazDeviceInfo _DeviceInfo { get; set; }

        /// <summary>
        /// Builds the device profile for the configured model, or for SigLite1X5 while Configure
        /// has not run, and caches it until the model changes. A model string that Enum.TryParse
        /// rejects throws NotSupportedException. A numeric string that parses to no listed model
        /// throws too, through the default case. Configure adds the start and stop offsets to the
        /// tablet's Y start and Y stop; the LCD fields give the signature box in screen pixels.
        /// </summary>
        protected TopazDeviceInfo DeviceInfo
        {
            get
            {
                TopazModel model = TopazModel.SigLite1X5;

                if (this.Configuration != null && !Enum.TryParse<TopazModel>(this.Configuration.Model, out model))
                {
                    throw new NotSupportedException(String.Format("The specified Topaz model '{0}' is not currently supported.", this.Configuration.Model));
                }

                if (this._DeviceInfo == null || this._DeviceInfo.Model != model)
                {
                    switch (model)
                    {
                        case TopazModel.SigLite1X5:
                            this._DeviceInfo = new TopazDeviceInfo()
                            {
                                Model = model,
                                LogicalSignatureAreaYStopOffset = -210
                            };
                            break;

                        // The 1x5 LCD shows only the signature line, so it needs no font; the 4x3
                        // also draws text and therefore sets LcdBackgroundFont.
                        case TopazModel.SignatureGemLCD1X5:
                            this._DeviceInfo = new TopazDeviceInfo()
                            {
                                Model = model,
                                HasLcd = true,
                                LcdBackgroundEnabled = true,
                                LcdBackgroundSignatureLineOnly = true,

                                LogicalSignatureAreaYStartOffset = 90,
                                LogicalSignatureAreaYStopOffset = -90,

                                LcdSignatureAreaXStart = 3,
                                LcdSignatureAreaXStop = 237,
                                LcdSignatureAreaYStart = 1,
                                LcdSignatureAreaYStop = 48,

                                LcdScreenHeight = 64,
                                LcdScreenWidth = 240
                            };
                            break;

                        case TopazModel.SignatureGemLCD4X3:
                            this._DeviceInfo = new TopazDeviceInfo()
                            {
                                Model = model,
                                HasLcd = true,
                                LcdBackgroundEnabled = true,

                                LogicalSignatureAreaYStartOffset = 510,
                                LogicalSignatureAreaYStopOffset = -690,

                                LcdSignatureAreaXStart = 1,
                                LcdSignatureAreaXStop = 239,
                                LcdSignatureAreaYStart = 32,
                                LcdSignatureAreaYStop = 95,
                                 
                                LcdScreenHeight = 128,
                                LcdScreenWidth = 240,
                                LcdBackgroundFont = new Font(FontFamily.GenericSansSerif, 10.0f, FontStyle.Regular)
                            };
                            break;

                        default:
                            throw new NotSupportedException(String.Format("The specified Topaz model '{0}' is not currently supported.", model));
                    }
                }

                return this._DeviceInfo;
            }
        }

        /// <summary>
        /// Built on the first read of PluginConfiguration. The dropdown keys are TopazModel names,
        /// the same strings DeviceInfo parses back and SaveConfiguration writes to the ini file.
        /// </summary>
        protected Lazy<IPluginConfiguration> _PluginConfiguration = new Lazy<IPluginConfiguration>(() =>
        {
            return new PluginConfiguration(new List<PluginConfigurationField>() {
                new PluginConfigurationDropDownListField(PluginConfigurationFieldType.SystemDefault, "Model", dataItems: new Dictionary<string, string>() {
                    { TopazModel.SigLite1X5.ToString(), "SigLite 1x5" },
                    { TopazModel.SignatureGemLCD1X5.ToString(), "SignatureGem LCD 1x5" },
                    { TopazModel.SignatureGemLCD4X3.ToString(), "SignatureGem LCD 4x3" }
                })
            }.ToArray());
        });

        public IPluginConfiguration PluginConfiguration
        {
            get
            {
                return this._PluginConfiguration.Value;
            }
        }
        
    //Topaz Plugin
        public TopazPlugin()
        {
            Signing = false;
            // Because the flag starts as false, the first successful connectivity check raises
            // Connected.
            _ConnectedFlag = false;
        }

        /// <summary>
        /// Must run before any other member that touches Tablet, since Tablet stays null until
        /// here. The sampler is only set up here; StartSignature starts it. The poller starts at
        /// once, and a first check runs synchronously so IsConnected has a value on return.
        /// </summary>
        public void Initialize()
        {
            Tablet = GetTabletInstance();
            Sampler = new Timer();
            Sampler.Elapsed += Sampler_Elapsed;
            Sampler.Interval = 10;

            ConnectivityPoller = new Timer();
            ConnectivityPoller.Elapsed += ConnectivityPoller_Elapsed;
            ConnectivityPoller.Interval = 5000;
            ConnectivityPoller.Start();

            VerifyDeviceConnectivity();
        }

        private void ConnectivityPoller_Elapsed(object sender, ElapsedEventArgs e)
        {
            VerifyDeviceConnectivity();
        }

        // A tick that outlasts the interval overlaps the next one; ticks run one at a time.
        [MethodImpl(MethodImplOptions.Synchronized)]
        void Sampler_Elapsed(object sender, ElapsedEventArgs e)
        {
            // The stroke count is read once per tick; strokes added during the loop are picked up
            // by the next tick.
            CustomSigPlusNET tablet = this.Tablet;
            int strokeCount = tablet.GetNumberOfStrokes();

            for (int i = this.lastStroke; i < strokeCount; i++)
            {
                int pointCount = tablet.GetNumPointsForStroke(i);

                // Stroke i has no new points. If it is the last stroke, the tick ends with nothing
                // to send. Otherwise the stroke is over: a (-1, -1) break is sent, the point
                // cursor and previous point are reset, and the following stroke is read from the
                // next tick on.
                if (this.lastPoint >= pointCount - 1)
                {
                    if (i >= strokeCount - 1)
                    {
                        break;
                    }

                    this.lastPoint = -1;
                    if (this.PointData != null)
                    {
                        this.PointData(-1, -1);
                    }
                    this.lastX = null;
                    this.lastY = null;

                    break;
                }

                // Sends each new point of stroke i, starting just after the last one handled.
                for (int j = this.lastPoint + 1; j < pointCount; j++)
                {
                    int x = tablet.GetPointXValue(i, j);
                    int y = tablet.GetPointYValue(i, j);

                    // Only points whose y is below the logical Y size are sent, and Configure may
                    // have reduced that size. For example, with a size of 1000, y 999 is sent and
                    // y 1000 is dropped.
                    if (y < this.Tablet.GetTabletLogicalYSize())
                    {
                        // A point is sent when its x or its y differs from the previous point.
                        // The time of the send keeps the connectivity check from running while the
                        // pen moves.
                        if (x != this.lastX || y != this.lastY)
                        {
                            this.lastPointTime = DateTime.UtcNow;
                            if (this.PointData != null)
                            {
                                this.PointData(x, y);
                            }
                        }
                    }
                    else if (this.lastY < this.Tablet.GetTabletLogicalYSize())
                    {
                        // The first point past the bottom edge after an in-range point sends one
                        // (-1, -1) break, and further out-of-range points send nothing. A null
                        // lastY compares as false, so no break is sent in that case either.
                        if (this.PointData != null)
                        {
                            this.PointData(-1, -1);
                        }
                    }

                    // The previous point is updated even for dropped points, so the first in-range
                    // point after a return is sent even at the position last sent.
                    this.lastX = x;
                    this.lastY = y;
                }

                // Records the last point index of stroke i as handled.
                this.lastPoint = pointCount - 1;
            }

            // Points to the final stroke rather than past it, so later points added to that stroke
            // are still picked up. With zero strokes it stays at 0, where the first stroke begins.
            this.lastStroke = Math.Max(strokeCount - 1, 0);
        }

        /// <summary>
        /// Clears the tablet's captured data; on LCD models it also clears the display over its
        /// full width and height.
        /// </summary>
        public void Blank()
        {
            this.Tablet.ClearTablet();

            if (this.DeviceInfo.HasLcd)
            {
                this.Tablet.LCDRefresh(0, 0, 0, this.DeviceInfo.LcdScreenWidth, this.DeviceInfo.LcdScreenHeight);
                this.Tablet.LCDClear();
            }
        }

        /// <summary>
        /// The sampler's cursors and previous point are reset before the sampler starts, so its
        /// first tick reads from stroke 0, point 0. The other argument is passed only to
        /// DrawLcdBackground, which reads documentName and signatoryName from it when the model
        /// draws text.
        /// </summary>
        public void StartSignature(string id, object other)
        {
            this.Tablet.SetTabletState(1);
            this.Blank();

            if (this.DeviceInfo.HasLcd)
            {
                this.Tablet.SetLCDCaptureMode(2);

                if (this.DeviceInfo.LcdBackgroundEnabled && !this.LcdBackgroundDrawn)
                {
                    this.DrawLcdBackground(other);
                }

                this.Tablet.LCDRefresh(2, 0, 0, this.DeviceInfo.LcdScreenWidth, this.DeviceInfo.LcdScreenHeight);
            }

            this.lastStroke = 0;
            this.lastPoint = -1;
            this.lastX = null;
            this.lastY = null;
            this.Sampler.Start();
            this.Signing = true;
        }

        /// <summary>
        /// Signing is cleared first so connectivity checks resume. Sampling then stops before the
        /// tablet and display are blanked and the capture mode and tablet state are set back to 0.
        /// </summary>
        public void StopSignature()
        {
            this.Signing = false;
            this.Sampler.Stop();
            this.Blank();

            if (this.DeviceInfo.HasLcd)
            {
                this.LcdBackgroundDrawn = false;
                this.Tablet.SetLCDCaptureMode(0);
            }

            this.Tablet.SetTabletState(0);
        }

        /// <summary>
        /// Only LCD models do anything here: the whole screen gets the same LCDRefresh call that
        /// StartSignature ends with. On the SigLite this method does nothing.
        /// </summary>
        public void ClearSignature()
        {
            if (this.DeviceInfo.HasLcd)
            {
                this.Tablet.LCDRefresh(2, 0, 0, this.DeviceInfo.LcdScreenWidth, this.DeviceInfo.LcdScreenHeight);
            }
        }

        /// <summary>
        /// Returns the logical size, so after Configure the height leaves out the trimmed rows;
        /// sampled points use the same coordinates.
        /// </summary>
        public Size GetSize()
        {
            return new Size(this.Tablet.GetTabletLogicalXSize(), this.Tablet.GetTabletLogicalYSize());
        }

        public event PointDataDelegate PointData;

        private bool _ConnectedFlag;
        protected bool ConnectedFlag {
            get {
                return this._ConnectedFlag;
            }
            // Connected or Disconnected is raised only when the value changes, so the 5 s poller
            // reporting the same result again raises nothing.
            set {
                var previousValue = this._ConnectedFlag;
                this._ConnectedFlag = value;

                if (previousValue != value)
                {
                    if (value )
                    {
                        if (this.Connected != null)
                        {
                            this.Connected();
                        }
                    }
                    else
                    {
                        if (this.Disconnected != null)
                        {
                            this.Disconnected();
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Skipped while signing and within 3 s of the last sent point, since the test switches the
        /// tablet's state. Otherwise the current state is saved, and the tablet is taken from state
        /// 0 to state 1 with the com test on. The device counts as connected only when state 1
        /// reads back. Any exception marks it disconnected and is logged as a warning instead of
        /// reaching the timer.
        /// </summary>
        protected void VerifyDeviceConnectivity()
        {
            TimeSpan timeout = TimeSpan.FromSeconds(3);

            if (this.Signing && DateTime.UtcNow - this.lastPointTime <= timeout)
            {
                //Don't run Connectivity checks because we're actively collecting sig data from the device 
            }
            else
            {
                try
                {
                    int originalState = this.Tablet.GetTabletState();

                    this.Tablet.SetTabletState(0);
                    this.Tablet.SetTabletComTest(1);
                    this.Tablet.SetTabletState(1);

                    this.ConnectedFlag = (this.Tablet.GetTabletState() == 1);
                    this.Tablet.SetTabletComTest(0);

                    this.Tablet.SetTabletState(originalState); // either way, we'll set it back to where it was previously
                }
                catch (Exception ex)
                {
                    this.ConnectedFlag = false;

                    LoggingSerivce.Warn("Error while verifying device connectivity", ex);
                }
            }
            
        }


        public event ConnectedDelegate Connected;
        public event DisconnectedDelegate Disconnected;
      
        /// <summary>
        /// Returns the result of the latest check without touching the device, so it can be up to 5
        /// s old.
        /// </summary>
        public bool IsConnected()
        {
            return this.ConnectedFlag;
        }

        //Topaz Plugin only - static hardware specific items
        public IDictionary<String, String> GetTabletMetadata()
        {
            // The model comes from DeviceInfo, so an unsupported configured model throws here too.
            return new Dictionary<String, String>() {
                { "ModelNumber", this.DeviceInfo.Model.ToString() }
            };
        }

        public string GetTabletName()
        {
            return string.Format("Topaz {0}", this.DeviceInfo.Model);
        }

        //End hardware specific functions

        [HandleProcessCorruptedStateExceptions]
        public void Dispose()
        {
            // Timers are stopped and unhooked first so no new ticks start. Then the LCD capture
            // mode and tablet state go to 0 and the tablet is blanked. Finally the shared instance
            // is disposed and cleared, so the next GetTabletInstance creates a new one.
            if (this.Sampler != null)
            {
                this.Sampler.Stop();
                this.Sampler.Elapsed -= Sampler_Elapsed;
                this.Sampler.Dispose();
            }

            if (this.ConnectivityPoller != null)
            {
                this.ConnectivityPoller.Stop();
                this.ConnectivityPoller.Elapsed -= ConnectivityPoller_Elapsed;
                this.ConnectivityPoller.Dispose();
            }

            if (this.DeviceInfo.HasLcd)
            {
                this.Tablet.SetLCDCaptureMode(0);
            }

            this.Tablet.SetTabletState(0);
            this.Blank();
            this.DisposeTabletInstance();
        }

        #region IConfigurablePadPlugin

        /// <summary>
        /// Decodes the settings first, because DeviceInfo reads the model from them. The profile
        /// offsets are added to the tablet's current Y start and Y stop, and the logical height
        /// shrinks by their total size. For SignatureGemLCD4X3, Y start rises by 510, Y stop falls
        /// by 690 and the height drops by 510 + 690 = 1200. For SigLite1X5 only Y stop moves, by
        /// -210, and the height drops by 210.
        /// </summary>
        public void Configure(string configurationData)
        {
            this.Configuration = Json.Decode<TopazConfiguration>(configurationData);

            int numPixelsSacrificed = 0;

            if (this.DeviceInfo.LogicalSignatureAreaYStartOffset != 0)
            {
                this.Tablet.SetTabletYStart(this.Tablet.GetTabletYStart() + this.DeviceInfo.LogicalSignatureAreaYStartOffset);
                numPixelsSacrificed += this.DeviceInfo.LogicalSignatureAreaYStartOffset;
            }

            if (this.DeviceInfo.LogicalSignatureAreaYStopOffset != 0)
            {
                this.Tablet.SetTabletYStop(this.Tablet.GetTabletYStop() + this.DeviceInfo.LogicalSignatureAreaYStopOffset);
                // The stop offset is negative, so its absolute value is what the area loses.
                numPixelsSacrificed += Math.Abs(this.DeviceInfo.LogicalSignatureAreaYStopOffset);
            }

            if (numPixelsSacrificed != 0)
            {
                this.Tablet.SetTabletLogicalYSize(this.Tablet.GetTabletLogicalYSize() - numPixelsSacrificed);
            }
        }

        /// <summary>
        /// Only edits SigPlus.ini in the Windows folder; the model this plugin itself uses comes
        /// from Configure. A missing file throws a plain Exception, and only a permission failure
        /// is turned into LocalSignException.
        /// </summary>
        public void SaveConfiguration(string configurationData)
        {
            try
            {
                TopazConfiguration configuration = Json.Decode<TopazConfiguration>(configurationData);
                string topazIniFilePath = System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Windows), "SigPlus.ini");

                if (!File.Exists(topazIniFilePath))
                {
                    throw new Exception(String.Format("Topaz device configuration file '{0}' was not found.", topazIniFilePath));
                }

                string topazIniFileData = File.ReadAllText(topazIniFilePath);
                // With Multiline, ^ and $ match at each line. Every line containing TabletModel=
                // followed by word characters is therefore replaced as a whole, including any text
                // before and after it. For example, a line TabletModel=SigLite1X5 becomes
                // TabletModel=SignatureGemLCD4X3. If no line matches, the file is written back
                // unchanged.
                Regex ModelLineRegex = new Regex(@"^.*(TabletModel=\w*).*$", RegexOptions.Compiled | RegexOptions.Multiline);
                String updatedTopazIniFileData = ModelLineRegex.Replace(topazIniFileData, String.Format(@"TabletModel={0}", configuration.Model));

                File.WriteAllText(topazIniFilePath, updatedTopazIniFileData);
            }
            catch (UnauthorizedAccessException uae)
            {
                throw new LocalSignException("LocalSign must be run as an administrator in order to update the selected Topaz device configuration.", uae);
            }
        }

        #endregion

        #region Lcd Background

        /// <summary>
        /// Draws on a white bitmap the size of the LCD and sends it to the tablet. Models with
        /// LcdBackgroundSignatureLineOnly get only the solid bottom line. The others also get the
        /// document name at the top left, the signatory name in the bottom-right corner, and a
        /// dashed left, top and right border. fieldData is dynamic, so missing documentName or
        /// signatoryName members fail only at run time.
        /// </summary>
        protected void DrawLcdBackground(dynamic fieldData)
        {
            if (!this.DeviceInfo.HasLcd || !this.DeviceInfo.LcdBackgroundEnabled)
            {
                return;    
            }

            using (Bitmap background = new Bitmap(this.DeviceInfo.LcdScreenWidth, this.DeviceInfo.LcdScreenHeight))
            using (Graphics backgroundGraphics = Graphics.FromImage(background))
            {
                backgroundGraphics.Clear(Color.White);

                if (!this.DeviceInfo.LcdBackgroundSignatureLineOnly)
                {
                    backgroundGraphics.DrawString(fieldData.documentName.Value,
                        this.DeviceInfo.LcdBackgroundFont, 
                        Brushes.Black, 0, 0, 
                        StringFormat.GenericDefault);

                    // The name is measured with the screen width as its layout width. Its width
                    // and height are then subtracted from the screen's so the text ends at the
                    // bottom-right corner.
                    dynamic signatoryUserNameSize = backgroundGraphics.MeasureString(fieldData.signatoryName.Value, 
                        this.DeviceInfo.LcdBackgroundFont, 
                        this.DeviceInfo.LcdScreenWidth,
                        StringFormat.GenericDefault);
                    
                    backgroundGraphics.DrawString(fieldData.signatoryName.Value,
                        this.DeviceInfo.LcdBackgroundFont,
                        Brushes.Black,
                        this.DeviceInfo.LcdScreenWidth - signatoryUserNameSize.Width,
                        this.DeviceInfo.LcdScreenHeight - signatoryUserNameSize.Height,
                        StringFormat.GenericDefault
                    );
                }

                if (!this.DeviceInfo.LcdBackgroundSignatureLineOnly)
                {
                    // The left edge sits at XStart - 1, one pixel outside the area; for the 4x3
                    // the box runs from x 0 to 239 and y 32 to 95 on a 240 by 128 screen.
                    Pen dottedPen = new Pen(Color.Black);
                    dottedPen.DashStyle = System.Drawing.Drawing2D.DashStyle.Dash;

                    // Signature box doesn't include the bottom border. We do that next with solid line.
                    backgroundGraphics.DrawLine(dottedPen,
                        new PointF(this.DeviceInfo.LcdSignatureAreaXStart - 1, this.DeviceInfo.LcdSignatureAreaYStop), // bottom-left
                        new PointF(this.DeviceInfo.LcdSignatureAreaXStart - 1, this.DeviceInfo.LcdSignatureAreaYStart)); // top-left

                    backgroundGraphics.DrawLine(dottedPen,
                        new PointF(this.DeviceInfo.LcdSignatureAreaXStart - 1, 
                            this.DeviceInfo.LcdSignatureAreaYStart), // top-left
                        new PointF(this.DeviceInfo.LcdSignatureAreaXStop, this.DeviceInfo.LcdSignatureAreaYStart)); // top-right

                    backgroundGraphics.DrawLine(dottedPen,
                        new PointF(this.DeviceInfo.LcdSignatureAreaXStop, this.DeviceInfo.LcdSignatureAreaYStart), // top-right
                        new PointF(this.DeviceInfo.LcdSignatureAreaXStop, this.DeviceInfo.LcdSignatureAreaYStop)); // bottom-right
                    dottedPen.Dispose();
                }

                // Solid line at the bottom of the signature box
                backgroundGraphics.DrawLine(Pens.Black,
                    new PointF(this.DeviceInfo.LcdSignatureAreaXStop, this.DeviceInfo.LcdSignatureAreaYStop), // bottom-right
                    new PointF(this.DeviceInfo.LcdSignatureAreaXStart - 1, this.DeviceInfo.LcdSignatureAreaYStop)); // bottom-left

                // The bitmap is sent while still inside the using blocks, before it and its
                // Graphics are disposed. On the 1x5 the only mark sent is the bottom line from
                // (237, 48) to (2, 48).
                Tablet.LCDSendGraphic(1, 2, 0, 0, background);
            }
        }



        #endregion

        #region Tablet Instance Methods

        /// <summary>
        /// Creates the shared instance on the first call and returns that same object until
        /// DisposeTabletInstance clears it.
        /// </summary>
        protected CustomSigPlusNET GetTabletInstance()
        {
            lock (_TabletInstanceLock)
            {
                if (_TabletInstance == null)
                {
                    _TabletInstance = new CustomSigPlusNET();
                }

                return _TabletInstance;
            }
        }

        /// <summary>
        /// HandleProcessCorruptedStateExceptions lets the empty catch also absorb corrupted-state
        /// exceptions, such as access violations, thrown from the instance's Dispose. The finally
        /// clears the field whether or not Dispose succeeds.
        /// </summary>
        [HandleProcessCorruptedStateExceptions]
        protected void DisposeTabletInstance()
        {
            lock (_TabletInstanceLock)
            {
                if (_TabletInstance != null)
                {
                    try
                    {
                        _TabletInstance.Dispose();
                    }
                    catch { }
                    finally
                    {
                        _TabletInstance = null;
                    }
                }
            }
        }

        #endregion
    }
}
