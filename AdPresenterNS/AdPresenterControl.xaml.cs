/*
 * Wraps a banner ad control and a fallback view, shows one of two visual states depending on
 * whether a banner has arrived, and turns banner engagement changes and fallback touches into
 * events for the hosting page. The _hasValidMSAdd flag is the shared state: a banner refresh sets
 * it, a banner error clears it, and the visual state and the activation handler read it. The
 * refresh and error handlers queue their state change on the dispatcher, so the visual state
 * catches up with the flag only when the queued action runs.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace AdPresenterNS
{
    public partial class AdPresenterControl : UserControl
    {
        public event EventHandler<AdControlEngagedEventArgs> AdEngaged;
        public event EventHandler<EventArgs> AdDisengaged;

        public event EventHandler<AdHideRequestedEventArgs> AdHideRequested;

        /// <summary>
        /// The hide request always carries WentToMarketplace false.
        /// </summary>
        private void RaiseAdHideRequested()
        {
            var e = new AdHideRequestedEventArgs { WentToMarketplace = false };

            if (AdHideRequested != null)
                AdHideRequested(this, e);
        }

        private void RaiseAdEngaged(AdControlEngagedEventArgs args)
        {
            if (AdEngaged != null)
                AdEngaged(this, args);
        }

        private void RaiseAdDisengaged()
        {
            if (AdDisengaged != null)
                AdDisengaged(this, new EventArgs());
        }


        /// <summary>
        /// False until the banner control reports a refreshed ad, and false again after it reports
        /// an error; it selects the visual state and gates the forced disengage on activation.
        /// </summary>
        bool _hasValidMSAdd = false;

        public AdPresenterControl()
        {
            InitializeComponent();

            // Listens for activation only while in the live tree, so the static event keeps no
            // control that has left its page.
            Loaded += (s, e) => Common.ApplicationHelper.ApplicationActivated += new EventHandler<Common.ApplicationActivatedEventArgs>(AdPresenterControlApplicationActivated);
            Unloaded += (s, e) => Common.ApplicationHelper.ApplicationActivated -= new EventHandler<Common.ApplicationActivatedEventArgs>(AdPresenterControlApplicationActivated);
        }

        /// <summary>
        /// When the app is activated while the banner still reports itself engaged, this raises
        /// AdDisengaged so listeners leave their engaged state; the banner's own IsEngaged is not
        /// touched here.
        /// </summary>
        private void AdPresenterControlApplicationActivated(object sender, Common.ApplicationActivatedEventArgs e)
        {
            // force state to disengage
            if (_hasValidMSAdd && MsControl.IsEngaged == true)
            {
                RaiseAdDisengaged();
            }
        }

        /// <summary>
        /// Runs on first layout, when the flag is still false, so the fallback state shows until a
        /// banner is received.
        /// </summary>
        private void LayoutRoot_Loaded(object sender, RoutedEventArgs e)
        {
            SetValidVisualState();
        }

        /// <summary>
        /// The state objects' Name values are used instead of literal strings, and the third
        /// argument makes the switch use its transitions.
        /// </summary>
        private void SetValidVisualState()
        {
            if (_hasValidMSAdd)
                VisualStateManager.GoToState(this, AdBoxStates_MS.Name, true);
            else
                VisualStateManager.GoToState(this, AdBoxStates_Fallback.Name, true);
        }

        private void MsControl_AdRefreshed(object sender, EventArgs e)
        {
            _hasValidMSAdd = true;
            My3DBrowser.FlurryHelper.AdEvent(My3DBrowser.AdEventTypes.MSBannerReceived);

            // The visual state change is queued to the dispatcher's thread instead of running
            // inside the handler.
            Dispatcher.BeginInvoke(() =>
                {
                    SetValidVisualState();
                });
        }

        void MsControl_ErrorOccurred(object sender, Microsoft.Advertising.AdErrorEventArgs e)
        {
            // The flag is reset at once, as AdRefreshed sets it, so a refresh that follows wins; the
            // analytics call and the state change run inside the queued action.
            _hasValidMSAdd = false;
            Dispatcher.BeginInvoke(() =>
                    {
                        My3DBrowser.FlurryHelper.AdEvent(My3DBrowser.AdEventTypes.MSBannerFailed);
                        SetValidVisualState();
                    });
        }

        /// <summary>
        /// Banner engagement is reported with IsFallbackAction false and no URI, and it is paired
        /// with the disengage branch through the MSBannerEngaged analytics event.
        /// </summary>
        private void MsControl_IsEngagedChanged(object sender, EventArgs e)
        {
            // if is engaged - start the engage event
            if (MsControl.IsEngaged)
            {
                My3DBrowser.FlurryHelper.AdEvent(My3DBrowser.AdEventTypes.MSBannerEngaged);

                AdControlEngagedEventArgs args = new AdControlEngagedEventArgs();
                args.ActionUri = null;
                args.IsUriAction = false;
                args.IsFallbackAction = false;

                RaiseAdEngaged(args);
            }
            // if is no longer engaged, end any active activites, send off 'Disengaging event'
            else
            {
                // Closes the MSBannerEngaged analytics event started in the engaged branch above.
                My3DBrowser.FlurryHelper.AdEventEnd(My3DBrowser.AdEventTypes.MSBannerEngaged);
                RaiseAdDisengaged();
            }
        }


        /// <summary>
        /// Engagement is raised as soon as a manipulation starts on the fallback view, before any
        /// tap completes, and no analytics event is logged for it.
        /// </summary>
        private void FallbackControlManipulationStarted(object sender, ManipulationStartedEventArgs e)
        {
            AdControlEngagedEventArgs args = new AdControlEngagedEventArgs();
            args.ActionUri = null;
            args.IsUriAction = false;
            args.IsFallbackAction = true;

            RaiseAdEngaged(args);
        }

        private void HyperlinkButton_Click(object sender, RoutedEventArgs e)
        {
            RaiseAdHideRequested();
        }
    }

    /// <summary>
    /// This control always sends IsUriAction false and ActionUri null; IsFallbackAction separates
    /// fallback touches from banner engagement.
    /// </summary>
    public class AdControlEngagedEventArgs : EventArgs
    {
        public bool IsUriAction { get; set; }
        public Uri ActionUri { get; set; }
        public bool IsFallbackAction { get; set; }
    }

    public class AdHideRequestedEventArgs : EventArgs
    {
        public bool WentToMarketplace { get; set; }
    }
}
