/*
 * Runs the self-hosted SignalR server end to end. ServerFixture makes sure a certificate is bound,
 * and Start selects and initializes a plugin on the SDK instance. HubClient plays a web page or
 * the desktop emulator on one hub and records each server call as "method json" text. Tests drive
 * a pad through TopazPad's static tablet, through the emulator hub or through the emulator
 * window's handlers called by reflection. They then compare the recorded calls with the scaled
 * points they expect. Other tests cover a throwing hub method, the emulator process exiting, the
 * main window's startup and the HTTP page.
 */
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.Drawing;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using JalnoTro.LocalSign.WinApp;
using JalnoTro.LocalSign.WinApp.Controls;
using JalnoTro.LocalSign.SDK.Services;
using Microsoft.AspNet.SignalR.Client;
using Newtonsoft.Json.Linq;
using Topaz;
using Xunit;
using Sdk = JalnoTro.LocalSign.SDK;

namespace LocalSign.Tests
{
    /// <summary>LocalSign with a certificate bound to its port, as -regenSSL leaves it.</summary>
    public class ServerFixture
    {
        public ServerFixture()
        {
            // xUnit builds this once for ServerTests, and a certificate is generated only when
            // ValidateCerts reports that action is needed.
            if (new SSL().ValidateCerts() != CertNotificationLevel.NO_ACTION_NEEDED)
            {
                new SSL().GenerateSelfSignedSSLCert();
            }
        }

        public Sdk.LocalSign Start(string pluginFile, string configuration)
        {
            var localSign = Sdk.LocalSign.GetInstance();
            // Single throws unless exactly one discovered plugin path ends with pluginFile.
            localSign.PluginInfo = localSign.GetAvailablePlugins().Single(p => p.PluginPath.EndsWith(pluginFile));
            localSign.InitializePlugin(configuration);
            return localSign;
        }
    }

    /// <summary>A SignalR 2 client on one hub, as a web page or the emulator holds it; it keeps
    /// every call the server makes.</summary>
    sealed class HubClient : IDisposable
    {
        private readonly HubConnection _connection = new HubConnection(Sdk.Utils.LocalSignSignalrUrl);
        /// <summary>
        /// Handlers enqueue here while the test thread reads, which is why the queue is concurrent.
        /// Each entry is the method name, a space and the argument as compact JSON.
        /// </summary>
        public readonly ConcurrentQueue<string> Calls = new ConcurrentQueue<string>();
        public readonly IHubProxy Hub;

        public HubClient(string hub, params string[] methods)
        {
            Hub = _connection.CreateHubProxy(hub);
            foreach (var method in methods)
            {
                Hub.On<JToken>(method, arg => Calls.Enqueue(method + " " + arg.ToString(Newtonsoft.Json.Formatting.None)));
            }
            // Wait blocks until the connection has started, so a test may invoke methods as soon
            // as the constructor returns.
            _connection.Start().Wait();
        }

        public void Invoke(string method, params object[] args)
        {
            Hub.Invoke(method, args).Wait();
        }

        /// <summary>The calls received, once one starting with last has arrived (or after 10 s).</summary>
        public string[] Await(string last)
        {
            // Polls at most 100 times at 100 ms. On timeout it returns whatever arrived and leaves
            // the caller's assertion to fail.
            for (var i = 0; i < 100 && !Calls.Any(c => c.StartsWith(last)); i++) Thread.Sleep(100);
            return Calls.ToArray();
        }

        public void Dispose()
        {
            _connection.Stop();
        }
    }

    class TopazPad : TopazPlugin.TopazPlugin
    {
        /// <summary>
        /// _TabletInstance is static, so this reaches the same tablet the plugin started by
        /// ServerFixture.Start uses.
        /// </summary>
        public static SigPlusNET Tablet => _TabletInstance;
    }

    public class ServerTests : IClassFixture<ServerFixture>
    {
        private readonly ServerFixture _server;

        public ServerTests(ServerFixture server)
        {
            _server = server;
        }

        [Fact]
        public void TopazStrokesReachAWebPageScaledIntoItsSignatureArea()
        {
            _server.Start("TopazPlugin.dll", "{\"Model\":\"SignatureGemLCD1X5\"}");
            using (var page = new HubClient("localSignHub", "padInformation", "signatureData"))
            {
                // The 1x5 LCD's logical area is 2000 x 1820 once configured: half size fits 1000 x 910;
                // the pad name is cut to 15 characters.
                var signature = new { fieldId = "f1", size = new { w = 1000, h = 910 }, documentName = "Lease", signatoryName = "Ann" };
                page.Invoke("startSignature", signature);
                Assert.Contains("\"name\":\"Topaz Signature\"", page.Await("padInformation")[0]);

                TopazPad.Tablet.AddPoint(100, 100);
                TopazPad.Tablet.AddPoint(200, 100);
                // The pen is up for longer than a sampler tick, as a hand lifts it.
                Thread.Sleep(100);
                TopazPad.Tablet.PenUp();
                TopazPad.Tablet.AddPoint(300, 300);

                // Each pad point is halved: (100,100) gives (50,50), (200,100) gives (100,50),
                // (300,300) gives (150,150), and the pen-up marker (-1,-1) passes unscaled.
                Assert.Equal(new[]
                {
                    "signatureData {\"x\":50,\"y\":50}", "signatureData {\"x\":100,\"y\":50}",
                    "signatureData {\"x\":-1,\"y\":-1}", "signatureData {\"x\":150,\"y\":150}"
                }, page.Await("signatureData {\"x\":150").Where(c => c.StartsWith("signatureData")));
                page.Invoke("stopSignature");
            }
        }

