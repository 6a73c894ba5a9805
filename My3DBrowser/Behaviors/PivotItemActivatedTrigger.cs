/*
 * Runs the trigger's actions whenever the PivotItem it is attached to becomes the selected item of
 * its parent Pivot. The subscription to SelectionChanged is made in the item's Loaded handler,
 * because the parent is only read there. An item whose parent is not a Pivot throws at that point.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interactivity;
using Microsoft.Phone.Controls;

namespace My3DBrowser.Behaviors
{
    public class PivotItemActivatedTrigger : TriggerBase<PivotItem>
    {
        protected override void OnAttached()
        {
            this.AssociatedObject.Loaded += (o, eventArgs) =>
            {
                // Loaded comes again when the item is loaded again, so the handler is taken off
                // before it is added.
                var parentPivot = this.AssociatedObject.Parent as Pivot;
                if (parentPivot == null)
                {
                    throw new InvalidOperationException("Parent of a PivotItem should be a Pivot");
                }

                parentPivot.SelectionChanged -= ParentPivotSelectionChanged;
                parentPivot.SelectionChanged += ParentPivotSelectionChanged;
            };
        }

        private void ParentPivotSelectionChanged(object sender, SelectionChangedEventArgs args)
        {
            // Compares by reference with the selected item, so changes to any other item are
            // ignored; actions receive null as their parameter.
            if (((Pivot)sender).SelectedItem == this.AssociatedObject)
            {
                this.InvokeActions(null);
            }
        }
    }
}
