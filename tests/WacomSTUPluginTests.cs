/*
 * Tests WacomSTUPlugin on a pad whose model and plug state are set through the static Pad. A
 * subclass exposes the plugin's Tablet, so pen reports can be sent straight to it.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using wgssSTU;
using Xunit;

namespace LocalSign.Tests
{
    public class WacomSTUPluginTests
    {
        class Plugin : WacomSTUPlugin.WacomSTUPlugin
        {
            public Tablet Tablet => _Tablet;
        }

        class PenData : IPenData
        {
            public PenData(int pressure, int x, int y)
            {
                // Casting to ushort keeps the low 16 bits, so values above 65535 wrap.
                this.pressure = (ushort)pressure;
                this.x = (ushort)x;
                this.y = (ushort)y;
            }

            public ushort pressure { get; }
            public ushort x { get; }
            public ushort y { get; }
        }

        private static void WithPad(string model, Action<Plugin> test)
        {
            // Pad.Model is set before the plugin is created. The finally puts back an STU-430 that
            // is plugged in, so tests do not see each other's changes.
            Pad.Model = model;
            var plugin = new Plugin();
            try
            {
                test(plugin);
            }
            finally
            {
                plugin.Dispose();
                Pad.Model = "STU-430";
                Pad.Plugged = true;
            }
        }

        [Fact]
        public void PenDataBecomesSignableAreaPointsWithPenUpMarkers()
        {
            WithPad("STU-430", plugin =>
            {
                var points = new List<Point>();
                plugin.PointData += (x, y) => points.Add(new Point(x, y));
                plugin.Initialize();
                Assert.Equal("Wacom STU-430", plugin.GetTabletName());
                // 320 x 200 screen for pen range 9600 x 6000; signing starts 100 pixels down.
                Assert.Equal(new Size(320, 100), plugin.GetSize());

                // The STU-430 maps 30 pen units to a pixel in each direction: 4800/30 = 160 and
                // 4500/30 = 150, and subtracting the 100-pixel offset gives (160,50).
                plugin.Tablet.SendPenData(new PenData(100, 4800, 4500)); // screen (160, 150)
                plugin.Tablet.SendPenData(new PenData(100, 4800, 1500)); // screen (160, 50): left the area
                plugin.Tablet.SendPenData(new PenData(100, 4800, 1200)); // still outside: nothing
                plugin.Tablet.SendPenData(new PenData(100, 3000, 6000)); // screen (100, 200)
                plugin.Tablet.SendPenData(new PenData(0, 3000, 6000));   // lifted

                // Leaving the area gives one (-1,-1), and further reports outside it give nothing.
                // (100,200) becomes (100,100), and pressure 0 gives the last marker.
                Assert.Equal(new[] { new Point(160, 50), new Point(-1, -1), new Point(100, 100), new Point(-1, -1) }, points);
            });
        }

        [Fact]
        public void AnUnsupportedModelIsRefused()
        {
            WithPad("STU-999", plugin =>
            {
                plugin.Initialize();

                // The model is refused only when its name is asked for, since Initialize does not
                // throw here.
                Assert.Throws<NotSupportedException>(() => plugin.GetTabletName());
            });
        }

        [Fact]
        public void VerifyDeviceConnectivityRaisesConnectedAndDisconnectedOnChanges()
        {
            WithPad("STU-530", plugin =>
            {
                var events = new List<string>();
                plugin.Connected += () => events.Add("connected");
                plugin.Disconnected += () => events.Add("disconnected");
                plugin.Initialize();
                Assert.True(plugin.IsConnected());

                // Neither Initialize nor this first check on a plugged pad may raise Connected.
                // Only changes of Plugged raise events, once each.
                plugin.VerifyDeviceConnectivity();
                Pad.Plugged = false;
                plugin.VerifyDeviceConnectivity();
                plugin.VerifyDeviceConnectivity();
                Pad.Plugged = true;
                plugin.VerifyDeviceConnectivity();

                Assert.Equal(new[] { "disconnected", "connected" }, events);
                Assert.True(plugin.IsConnected());
                // The name follows the model set in WithPad.
                Assert.Equal("Wacom STU-530", plugin.GetTabletName());
            });
        }
    }
}
