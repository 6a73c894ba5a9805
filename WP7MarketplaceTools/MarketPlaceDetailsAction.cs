/*
 * Blend trigger action that opens the Marketplace details page, acting only on its first trigger
 * per instance. ContentIdentifier is a dependency property so XAML can bind it; when blank, the
 * task is shown without one.
 */
using System.Windows;
using System.Windows.Interactivity;
using System.ComponentModel;
using Microsoft.Phone.Tasks;


namespace WP7MarketplaceTools
{
    [Description("Buy or view the details of the current app in the Marketplace")]
    public class MarketPlaceDetailsAction : TriggerAction<UIElement>
    {
        /// <summary>
        /// Registered with an empty-string default, so an unset property reads as "" rather than
        /// null.
        /// </summary>
        public static readonly DependencyProperty ContentIdentifierProperty = DependencyProperty.Register("ContentIdentifier", typeof(string), typeof(MarketPlaceDetailsAction), new PropertyMetadata(""));
        private bool invoked = false;
        public string ContentIdentifier
        {
            get { return (string)GetValue(ContentIdentifierProperty); }
            set { SetValue(ContentIdentifierProperty, value); }
        }


        protected override void Invoke(object parameter)
        {
            // Latches after the first call; later triggers on this instance return without showing
            // anything.
            if (invoked)
                return;
            invoked = true;

            MarketplaceDetailTask mdt = new MarketplaceDetailTask();
            // Null and "" both fall through, leaving the task's own default identifier in place.
            if (ContentIdentifier != null && ContentIdentifier != "")
            {
                mdt.ContentIdentifier = ContentIdentifier;
            }
            mdt.Show();
        }
    }
}
