// Stand-in for Silverlight for Windows Phone: namespaces the code imports but uses nothing from (a namespace needs a type to exist).
namespace System.Windows.Ink
{
    internal static class NamespacePlaceholder { }
}
