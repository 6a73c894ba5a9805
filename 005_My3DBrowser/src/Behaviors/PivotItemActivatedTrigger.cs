using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interactivity;
using Microsoft.Phone.Controls;

namespace My3DBrowser.Behaviors
{
    /// <summary>
    /// Runs its actions every time the parent Pivot selects this item.
    /// </summary>
    public class PivotItemActivatedTrigger : TriggerBase<PivotItem>
    {
        protected override void OnAttached()
        {
            this.AssociatedObject.Loaded += (o, eventArgs) =>
            {
                // The handler is added on each Loaded event, so loading the item again adds one
                // more.
                var parentPivot = this.AssociatedObject.Parent as Pivot;
                if (parentPivot == null)
                {
                    throw new InvalidOperationException("Parent of a PivotItem should be a Pivot");
                }

                parentPivot.SelectionChanged += (sender, args) =>
                {
                    if (parentPivot.SelectedItem == this.AssociatedObject)
                    {
                        this.InvokeActions(null);
                    }
                };
            };
        }
    }
}
