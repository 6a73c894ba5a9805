// Stand-in for Blend's Microsoft.Expression.Interactions: DataTrigger, GoToStateAction and FluidMoveBehavior.
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interactivity;

namespace Microsoft.Expression.Interactivity.Core
{
    /// <summary>Runs its actions when its Binding's value changes to Value (compared as text, so an
    /// enum matches its name).</summary>
    public class DataTrigger : TriggerBase<DependencyObject>
    {
        public static readonly DependencyProperty BindingProperty = DependencyProperty.Register("Binding", typeof(object), typeof(DataTrigger),
            new PropertyMetadata(null, (d, e) => ((DataTrigger)d).Evaluate()));
        public static readonly DependencyProperty ValueProperty = DependencyProperty.Register("Value", typeof(object), typeof(DataTrigger), null);

        public object Binding { get => GetValue(BindingProperty); set => SetValue(BindingProperty, value); }
        public object Value { get => GetValue(ValueProperty); set => SetValue(ValueProperty, value); }

        void Evaluate()
        {
            if (AssociatedObject != null && Equals(Binding?.ToString(), Value?.ToString())) InvokeActions(Binding);
        }
    }

    /// <summary>Moves the nearest control (the element itself or an ancestor) that has the state to StateName.</summary>
    public class GoToStateAction : TriggerAction<FrameworkElement>
    {
        public string StateName { get; set; }
        public bool UseTransitions { get; set; } = true;

        protected override void Invoke(object parameter)
        {
            for (DependencyObject e = AssociatedObject; e != null; e = (e as FrameworkElement)?.Parent)
                if (e is Control control && VisualStateManager.GoToState(control, StateName, UseTransitions)) return;
        }
    }
}

namespace Microsoft.Expression.Interactivity.Layout
{
    /// <summary>Animates the element's children to their new places; nothing is laid out here, so nothing moves.</summary>
    public sealed class FluidMoveBehavior : Behavior<FrameworkElement> { }
}
