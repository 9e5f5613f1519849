/*
 * Holds an ordered list of scan nodes in an ArrayList. When entries are added through Add, the
 * list keeps at most one entry per name and key, and a duplicate's children are merged into the
 * existing entry level by level. AddAlways skips that check, for flat lists such as leaf
 * collections. Lookups by name go through the parsing constructor, so a text such as '(Name:abc)'
 * matches on its key fields.
 */
using System;
using System.Collections;

namespace DorteRen.Database 
{
	[Serializable]
	public class ISMScanPropertyCollection
	{
		private ArrayList aEntries;
		public int Count
		{
			get
			{
				return aEntries.Count;
			}
		}
		public ArrayList Entries
		{
			get
			{
				return aEntries;
			}
			set
			{
				aEntries = value;
			}
		}

		/// <summary>
		/// Returns the entry now in the list, which is the existing match when there is one, so
		/// callers should continue from the return value.
		/// </summary>
		public ISMScanProperty Add(ISMScanProperty newProperty)
		{
			ISMScanProperty p;
			if((p = Exists(newProperty))==null)
			{
				aEntries.Add(newProperty);
				p = newProperty;
			}
			for(int i = 0; i < newProperty.Children.Count; i++)
			{
				p.Children.Add(newProperty.Children.Get(i));
			}
			return p;
		}

		// sometimes we want to just add regardless of whether it is the same
		public void AddAlways(ISMScanProperty newProperty)
		{
			aEntries.Add(newProperty);
		}

		/// <summary>
		/// Returns null for an index at or past Count; a negative index throws from ArrayList.
		/// </summary>
		public ISMScanProperty Get(int index)
		{
			if(aEntries.Count > index)
			{
				return (ISMScanProperty)aEntries[index];
			}
			return null;
		}

		public ISMScanProperty Get(string name)
		{
			ISMScanProperty p = new ISMScanProperty(name);
			return Exists(p);
		}

		/// <summary>
		/// Linear search using IsSame that returns the first match, or null when nothing matches.
		/// </summary>
		public ISMScanProperty Exists(ISMScanProperty property)
		{
			for(int i = 0; i < aEntries.Count; i++)
			{
				if(((ISMScanProperty)aEntries[i]).IsSame(property))
				{
					return (ISMScanProperty)aEntries[i];
				}
			}
			return null;
		}

		public ISMScanProperty Parse(string name,  bool createIfNotExists)
		{
			// find a property with matching name
			ISMScanProperty p = Get(name);
			if(p == null & createIfNotExists)
			{
				// create a new one
				p = new ISMScanProperty(name);
				// add it to the list
				Add(p);
			}
			return p;
		}
		public ISMScanProperty[] GetAll()
		{
			ISMScanProperty[] p = new ISMScanProperty[aEntries.Count];
			for(int i = 0; i < aEntries.Count; i++)
			{
				p[i] = (ISMScanProperty)aEntries[i];
			}
			return p;
		}
		public void Delete(int iPos)
		{
			aEntries.RemoveAt(iPos);
		}

		public ISMScanPropertyCollection()
		{
			aEntries = new ArrayList();
		}
	}
}
