/*
 * One named configuration entry with its location, data type text and untyped value.
 */
namespace Peldenor.Configuration.Platinum
{
    public class ScalarConfigurable
    {
        public string Name { get; set; }
        public string Location { get; set; }
        public string DataType { get; set; }
        public object Data { get; set; }
    }
}
