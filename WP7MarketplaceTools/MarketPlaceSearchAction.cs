/*
 * Trigger action that opens a Marketplace search for SearchTerm. SearchTerm is a plain property
 * rather than a dependency property, so XAML can set it but not bind it.
 */
using System.Windows;
using System.Windows.Interactivity;
using System.ComponentModel;
using Microsoft.Phone.Tasks;


namespace WP7MarketplaceTools
{
    [Description("Search for a string (e.g. publisher name or app) in the Marketplace")]
    public class MarketPlaceSearchAction : TriggerAction<UIElement>
    {
        private bool invoked = false;

        public string SearchTerm { get; set; }

        protected override void Invoke(object parameter)
        {
            // Only the first trigger runs the search.
            if (invoked)
                return;
            invoked = true;

            MarketplaceSearchTask mst = new MarketplaceSearchTask();
            mst.SearchTerms = SearchTerm;
            mst.Show();
        }
    }
}
