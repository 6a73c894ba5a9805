/*
 * Gives data entities change notification around property assignment. Derived setters call
 * PropertySetter, which compares the old and new values. On a change it raises PropertyChanging,
 * stores the value through the ref field, then raises PropertyChanged. It returns whether a change
 * happened, so callers can announce dependent properties.
 */
using System;
using System.ComponentModel;

namespace SuperBrowser.Data.Entities
{
    public class EntityBase : INotifyPropertyChanging, INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        protected void RaisePropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        public event PropertyChangingEventHandler PropertyChanging;   

        protected void RaisePropertyChanging(string propertyName)
        {
            if (PropertyChanging != null)
            {
                PropertyChanging(this, new PropertyChangingEventArgs(propertyName));
            }
        }

        /// <summary>
        /// Returns false and raises nothing when the value is unchanged.
        /// </summary>
        protected bool PropertySetter<T>(ref T p,string propertyName, T newValue)
        {
            if (CompareValues(ref p, newValue))
            {             
                RaisePropertyChanging(propertyName);
                p = newValue;
                RaisePropertyChanged(propertyName);
                return true;
            }
            return false;
        }

        private bool CompareValues<T>(ref T p, T newValue)
        {
            bool isChanged = false;
            // Two nulls count as unchanged, and a null old value with a non-null new one counts as
            // changed. Otherwise Equals on the old value decides, e.g. "a" replaced by "a" is
            // unchanged.
            if (p == null && newValue == null)
            {
                isChanged = false;
            }
            else if (p == null || (p != null && !p.Equals(newValue)))
            {
                isChanged = true;
            }
            return isChanged;
        }
    }
}
