using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace Peldenor.ZALVATIA.ApplicationLibrary
{
    /// <summary>
    /// Base of the view models: raises PropertyChanged when a property set through SetProperty changes.
    /// </summary>
    public class ViewModel : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        protected bool SetProperty<T>(ref T field, T value, [CallerMemberName] string propertyName = null)
        {
            if (EqualityComparer<T>.Default.Equals(field, value))
                return false;

            field = value;
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
            return true;
        }
    }
}
