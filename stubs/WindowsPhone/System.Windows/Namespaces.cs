// Stand-in for the Silverlight namespaces that the data part imports (System.Windows.Controls, .Ink), until the UI core fills them.
namespace System.Windows.Controls
{
    internal static class DataPartNamespace { }
}

namespace System.Windows.Ink
{
    internal static class DataPartNamespace { }
}
