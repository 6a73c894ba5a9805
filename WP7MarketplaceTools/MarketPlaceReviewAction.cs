/*
 * Trigger action that shows the Marketplace review page; the invoked flag makes only the first
 * trigger of each instance open it.
 */
using System.Windows;
using System.Windows.Interactivity;
using System.ComponentModel;
using Microsoft.Phone.Tasks;


namespace WP7MarketplaceTools
{
    [Description("Review the current app in the Marketplace")]
    public class MarketPlaceReviewAction : TriggerAction<UIElement>
    {
        private bool invoked = false;

        protected override void Invoke(object parameter)
        {
            if (invoked)
                return;
            invoked = true;

            MarketplaceReviewTask mrt = new MarketplaceReviewTask();
            mrt.Show();
        }
    }
}
