/*
 * Holds one setting, the device model, as a free-form string.
 */
namespace TopazPlugin
{
    public class TopazConfiguration
    {
        public string Model { get; set; }
    }
}
