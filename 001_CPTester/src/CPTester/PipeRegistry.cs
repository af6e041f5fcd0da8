/*
 * Holds one pipe's registers as a list of id and value pairs, with one entry per id because
 * SetItem replaces any existing entry.
 */
using System.Collections;

namespace CPTester
{
	class PipeRegistry
	{
		public byte pipeID;
		private ArrayList items;
		private struct PipeRegistryItem
		{
			public byte itemID;
			public byte[] itemValue;
		};

		public PipeRegistry(byte pipe)
		{
			pipeID = pipe;
			items = new ArrayList(10);
		}

		public void SetItem(byte id, byte[] value)
		{
			for(int count = 0; count < items.Count; count++)
			{
				if (((PipeRegistryItem)items[count]).itemID == id)
				{
					// The old entry is removed before the new one is added, which keeps ids
					// unique; the replacement goes to the end of the list.
					items.Remove(items[count]);
					break;
				}
			}

			PipeRegistryItem item = new PipeRegistryItem();
			item.itemID = id;
			item.itemValue = value;
			items.Add(item);
		}

		public byte[] GetItem(byte id)
		{
			foreach(PipeRegistryItem item in items)
			{
				if (item.itemID == id)
					return item.itemValue;
			}
			// A missing id gives an empty array, not null.
			return new byte[0];
		}
	}
}
