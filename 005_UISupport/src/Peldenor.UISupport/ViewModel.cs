using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace Peldenor.UISupport
{
    /// <summary>
    /// Base of every view model: raises PropertyChanged when a property set through SetProperty changes.
    /// </summary>
    public class ViewModel : INotifyPropertyChanged, IDisposable
    {
        public event PropertyChangedEventHandler PropertyChanged;

        protected bool SetProperty<T>(ref T field, T value, [CallerMemberName] string propertyName = null)
        {
            if (EqualityComparer<T>.Default.Equals(field, value))
                return false;

            field = value;
            OnPropertyChanged(propertyName);
            return true;
        }

        protected void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// Tells the bindings to read every property again.
        /// </summary>
        public virtual void Refresh()
        {
            OnPropertyChanged(string.Empty);
        }

        public virtual void Dispose()
        {
            PropertyChanged = null;
        }
    }

    /// <summary>
    /// An object of a collection that can be told apart by its id.
    /// </summary>
    public class ObjectBase : ViewModel
    {
        public Guid? UniqueId { get; set; }
    }
}
