// Stand-in for Silverlight for Windows Phone: namespaces the code imports without using anything
// from them; a namespace exists for the compiler only with a type in it.
namespace System.Windows.Ink
{
    internal static class NamespacePlaceholder { }
}
