/*
 * Holds a description and a URL as plain settable properties.
 */
namespace pelteNo.View
{
    class VPNControl
    {
        public string Description { get; set; }          
        public string URL { get; set; }
        public VPNControl()
        {
        }
    }
}
