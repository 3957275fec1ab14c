/*
 * Plain data holder for one signature device: its model, whether it has an LCD, the LCD screen
 * size, signature-area coordinates and background drawing options.
 */
using System.Drawing;

namespace TopazPlugin
{
    public class TopazDeviceInfo
    {
        public TopazModel Model { get; set; }
        public bool HasLcd { get; set; }
        public int LogicalSignatureAreaYStartOffset { get; set; }
        public int LogicalSignatureAreaYStopOffset { get; set; }
        public bool LcdBackgroundEnabled { get; set; }
        public bool LcdBackgroundSignatureLineOnly { get; set; }
        /// <summary>
        /// Only a Font reference is stored; this class neither creates nor disposes it.
        /// </summary>
        public Font LcdBackgroundFont { get; set; }
        public int LcdScreenHeight { get; set; }
        public int LcdScreenWidth { get; set; }
        public int LcdSignatureAreaXStart { get; set; }
        public int LcdSignatureAreaXStop { get; set; }
        public int LcdSignatureAreaYStart { get; set; }
        public int LcdSignatureAreaYStop { get; set; }
    }
}
