/*
 * Maps a property name and value to a selected index and item collection.
 */
namespace Peldenor.UISupport
{
    public interface IComboxCollectionViewModel
    {
        int GetSelectedIndex(string propName, string propValue);
        ObservableObjects CreateObjectCollection(string propName, string propValue);
    }
}
