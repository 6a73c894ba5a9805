/*
 * Trigger action that opens the email composer prefilled with To, CC, Subject and Body; like the
 * Marketplace actions, it acts only on its first trigger.
 */
using System.ComponentModel;
using System.Windows;
using System.Windows.Interactivity;
using Microsoft.Phone.Tasks;


namespace WP7MarketplaceTools
{
    [Description("Send an email")]
    public class SendEmailAction : TriggerAction<UIElement>
    {
        private bool invoked = false;
        public string To { get; set; }
        public string Body { get; set; }
        public string Subject { get; set; }
        public string CC { get; set; }

        protected override void Invoke(object parameter)
        {
            if (invoked)
                return;
            invoked = true;

            // Each property is assigned unchanged, null included, unlike the blank check applied
            // to ContentIdentifier in the details action.
            EmailComposeTask ect = new EmailComposeTask
            {
                Body = Body,
                Cc = CC,
                Subject = Subject,
                To = To
            };
            ect.Show();
        }
    }
}
