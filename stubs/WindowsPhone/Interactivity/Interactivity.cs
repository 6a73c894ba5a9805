// Stand-in for Blend interactivity (System.Windows.Interactivity): behaviours, triggers and actions attached through Interaction.
using System.Collections.ObjectModel;
using System.Reflection;
using System.Windows.Markup;

namespace System.Windows.Interactivity
{
    public interface IAttachedObject
    {
        DependencyObject AssociatedObject { get; }
        void Attach(DependencyObject dependencyObject);
        void Detach();
    }

    /// <summary>Items attach to the collection's element when added and detach when removed. Their
    /// bindings take that element's DataContext.</summary>
    public abstract class AttachableCollection<T> : Collection<T> where T : DependencyObject, IAttachedObject
    {
        internal DependencyObject Owner { get; set; }

        protected override void InsertItem(int index, T item)
        {
            base.InsertItem(index, item);
            if (Owner != null) item.Attach(Owner);
        }

        protected override void RemoveItem(int index)
        {
            this[index].Detach();
            base.RemoveItem(index);
        }
    }

    public sealed class BehaviorCollection : AttachableCollection<Behavior> { }
    public sealed class TriggerCollection : AttachableCollection<TriggerBase> { }
    public sealed class TriggerActionCollection : AttachableCollection<TriggerAction> { }

    public static class Interaction
    {
        public static readonly DependencyProperty BehaviorsProperty = DependencyProperty.RegisterAttached("Behaviors", typeof(BehaviorCollection), typeof(Interaction), null);
        public static readonly DependencyProperty TriggersProperty = DependencyProperty.RegisterAttached("Triggers", typeof(TriggerCollection), typeof(Interaction), null);

        public static BehaviorCollection GetBehaviors(DependencyObject obj)
        {
            var behaviors = (BehaviorCollection)obj.GetValue(BehaviorsProperty);
            if (behaviors == null) obj.SetValue(BehaviorsProperty, behaviors = new BehaviorCollection { Owner = obj });
            return behaviors;
        }

        public static TriggerCollection GetTriggers(DependencyObject obj)
        {
            var triggers = (TriggerCollection)obj.GetValue(TriggersProperty);
            if (triggers == null) obj.SetValue(TriggersProperty, triggers = new TriggerCollection { Owner = obj });
            return triggers;
        }
    }

    /// <summary>Attach sets AssociatedObject, re-evaluates the object's bindings and calls OnAttached.</summary>
    public abstract class AttachedObject : DependencyObject, IAttachedObject
    {
        DependencyObject associatedObject;

        DependencyObject IAttachedObject.AssociatedObject => associatedObject;
        internal override DependencyObject InheritanceParent => associatedObject;
        internal DependencyObject Associated => associatedObject;

        /// <summary>
        /// Attach here neither refuses a second element nor checks the type argument, so a wrong
        /// element shows only when a typed AssociatedObject cast fails, while the Blend library
        /// throws InvalidOperationException in Attach for both.
        /// </summary>
        public void Attach(DependencyObject dependencyObject)
        {
            associatedObject = dependencyObject;
            AttachParts();
            RefreshBindings();
            OnAttachedCore();
        }

        public void Detach()
        {
            OnDetachingCore();
            associatedObject = null;
        }

        /// <summary>What must be attached before the object's bindings run (a trigger's actions).</summary>
        internal virtual void AttachParts() { }
        internal abstract void OnAttachedCore();
        internal abstract void OnDetachingCore();
    }

    public abstract class Behavior : AttachedObject
    {
        protected DependencyObject AssociatedObject => Associated;
        protected virtual void OnAttached() { }
        protected virtual void OnDetaching() { }
        internal override void OnAttachedCore() => OnAttached();
        internal override void OnDetachingCore() => OnDetaching();
    }

    public abstract class Behavior<T> : Behavior where T : DependencyObject
    {
        protected new T AssociatedObject => (T)Associated;
    }

