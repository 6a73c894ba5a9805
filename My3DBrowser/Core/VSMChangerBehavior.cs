/*
 * Keeps a Control's visual states in step with its data context. A hidden element bound to the
 * control's DataContext reports each context change. For an INotifyPropertyChanged context, every
 * public enum property marked with VisualStateGroupAttribute becomes a group whose states are
 * named "Property_Value" and looked up by name on the control. States are applied once the control
 * has loaded and again on each PropertyChanged for such a property, and a public
 * "<Property>TransitionComplete" method, if present, is invoked with no arguments whenever that
 * group's current state changes. Replacing the context or detaching removes the old subscriptions.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Interactivity;

namespace My3DBrowser.Core
{
    /// <summary>
    /// VSMChangerBehavior can be used for the following task: 
    /// - the Behavior is attached to a control, the associated datacontext will be watched as well for each view model
    /// - each time the viewmodel changes, it will beind itself to visualstates
    /// - for each enum-type property with the attribute VisualStateGroupAttribute it expects the following pattern:
    ///   -> Visual state classname corresponds to propertyName of viewmodel
    ///   -> Visual states within the class correspond to all values of the enum
    /// - PropertyChanged events can be caugth, analyszed and automatically triggered as visualstate to enable the application of VisualState animations
    /// </summary>
    public class VSMChangerBehavior : Behavior<Control>
    {
        /// <summary>
        /// With verbose initialization on, each group's expected state names are also checked
        /// against the control once it loads.
        /// </summary>
        public VSMChangerBehavior()
        {
            VerboseInitialization = true;
        }

        public bool VerboseInitialization { get; set; }

        private INotifyPropertyChanged _associatedDataContext;

        /// <summary>
        /// Every assignment reruns initialization. Assigning null returns early and leaves the
        /// existing group table as it is.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Never)]
        public INotifyPropertyChanged AssociatedDataContext
        {
            get
            {
                return _associatedDataContext;
            }
            set
            {
                _associatedDataContext = value;
                InitializeAssociatedDataContext();
            }
        }



        /// <summary>
        /// Hidden element used only to be notified of DataContext changes through its bound
        /// property.
        /// </summary>
        private DummyFrameworkElement _dummyFwe = null;
        /// <summary>
        /// Keyed by enum property name, which is also the visual state group's name. It is null
        /// while no notifying context is attached.
        /// </summary>
        private Dictionary<String, ViewModelStateGroupInfo> _vsGroups;
        /// <summary>
        /// Set by the first Loaded handler that runs. From then on, initialization applies states
        /// at once instead of waiting for Loaded.
        /// </summary>
        private bool _associatedObjectLoaded = false;

        private void InitializeAssociatedDataContext()
        {
            if (null == AssociatedDataContext) return;

            LogInitialisation("Initializing VSMChangeBehavior for '{0}' named '{1}'",
                    AssociatedObject.GetType().Name, AssociatedObject.Name);


            // Selects public instance properties of an enum type that carry
            // VisualStateGroupAttribute; each one becomes a group.
            var vsGroupProperties = from member in AssociatedDataContext.GetType().GetProperties(BindingFlags.Instance | BindingFlags.Public)
                                    where member.PropertyType.IsEnum && member.GetCustomAttributes(typeof(VisualStateGroupAttribute), true).Count() > 0
                                    select member;

            _vsGroups = new Dictionary<string, ViewModelStateGroupInfo>();
            foreach (System.Reflection.PropertyInfo propertyInfo in vsGroupProperties)
            {
                LogInitialisation("Found VSM Group '{0}'", propertyInfo.Name);

                // A property "Mode" looks for a public method "ModeTransitionComplete". Without
                // one, the group still changes states but has no callback.
                string callbackMethodName = propertyInfo.Name + "TransitionComplete";
                MethodInfo callbackMethodInfo = AssociatedDataContext.GetType().GetMethod(callbackMethodName);
                if (null == callbackMethodInfo)
                {
                    LogInitialisation("Callback method '{0}' not found, no callback for State Group '{1}'", callbackMethodName, propertyInfo.Name);
                }
                else
                {
                    LogInitialisation("Callback method '{0}' found.", callbackMethodName);
                }

                if (VerboseInitialization)
                {
                    // Copied so the lambda keeps this iteration's property. Under older C# rules,
                    // a captured foreach variable is a single variable shared by all iterations.
                    var localPropertyInfo = propertyInfo;
                    if (_associatedObjectLoaded)
                    {
                        VerifyStates(localPropertyInfo);
                    }
                    else
                    {
                        AssociatedObject.Loaded += (sender, args) =>
                          {
                              VerifyStates(localPropertyInfo);
                              _associatedObjectLoaded = true;
                          };
                    }
                }

                _vsGroups.Add(propertyInfo.Name, new ViewModelStateGroupInfo() { PropertyInfo = propertyInfo, CallbackMethodInfo = callbackMethodInfo });
            }

            // If the control has already loaded, the new context's states are applied immediately;
            // otherwise they are applied on Loaded.
            if (_associatedObjectLoaded)
            {
                InitializeStates();
            }
            else
            {
                AssociatedObject.Loaded += (sender, args) =>
                    {
                        InitializeStates();
                        _associatedObjectLoaded = true;
                    };
            }

        }

        /// <summary>
        /// Applies each group's current enum value; PlayInitialTransitions decides whether these
        /// first changes animate.
        /// </summary>
        private void InitializeStates()
        {
            // A Loaded handler of an earlier data context may run after it was replaced by none.
            if (null == _vsGroups) return;
            foreach (string groupName in _vsGroups.Keys)
            {
                PerformTransitionForGroup(groupName, PlayInitialTransitions);
            }

        }

        /// <summary>
        /// False by default, so the initial states are set without transitions.
        /// </summary>
        public bool PlayInitialTransitions { get; set; }

        /// <summary>
        /// An enum's public static fields are its members. For enum Mode { Idle, Busy }, this
        /// checks for elements named "Mode_Idle" and "Mode_Busy"; missing ones are only logged.
        /// </summary>
        private void VerifyStates(PropertyInfo propertyInfo)
        {
            var stateNames = from x in propertyInfo.PropertyType.GetFields(BindingFlags.Static | BindingFlags.Public)
                             select CalculateStateName(propertyInfo.Name, x.Name);

            foreach (var stateName in stateNames)
            {
                if (AssociatedObject.FindName(stateName) == null)
                {
                    LogInitialisation("Warning: State '{0}' NOT FOUND for '{1}'", stateName, AssociatedObject.Name);
                }
                else
                {
                    LogInitialisation("State '{0}' found.", stateName, AssociatedObject.Name);
                }
            }
        }

        protected override void OnAttached()
        {
            base.OnAttached();
            if (null == AssociatedObject) return;

            _dummyFwe = new DummyFrameworkElement();
            _dummyFwe.DataContextWatcherChanged += DummyFweDataContextChangedEvt;

            // One-way binding from the control's DataContext: each new context changes the hidden
            // property and raises DataContextWatcherChanged.
            var binding = new Binding("DataContext") { Source = AssociatedObject, Mode = BindingMode.OneWay };
            _dummyFwe.SetBinding(DummyFrameworkElement.DataContextWatcherProperty, binding);

            // are we too late for associated object's initial data context value?
            if (null == AssociatedDataContext && AssociatedObject.DataContext is INotifyPropertyChanged)
            {
                // This runs only when the binding has not already delivered the context, so the
                // PropertyChanged handler is not added twice.
                AssociatedDataContext = (INotifyPropertyChanged)AssociatedObject.DataContext;
                AssociatedDataContext.PropertyChanged += AssociatedDataContextPropertyChanged;
            }
        }

        private void AssociatedDataContextPropertyChanged(object sender, PropertyChangedEventArgs args)
        {
            string propertyName = args.PropertyName;

            // A null or empty name says that every property changed.
            if (string.IsNullOrEmpty(propertyName))
            {
                foreach (string groupName in _vsGroups.Keys)
                    PerformTransitionForGroup(groupName, true);
                return;
            }
            // Names of other properties are ignored. Group names equal property names, so a single
            // lookup is enough.
            if (!_vsGroups.ContainsKey(propertyName)) return;
            PerformTransitionForGroup(propertyName, true);

        }

        /// <summary>
        /// Reads the enum property by reflection and turns its value into a state name; for
        /// example, Mode = Busy gives "Mode_Busy". If the control has no VisualStateGroup with the
        /// same name, the group is skipped without a state change.
        /// </summary>
        private void PerformTransitionForGroup(string groupName, bool useTransitions)
        {
            PropertyInfo propertyInfo = AssociatedDataContext.GetType().GetProperty(groupName);
            string state = propertyInfo.GetValue(AssociatedDataContext, null).ToString();
            string newStateName = CalculateStateName(propertyInfo.Name, state);

            var visualStateGroup = AssociatedObject.FindName(groupName) as VisualStateGroup;
            if (null == visualStateGroup) return;

            // The callback is hooked before GoToState, so the state change this call causes is
            // already observed.
            if (null != _vsGroups[groupName].CallbackMethodInfo)
            {
                SetupCallback(visualStateGroup);
            }

            VisualStateManager.GoToState(AssociatedObject, newStateName, useTransitions);

        }

        /// <summary>
        /// Hooks each group at most once and keeps the group object so its handler can be removed
        /// later. stateGroup.Name works as the key because FindName found the group by that same
        /// name.
        /// </summary>
        private void SetupCallback(VisualStateGroup stateGroup)
        {
            if (_vsGroups[stateGroup.Name].CallBackWiredUp) return;
            stateGroup.CurrentStateChanged += StateGroupOnCurrentStateChanged;
            _vsGroups[stateGroup.Name].VisualStateGroup = stateGroup;
            _vsGroups[stateGroup.Name].CallBackWiredUp = true;
        }

        private void StateGroupOnCurrentStateChanged(object sender, VisualStateChangedEventArgs args)
        {
            // The group is recovered from the state name's text before the first '_': "Mode_Busy"
            // gives "Mode".
            string enumName = args.NewState.Name.Split('_')[0];
            VisualStateGroup visualStateGroup = _vsGroups[enumName].VisualStateGroup;

            MethodInfo callbackMethodInfo = _vsGroups[visualStateGroup.Name].CallbackMethodInfo;

            if (null == callbackMethodInfo) return;

            // Called with no arguments on whichever context is attached when the state changes.
            callbackMethodInfo.Invoke(AssociatedDataContext, null);
        }


        private static string CalculateStateName(string stateGroup, string state)
        {
            return stateGroup + "_" + state;
        }

        /// <summary>
        /// Tears down the old context first: its PropertyChanged handler and any hooked group
        /// handlers are removed, and the table is cleared.
        /// </summary>
        private void DummyFweDataContextChangedEvt(object sender, EventArgs e)
        {
            if (null != AssociatedDataContext)
            {
                AssociatedDataContext.PropertyChanged -= AssociatedDataContextPropertyChanged;
                foreach (var vsGroup in _vsGroups.Values)
                {
                    if (vsGroup.CallBackWiredUp)
                    {
                        vsGroup.VisualStateGroup.CurrentStateChanged -= StateGroupOnCurrentStateChanged;
                    }
                }
                _vsGroups = null;
            }
            // Assigning the property reruns initialization and rebuilds _vsGroups for a new
            // notifying context; without one, _vsGroups stays null.
            AssociatedDataContext = AssociatedObject.DataContext as INotifyPropertyChanged;
            if (null != AssociatedDataContext)
                AssociatedDataContext.PropertyChanged += AssociatedDataContextPropertyChanged;
        }

        /// <summary>
        /// Removes the handlers added for the current context and stops listening to the hidden
        /// element.
        /// </summary>
        protected override void OnDetaching()
        {
            base.OnDetaching();
            if (null != AssociatedDataContext)
            {
                AssociatedDataContext.PropertyChanged -= AssociatedDataContextPropertyChanged;
                foreach (var vsGroup in _vsGroups.Values.Where(g => g.CallBackWiredUp))
                    vsGroup.VisualStateGroup.CurrentStateChanged -= StateGroupOnCurrentStateChanged;
            }
            _dummyFwe.DataContextWatcherChanged -= DummyFweDataContextChangedEvt;
            _dummyFwe = null;
        }


        /// <summary>
        /// A dependency property's change callback stands in for a DataContext change notification,
        /// because OnAttached binds this property to the control's DataContext.
        /// </summary>
        private class DummyFrameworkElement : FrameworkElement
        {
            public static readonly DependencyProperty DataContextWatcherProperty =
                DependencyProperty.Register("DataContextWatcher", typeof(object), typeof(DummyFrameworkElement),
                                            new PropertyMetadata(new PropertyChangedCallback(DataContextWatcherChangedCallback)));

            /// <summary>
            /// Static callback shared by all instances; it forwards to the changed element's own
            /// event, passing null event arguments.
            /// </summary>
            private static void DataContextWatcherChangedCallback(
                object sender, DependencyPropertyChangedEventArgs e)
            {
                var matchingElement = sender as DummyFrameworkElement;
                if (null != matchingElement && null != matchingElement.DataContextWatcherChanged)
                {
                    matchingElement.DataContextWatcherChanged.Invoke(matchingElement, null);
                }
            }

            public event EventHandler DataContextWatcherChanged;
        }

        private void LogInitialisation(string logEntry)
        {
            if (!VerboseInitialization) return;
        }

        private void LogInitialisation(string logEntryFormat, params object[] pars)
        {
            LogInitialisation(string.Format(logEntryFormat, pars));
        }




    }

    /// <summary>
    /// Per-group cache built at initialization. VisualStateGroup and CallBackWiredUp are filled
    /// only when SetupCallback hooks the group, which requires both a callback method and a
    /// matching group on the control.
    /// </summary>
    internal class ViewModelStateGroupInfo
    {
        public PropertyInfo PropertyInfo { get; set; }
        public MethodInfo CallbackMethodInfo { get; set; }
        public bool CallBackWiredUp { get; set; }
        public VisualStateGroup VisualStateGroup { get; set; }
    }

    /// <summary>
    /// Marker with no members; only its presence on a public enum property of the data context
    /// matters.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property, AllowMultiple = false, Inherited = true)]
    public class VisualStateGroupAttribute : Attribute
    {
    }
}
