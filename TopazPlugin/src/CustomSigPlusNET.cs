/*
 * Overrides OnPaint with an empty body, so the base SigPlusNET OnPaint never runs.
 */
using System.Windows.Forms;
using Topaz;

namespace TopazPlugin
{
    public class CustomSigPlusNET : SigPlusNET
    {
        protected override void OnPaint(PaintEventArgs EvArgs)
        {
        }
    }
}
