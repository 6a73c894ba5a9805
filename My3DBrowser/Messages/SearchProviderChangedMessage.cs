/*
 * Message carrying a SearchProviderTypes value in NewProvider and nothing else.
 */
using Common;

namespace My3DBrowser.Messages
{
    public class SearchProviderChangedMessage
    {
        public SearchProviderTypes NewProvider { get; set; }
    }
}
