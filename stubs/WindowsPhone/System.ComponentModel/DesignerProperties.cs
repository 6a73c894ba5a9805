// Stand-in for Silverlight's DesignerProperties: the app never runs in a designer here.
namespace System.ComponentModel
{
    public static class DesignerProperties
    {
        public static bool IsInDesignTool => false;
    }
}
