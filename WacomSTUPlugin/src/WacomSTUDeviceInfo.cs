/*
 * Holds one tablet model's coordinate range, display size, optional signable rectangle and
 * background-text styling, and derives the usable signing size from those corners.
 */
using System.Drawing;
using System.Resources;
using System.Threading;
using System.Timers;
using Timer = System.Timers.Timer;

namespace WacomSTUPlugin
{
    public class WacomSTUDeviceInfo
    {
        public string Model { get; set; }
        public int MaxTabletX { get; set; }
        public int MaxTabletY { get; set; }
        public Size Size { get; set; }

        public Size SignableSize {
            get {
                if (SpecifySignableArea) {
                    // Width is measured along the top edge and height along the left edge, so TL
                    // (10,20), TR (310,20), BL (10,220) gives 300 by 200.
                    return new Size(SignableAreaTR.X - SignableAreaTL.X, SignableAreaBL.Y - SignableAreaTL.Y);
                } else {
                    // With no signable area specified, the whole display Size is signable.
                    return Size;
                }
            }
        }

        public bool SpecifySignableArea { get; set; }
        public Point SignableAreaTL { get; set; }
        public Point SignableAreaTR { get; set; }
        public Point SignableAreaBL { get; set; }
        public Point SignableAreaBR { get; set; }

        public Font BackgroundFont { get; set; }
        public int BackgroundPadding { get; set; }
        public int BackgroundVertAdjustment { get; set; }
    }
}
