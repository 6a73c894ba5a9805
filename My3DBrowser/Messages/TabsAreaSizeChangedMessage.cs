using GalaSoft.MvvmLight.Messaging;

namespace My3DBrowser.Messages
{
    /// <summary>
    /// Message sent when the size of the tabs area changes
    /// </summary>
    public class TabsAreaSizeChangedMessage : MessageBase
    {
        
        public double NewWidth { get; set; }

        
        public double NewHeight { get; set; }
        
        public TabsAreaSizeChangedMessage(double newWidth,double newHeight)
        {
            NewWidth = newWidth;
            NewHeight = newHeight;
        }
    }
}
