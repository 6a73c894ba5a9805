/*
 * Plain data holder pairing an action code string with its parameter string.
 */
namespace My3DBrowser.Controls
{
    public class BrowserContextAction
    {
        public string ActionCode { get; set; }

        public string ActionParameter { get; set; }
    }
}
