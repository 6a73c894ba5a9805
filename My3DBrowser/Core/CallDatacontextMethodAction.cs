/*
 * Trigger action that calls a method named MethodName on a data context found by walking up the
 * visual tree from the associated element. The first FrameworkElement whose non-null DataContext
 * has a public method of that name receives the call, with arguments chosen by that method's
 * parameter count. If the walk ends without a match, an InvalidOperationException is thrown.
 */
using System;
using System.Windows;
using System.Windows.Interactivity;
using System.Windows.Media;
using System.Reflection;

namespace My3DBrowser.Core
{
    public class CallDatacontextMethodAction : TriggerAction<DependencyObject>
    {
        public CallDatacontextMethodAction()
        {
        }

        protected override void OnAttached()
        {
        }

        protected override void Invoke(object parameter)
        {
            // get top level framework element
            var topLevelFrameworkElement = AssociatedObject as FrameworkElement;

            if (null == topLevelFrameworkElement) return;

            // Captured once from the starting element and passed as the argument, even when the
            // method is found on an ancestor's context. For example, a button in a list item whose
            // item model lacks Delete, under a page view model with Delete(object), calls that
            // Delete with the item model.
            object dataContext = topLevelFrameworkElement.DataContext;

            var successfullyInvoked = false;
            object previousObject = null;

            // move up the visual tree until a method with the given name has been found
            while (null != topLevelFrameworkElement)
            {
                object objDataContext = topLevelFrameworkElement.DataContext;

                if (null == objDataContext || objDataContext.Equals(previousObject))
                {
                    // The walk ends when a parent is not a FrameworkElement, because the as-cast
                    // yields null.
                    topLevelFrameworkElement = VisualTreeHelper.GetParent(topLevelFrameworkElement) as FrameworkElement;
                    continue;
                }

                MethodInfo methodInfo = objDataContext.GetType().GetMethod(MethodName);
                
                if (null == methodInfo)
                {
                    topLevelFrameworkElement = VisualTreeHelper.GetParent(topLevelFrameworkElement) as FrameworkElement;
                    continue;
                }

                // One parameter receives the starting data context. Two receive the associated
                // object and that context. Three also receive the trigger parameter. Any other
                // count is invoked with no arguments.
                if (methodInfo.GetParameters().Length == 1)
                {
                    methodInfo.Invoke(objDataContext, new object[] { dataContext });
                }
                else if (methodInfo.GetParameters().Length == 2)
                {
                    methodInfo.Invoke(objDataContext, new[] { AssociatedObject, dataContext });
                }
                else if (methodInfo.GetParameters().Length == 3)
                {
                    methodInfo.Invoke(objDataContext, new[] { AssociatedObject, dataContext, parameter });
                }
                else
                {
                    methodInfo.Invoke(objDataContext, null);
                }

                successfullyInvoked = true;
                break;
            }

            if (!successfullyInvoked)
            {
                throw new InvalidOperationException(string.Format("Action Invoke failed: data context does not contain a method '{0}'", MethodName));
            }
        }

        public string MethodName { get; set; }
    }
}
