// Stand-in for Silverlight for Windows Phone and the toolkit: namespaces the code imports but uses nothing from (a namespace needs a type to exist).
namespace System.Windows.Ink
{
    internal static class NamespacePlaceholder { }
}

namespace System.Windows.Documents
{
    internal static class NamespacePlaceholder { }
}

namespace System.Windows.Resources
{
    internal static class NamespacePlaceholder { }
}

namespace System.Windows.Media.Effects
{
    internal static class NamespacePlaceholder { }
}

namespace Microsoft.Phone.Controls.Primitives
{
    internal static class NamespacePlaceholder { }
}
