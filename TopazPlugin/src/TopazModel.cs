/*
 * Declares three model values, which C# numbers 0, 1 and 2 in order.
 */
namespace TopazPlugin
{
    public enum TopazModel
    {
        SigLite1X5,
        SignatureGemLCD4X3,
        SignatureGemLCD1X5
    }
}
