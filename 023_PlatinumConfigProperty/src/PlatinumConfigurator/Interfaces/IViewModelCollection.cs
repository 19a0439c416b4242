/*
 * Index lookup by property name and value, with the same signature as
 * IComboxCollectionViewModel.GetSelectedIndex.
 */
namespace Peldenor.Configuration.Platinum
{
    public interface IViewModelCollection
    {
        int GetSelectedIndex(string propName, string propValue);
    }
}
