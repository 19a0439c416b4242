/*
 * Contract letting a view model give a selected index and build an item collection for a property
 * named by name and current value.
 */
namespace Peldenor.Configuration.Platinum
{
    public interface IComboxCollectionViewModel
    {
        int GetSelectedIndex(string propName, string propValue);
        Peldenor.UISupport.ObservableObjects CreateObjectCollection(string propName, string propValue);
    }
}
