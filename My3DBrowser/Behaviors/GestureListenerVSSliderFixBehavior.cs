/*
 * Makes a Slider track the pointer directly when another element would otherwise take the input.
 * While the pointer is over the slider, the element in ElementToManipulate stops receiving hit
 * tests, and each mouse move sets the slider value from the pointer's horizontal position. Hit
 * testing is turned back on when the pointer leaves.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interactivity;

namespace My3DBrowser.Behaviors
{
    public class GestureListenerVSSliderFixBehavior : Behavior<Slider>
    {
        public static readonly DependencyProperty ElementToManipulateProperty =
            DependencyProperty.Register("ElementToManipulate", typeof(FrameworkElement), typeof(GestureListenerVSSliderFixBehavior),
                                        new PropertyMetadata(null));

        public FrameworkElement ElementToManipulate
        {
            get { return (FrameworkElement)GetValue(ElementToManipulateProperty); }
            set { SetValue(ElementToManipulateProperty, value); }
        }

        protected override void OnAttached()
        {
            base.OnAttached();

            AssociatedObject.MouseEnter += ((s, e) =>
            {
                // ElementToManipulate has to be set before the pointer enters, because this
                // handler and the MouseLeave one use it directly.
                ElementToManipulate.IsHitTestVisible = false;
            });
            AssociatedObject.MouseMove += ((s, e) =>
                                     {
                                         // The pointer's X maps linearly onto the range. For
                                         // example, with Minimum 0, Maximum 10 and ActualWidth
                                         // 200, a pointer at X 50 gives 0 + (50/200)*10 = 2.5.
                                         AssociatedObject.Value = AssociatedObject.Minimum + (e.GetPosition(AssociatedObject).X/AssociatedObject.ActualWidth)*(AssociatedObject.Maximum-AssociatedObject.Minimum);
                                     });
            AssociatedObject.MouseLeave += ((s, e) =>
            {
                ElementToManipulate.IsHitTestVisible = true;
            });                         
        }
    }
}
