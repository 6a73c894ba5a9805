/*
 * Opens the attached ListPicker on alternate taps: a tap while the flag is clear calls Open and
 * sets it, the next tap only clears it, so the third tap opens again.
 */
using System;
using System.Windows.Input;
using System.Windows.Interactivity;
using Microsoft.Phone.Controls;

namespace My3DBrowser.Behaviors
{
    public class ListpickerInScrollViewerFixBehavior : Behavior<ListPicker>
    {
        private bool isOpen = false;

        protected override void  OnAttached()
        {
            base.OnAttached();
            AssociatedObject.Tap += new EventHandler<System.Windows.Input.GestureEventArgs>(ListPickerTap);
        }

        private void ListPickerTap(object sender, System.Windows.Input.GestureEventArgs e)
        {
            if (!isOpen)
            {
                AssociatedObject.Open();
                isOpen = true;
            }
            else
            {
                isOpen = false;
            }
        }
    }
}
