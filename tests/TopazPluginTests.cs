/*
 * Drives TopazPlugin through a subclass that exposes its protected tablet and connectivity check,
 * with each test starting on a fresh pad configured for one model. The tests feed points into the
 * pad and read what PointData passes on. They also check the logical area each model sets, the
 * Connected and Disconnected events, and the rewrite of SigPlus.ini.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Threading;
using Topaz;
using Xunit;

namespace LocalSign.Tests
{
    public class TopazPluginTests
    {
        class Plugin : TopazPlugin.TopazPlugin
        {
            public SigPlusNET Pad => Tablet;
            public void Verify() => VerifyDeviceConnectivity();

            /// <summary>Starts on a fresh pad: plugins share one, which Configure narrows.</summary>
            public new void Initialize()
            {
                DisposeTabletInstance();
                base.Initialize();
            }
        }

        private static void WithPlugin(string model, Action<Plugin> test)
        {
            var plugin = new Plugin();
            try
            {
                plugin.Initialize();
                plugin.Configure("{\"Model\":\"" + model + "\"}");
                test(plugin);
            }
            finally
            {
                plugin.Dispose();
            }
        }

        [Fact]
        public void TheSamplerSendsStrokesWithPenUpMarkersAndLeavesOutTheCutOffArea()
        {
            WithPlugin("SigLite1X5", plugin =>
            {
                var points = new List<Point>();
                plugin.PointData += (x, y) => { lock (points) points.Add(new Point(x, y)); };
                // The logical area ends at y 1790 once configured.
                Assert.Equal(new Size(2000, 1790), plugin.GetSize());
                plugin.StartSignature("f1", null);

                // A horizontal stroke, then one that dips into the cut-off area and comes back.
                plugin.Pad.AddPoint(10, 10);
                plugin.Pad.AddPoint(20, 10);
                Thread.Sleep(100);
                plugin.Pad.PenUp();
                foreach (var y in new[] { 30, 1800, 1795, 40 })
                {
                    // x is y + 20, giving (50,30), (1820,1800), (1815,1795) and (60,40). The two
                    // points with y past 1790 are dropped, and one (-1,-1) takes their place as
                    // the pen leaves the area.
                    plugin.Pad.AddPoint(y + 20, y);
                }
                // The 200 ms wait gives the sampler time to pass on the last points before
                // StopSignature.
                Thread.Sleep(200);
                plugin.StopSignature();

                // The handler adds to the list under this lock, so the list is read under it too.
                lock (points)
                {
                    // Expected order: the first stroke, the marker from PenUp, (50,30), one marker
                    // for the dip, then (60,40).
                    Assert.Equal(new[] { new Point(10, 10), new Point(20, 10), new Point(-1, -1), new Point(50, 30), new Point(-1, -1), new Point(60, 40) }, points);
                }
            });
        }

        [Fact]
        public void ASlowReceiverGetsEachPointOnceWhileTicksOverlap()
        {
            WithPlugin("SigLite1X5", plugin =>
            {
                var points = new List<Point>();
                // Each point takes longer than the 10 ms sampler interval to pass on.
                plugin.PointData += (x, y) => { Thread.Sleep(20); lock (points) points.Add(new Point(x, y)); };
                plugin.StartSignature("f1", null);

                for (var x = 10; x <= 50; x += 10)
                {
                    plugin.Pad.AddPoint(x, 10);
                }
                // Five points at 20 ms each need about 100 ms to pass on, and 500 ms leaves room
                // for ticks that overlap.
                Thread.Sleep(500);
                plugin.StopSignature();

                lock (points)
                {
                    // Overlapping ticks must neither repeat nor skip a point, so each x from 10 to
                    // 50 appears once and in order.
                    Assert.Equal(new[] { 10, 20, 30, 40, 50 }, points.Select(p => p.X));
                }
            });
        }

        [Fact]
        public void ConfigureNarrowsTheLogicalAreaForTheModelAndRefusesAnUnknownModel()
        {
            WithPlugin("SignatureGemLCD4X3", plugin =>
            {
                // The height of 800 is 2000 - 690 - 510, because this model cuts the tablet's y
                // range to 510..1310.
                Assert.Equal(new Size(2000, 800), plugin.GetSize());
                Assert.Equal(510, plugin.Pad.GetTabletYStart());
                Assert.Equal(2000 - 690, plugin.Pad.GetTabletYStop());
                Assert.Equal("Topaz SignatureGemLCD4X3", plugin.GetTabletName());
            });

            // An unknown model is refused by Configure on a plain plugin, without Initialize being
            // called first.
            Assert.Throws<NotSupportedException>(() => new TopazPlugin.TopazPlugin().Configure("{\"Model\":\"SigPad9000\"}"));
        }

        [Fact]
        public void ConnectedAndDisconnectedAreRaisedOnlyOnAChange()
        {
            var events = new List<string>();
            var plugin = new Plugin();
            plugin.Connected += () => events.Add("connected");
            plugin.Disconnected += () => events.Add("disconnected");
            try
            {
                plugin.Initialize();
                // The first check on a plugged pad raises Connected. After Plugged is set false,
                // only the first of the two checks raises Disconnected.
                plugin.Verify();
                plugin.Pad.Plugged = false;
                plugin.Verify();
                plugin.Verify();

                Assert.Equal(new[] { "connected", "disconnected" }, events);
                Assert.False(plugin.IsConnected());
            }
            finally
            {
                plugin.Dispose();
            }
        }

        [Fact]
        public void SaveConfigurationRewritesTheTabletModelLineOfSigPlusIni()
        {
            // On Mono the Windows folder is "", so SigPlus.ini is looked for in the working folder.
            File.WriteAllText("SigPlus.ini", "[Tablet]\nTabletType=0\nTabletModel=SigLite1X5\nTabletComPort=1\n");
            try
            {
                // Only the TabletModel value changes; the other lines and the trailing newline
                // must stay as they were.
                new TopazPlugin.TopazPlugin().SaveConfiguration("{\"Model\":\"SignatureGemLCD4X3\"}");

                Assert.Equal("[Tablet]\nTabletType=0\nTabletModel=SignatureGemLCD4X3\nTabletComPort=1\n", File.ReadAllText("SigPlus.ini"));
            }
            finally
            {
                File.Delete("SigPlus.ini");
            }
            // With SigPlus.ini deleted in the finally, saving again must throw Exception itself,
            // not a subtype.
            Assert.Throws<Exception>(() => new TopazPlugin.TopazPlugin().SaveConfiguration("{\"Model\":\"SigLite1X5\"}"));
        }
    }
}
