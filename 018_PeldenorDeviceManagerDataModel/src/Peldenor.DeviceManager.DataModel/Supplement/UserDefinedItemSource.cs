/*
 * Supplies lists of choices to the Xceed PropertyGrid. Each subclass points the instance field at
 * a static collection that it declares itself. All instances of one subclass therefore share one
 * list, so items added through any instance show in every grid that uses that type. Lists never
 * mix between subclasses. Items must be added before the grid reads them through GetValues.
 */
using Xceed.Wpf.Toolkit.PropertyGrid.Attributes;

namespace Peldenor.UISupport
{
	public class UserDefinedItemSource : IItemsSource
	{

        /// <summary>
        /// This is null until a subclass constructor assigns it. An instance of the base class
        /// itself throws NullReferenceException on any member.
        /// </summary>
        protected ItemCollection _itemCollection;

        public void Clear()
        {
            _itemCollection.Clear();
        }

        public void AddItem(string item)
        {
            // Duplicates are not checked. Adding the same string twice lists it twice, and
            // GetSelectedIndex then finds only the first one.
            _itemCollection.Add(item);
        }
        public int Count()
        {
            return _itemCollection.Count;
        }
        public string GetItem(int index)
        {
            // An index outside 0 to Count() - 1 throws ArgumentOutOfRangeException.
            return _itemCollection[index].Value.ToString();
        }
        public int GetSelectedIndex(string str)
        {
            // Matching is exact and case-sensitive on the string form of each item's value. The
            // result is -1 when nothing matches.
            return _itemCollection.FindIndex(o => o.Value.ToString() == str);
        }

		ItemCollection IItemsSource.GetValues()
		{
			return _itemCollection;
		}
	}
    public class AvailableIOTypes : UserDefinedItemSource
    {
        public AvailableIOTypes()
        {
            // The static list is shared, so a new instance sees every item earlier instances
            // added, and Clear on one instance empties it for all of them.
            _itemCollection = _subItems;
        }
        protected static ItemCollection _subItems = new ItemCollection();
    }
    public class AvailableOutputTypes : UserDefinedItemSource
    {
        public AvailableOutputTypes()
        {
            _itemCollection = _subItems;
        }
        protected static ItemCollection _subItems = new ItemCollection();
    }
    public class OptionType1 : UserDefinedItemSource
    {
        public OptionType1()
        {
            _itemCollection = _subItems;
        }
        protected static ItemCollection _subItems = new ItemCollection();
    }

    public class OptionType2 : UserDefinedItemSource
    {
        public OptionType2()
        {
            _itemCollection = _subItems;
        }
        protected static ItemCollection _subItems = new ItemCollection();
    }

    public class OptionType3 : UserDefinedItemSource
    {
        public OptionType3()
        {
            _itemCollection = _subItems;
        }
        protected static ItemCollection _subItems = new ItemCollection();
    }
	public class OutputTypeItems : UserDefinedItemSource
	{
		public OutputTypeItems()
		{
            _itemCollection = _subItems;
		}
		protected static ItemCollection _subItems = new ItemCollection();
	}

    public class SensorRangeTypeItems : UserDefinedItemSource
    {
        public SensorRangeTypeItems()
        {
            _itemCollection = _subItems;
        }
        protected static ItemCollection _subItems = new ItemCollection();
    }
    public class SensorOption1 : UserDefinedItemSource
    {
        public SensorOption1()
        {
            _itemCollection = _subItems;
        }
        protected static ItemCollection _subItems = new ItemCollection();
    }

    public class SensorOption2 : UserDefinedItemSource
    {
        public SensorOption2()
        {
            _itemCollection = _subItems;
        }
        protected static ItemCollection _subItems = new ItemCollection();
    }

    public class SensorOption3 : UserDefinedItemSource
    {
        public SensorOption3()
        {
            _itemCollection = _subItems;
        }
        protected static ItemCollection _subItems = new ItemCollection();
    }

}