        [Fact]
        public void AHubMethodThatThrowsGivesTheCallerAnErrorAndTheServerGoesOn()
        {
            _server.Start("TopazPlugin.dll", "{\"Model\":\"SigLite1X5\"}");
            using (var page = new HubClient("localSignHub", "padInformation"))
            {
                // A width of "wide" cannot be parsed as a number, so the hub method throws and the
                // client's Invoke faults. The base exception must carry the server's message.
                var error = Assert.ThrowsAny<Exception>(() => page.Invoke("startSignature", new { fieldId = "f1", size = new { w = "wide", h = 1 } }));
                Assert.Contains("Input string was not in a correct format", error.GetBaseException().Message);

                // The same connection is used again, to show that the server kept serving after
                // the failed call.
                page.Invoke("startSignature", new { fieldId = "f1", size = new { w = 100, h = 100 } });
                // "Topaz SigLite1X5" is 16 characters, so the 15-character cut drops the final 5.
                Assert.Contains("Topaz SigLite1X\"", page.Await("padInformation").Single());
                page.Invoke("stopSignature");
            }
        }

        [Fact]
        public void TheDesktopPluginForwardsTheEmulatorsPointsAndConnectionToWebPages()
        {
            var localSign = _server.Start("DesktopPlugin.exe", null);
            using (var page = new HubClient("localSignHub", "signatureData", "padConnectedChanged"))
            using (var emulator = new HubClient("emulatorIpcHub"))
            {
                var clears = 0;
                // Counts the server's ClearSignature calls to the emulator; at least one is
                // required below.
                emulator.Hub.On("ClearSignature", () => Interlocked.Increment(ref clears));
                // The emulator's 667 x 333 area at about half size.
                page.Invoke("startSignature", new { fieldId = "f1", size = new { w = 334, h = 167 } });

                emulator.Invoke("OnData", new Point(-1, -1));
                // On the 667 x 333 area, (100,50) becomes (50,25) at 334 x 167, while the (-1,-1)
                // marker is forwarded unchanged.
                emulator.Invoke("OnData", new Point(100, 50));
                emulator.Invoke("OnConnectedChanged", false);

                // The filter drops the true reports that come as clients connect, so only the
                // disconnect sent above must follow the points.
                var calls = page.Await("padConnectedChanged false").Where(c => !c.StartsWith("padConnectedChanged true")).ToArray();
                Assert.Equal(new[] { "signatureData {\"x\":-1,\"y\":-1}", "signatureData {\"x\":50,\"y\":25}", "padConnectedChanged false" }, calls);
                Assert.True(clears >= 1);
                page.Invoke("stopSignature");
            }
            // The SDK instance is disposed only after the using blocks have stopped both hub
            // connections.
            localSign.Dispose();
        }