    /// <summary>Runs its actions (InvokeActions); the actions are attached to the trigger's element.</summary>
    [ContentProperty("Actions")]
    public abstract class TriggerBase : AttachedObject
    {
        protected TriggerBase() { Actions = new TriggerActionCollection(); }

        public TriggerActionCollection Actions { get; }
        protected DependencyObject AssociatedObject => Associated;

        /// <summary>
        /// No PreviewInvoke event is raised before the actions run, unlike the Blend TriggerBase,
        /// where handlers of that event can cancel the invocation.
        /// </summary>
        protected void InvokeActions(object parameter)
        {
            foreach (var action in Actions) action.CallInvoke(parameter);
        }

        protected virtual void OnAttached() { }
        protected virtual void OnDetaching() { }

        internal override void AttachParts()
        {
            Actions.Owner = Associated;
            foreach (var action in Actions) action.Attach(Associated);
        }

        internal override void OnAttachedCore() => OnAttached();

        internal override void OnDetachingCore()
        {
            OnDetaching();
            foreach (var action in Actions) action.Detach();
        }
    }

    public abstract class TriggerBase<T> : TriggerBase where T : DependencyObject
    {
        protected new T AssociatedObject => (T)Associated;
    }

    public abstract class TriggerAction : AttachedObject
    {
        public static readonly DependencyProperty IsEnabledProperty = DependencyProperty.Register("IsEnabled", typeof(bool), typeof(TriggerAction), new PropertyMetadata(true));

        public bool IsEnabled { get => (bool)GetValue(IsEnabledProperty); set => SetValue(IsEnabledProperty, value); }
        protected DependencyObject AssociatedObject => Associated;

        protected abstract void Invoke(object parameter);
        protected virtual void OnAttached() { }
        protected virtual void OnDetaching() { }

        internal void CallInvoke(object parameter)
        {
            if (IsEnabled) Invoke(parameter);
        }

        internal override void OnAttachedCore() => OnAttached();
        internal override void OnDetachingCore() => OnDetaching();
    }

    public abstract class TriggerAction<T> : TriggerAction where T : DependencyObject
    {
        protected new T AssociatedObject => (T)Associated;
    }

    /// <summary>Runs its actions, with the event's arguments, when the element raises the event
    /// named EventName (Loaded by default).</summary>
    public class EventTrigger : TriggerBase<DependencyObject>
    {
        Delegate handler;
        EventInfo evt;

        /// <summary>
        /// Only events of the associated element itself are hooked, while the Blend EventTrigger
        /// can also listen on another object named by SourceName or SourceObject, which this stub
        /// lacks.
        /// </summary>
        public string EventName { get; set; } = "Loaded";

        protected override void OnAttached()
        {
            evt = AssociatedObject.GetType().GetEvent(EventName);
            if (evt == null) return;
            handler = Delegate.CreateDelegate(evt.EventHandlerType, this, typeof(EventTrigger).GetMethod(nameof(OnEvent), BindingFlags.Instance | BindingFlags.NonPublic));
            evt.AddEventHandler(AssociatedObject, handler);
        }

        protected override void OnDetaching() => evt?.RemoveEventHandler(AssociatedObject, handler);

        void OnEvent(object sender, EventArgs e) => InvokeActions(e);
    }

    /// <summary>
    /// Only StateName is defined here, while the Blend enum also has Element, Storyboard,
    /// ElementBinding and PropertyBinding.
    /// </summary>
    public enum CustomPropertyValueEditor { StateName }

    /// <summary>Design-time hint of Blend; no effect.</summary>
    [AttributeUsage(AttributeTargets.Property)]
    public sealed class CustomPropertyValueEditorAttribute : Attribute
    {
        public CustomPropertyValueEditorAttribute(CustomPropertyValueEditor customPropertyValueEditor) { CustomPropertyValueEditor = customPropertyValueEditor; }
        public CustomPropertyValueEditor CustomPropertyValueEditor { get; }
    }
}