        [Fact]
        public void TheDesktopPluginIsDisconnectedOnceItsEmulatorExits()
        {
            var plugin = new DesktopPlugin.DesktopPlugin();
            var disconnected = new ManualResetEventSlim();
            plugin.Disconnected += disconnected.Set;
            plugin.Initialize();
            try
            {
                ((Process)typeof(DesktopPlugin.DesktopPlugin).GetField("_emulator", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(plugin)).Kill();

                // Waits up to 10 s for the event, after which IsConnected must agree with it.
                Assert.True(disconnected.Wait(10000));
                Assert.False(plugin.IsConnected());
            }
            finally
            {
                plugin.Dispose();
            }
        }

        [Fact]
        public void TheMainWindowStartsTheConfiguredPluginAndTheServer()
        {
            var topaz = Sdk.LocalSign.GetInstance().GetAvailablePlugins().Single(p => p.PluginPath.EndsWith("TopazPlugin.dll"));
            // The window is built inside With, so the config file names the Topaz build and model
            // while it starts.
            GlobalConfig.With(topaz.Name, "{\"Model\":\"SigLite1X5\"}", () =>
            {
                using (var window = new MainForm())
                {
                    window.Show();
                    // DoEvents processes the queued window messages once before the checks.
                    Application.DoEvents();

                    // Ordering by TabIndex gives a fixed order for comparing the headers.
                    var controls = window.Controls.OfType<ComponentStartupControl>().OrderBy(c => c.TabIndex).ToArray();
                    Assert.Equal(new[] { "JalnoTro LocalSign Service", "Plugin Signing Provider" }, controls.Select(c => c.HeaderText));
                    Assert.All(controls, c => Assert.Equal(ComponentStartupControl.ComponentStatus.Started, c.Status));
                    Assert.Equal(typeof(TopazPlugin.TopazPlugin), Sdk.LocalSign.GetInstance().PluginInfo.Type);
                    window.Hide();
                }
            });
            // Clears whatever handler the window left on the SDK instance, which outlives the
            // disposed window.
            Sdk.LocalSign.GetInstance().SignatureDeviceConnectedChanged = null;
        }

        [Fact]
        public void TheEmulatorWindowSendsStrokesAndConnectionChangesAndIsClearedByTheServer()
        {
            var localSign = _server.Start("DesktopPlugin.exe", null);
            using (var page = new HubClient("localSignHub", "signatureData", "padConnectedChanged"))
            using (var emulator = new DesktopPlugin.MainForm())
            {
                emulator.Show();
                var signingBox = emulator.Controls.Find("SigningBox", true).Single();
                // paths is private, so it is read by reflection to count the strokes the window
                // holds.
                var paths = typeof(DesktopPlugin.MainForm).GetField("paths", BindingFlags.NonPublic | BindingFlags.Instance);
                Pump(() => signingBox.Visible);
                // The page's size equals the emulator's 667 x 333 area, so points arrive unscaled.
                page.Invoke("startSignature", new { fieldId = "f1", size = new { w = 667, h = 333 } });

                // Sent as the window sends them: each in a request of its own, without waiting.
                Raise(emulator, "SigningBox_MouseDown", new MouseEventArgs(MouseButtons.Left, 1, 10, 20, 0));
                Raise(emulator, "SigningBox_MouseMove", new MouseEventArgs(MouseButtons.Left, 0, 30, 40, 0));
                ((Button)emulator.Controls.Find("btnToggleConnected", true).Single()).PerformClick();
                Raise(emulator, "SigningBox_MouseMove", new MouseEventArgs(MouseButtons.Left, 0, 50, 60, 0));

                // Both emulators, this one and the plugin's process, report true when they connect.
                Assert.Equal(new[] { "signatureData {\"x\":-1,\"y\":-1}", "signatureData {\"x\":30,\"y\":40}", "padConnectedChanged false" },
                    page.Await("padConnectedChanged false").Where(c => !c.StartsWith("padConnectedChanged true")));
                // The window keeps one path for the stroke drawn so far.
                Assert.Single((IList)paths.GetValue(emulator));
                // The server's clear redraws the window on the window's own thread.
                var window = Thread.CurrentThread;
                var redrawnElsewhere = false;
                // Set if any redraw runs off the thread that created the window.
                emulator.Invalidated += (s, e) => redrawnElsewhere |= Thread.CurrentThread != window;
                page.Invoke("stopSignature");
                // Messages must be pumped here because this test thread is the window's thread;
                // the test passes once the stopSignature call has emptied paths.
                Pump(() => ((IList)paths.GetValue(emulator)).Count == 0);
                Assert.False(redrawnElsewhere);
            }
            localSign.Dispose();
        }

        private static void Raise(Form form, string handler, EventArgs e)
        {
            // Calls a private handler by name through reflection, passing the form as sender.
            // GetMethod returns null for a wrong name, and Invoke then throws.
            form.GetType().GetMethod(handler, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(form, new object[] { form, e });
        }

        /// <summary>Runs the window's messages until the condition holds (at most 20 s).</summary>
        private static void Pump(Func<bool> condition)
        {
            // 400 rounds of 50 ms give the 20 s limit, and the final Assert fails if the condition
            // still does not hold.
            for (var i = 0; i < 400 && !condition(); i++)
            {
                Application.DoEvents();
                Thread.Sleep(50);
            }
            Assert.True(condition());
        }

        [Fact]
        public void TheSelfHostedPageIsServedToOtherOrigins()
        {
            _server.Start("TopazPlugin.dll", "{\"Model\":\"SigLite1X5\"}");
            var client = new WebClient();
            // With an Origin header set, the server must echo that origin in
            // Access-Control-Allow-Origin.
            client.Headers.Add("Origin", "https://example.test");

            Assert.Contains("JalnoTro LocalSign Service", client.DownloadString(Sdk.Utils.LocalSignSignalrUrl + "/"));
            Assert.Equal("https://example.test", client.ResponseHeaders["Access-Control-Allow-Origin"]);
            // The Plugins folder is not served, so the request must fail with 404.
            var missing = Assert.Throws<WebException>(() => client.DownloadString(Sdk.Utils.LocalSignSignalrUrl + "/Plugins/"));
            Assert.Equal(HttpStatusCode.NotFound, ((HttpWebResponse)missing.Response).StatusCode);
        }
    }
}
