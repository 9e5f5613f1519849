/*
 * Represents one node of the scan tree: a name, an optional value, an optional key name and key
 * value for an instance, a child collection and a link back to the parent. ParseLine turns a text
 * line, whose levels are separated by ' - ' and whose value follows ' = ', into a chain with one
 * node per level. The string constructor decodes the syntax of each level. The path methods
 * rebuild text by following Parent links, so they depend on those links having been set by
 * AddChild, GetChild or the ChildEntries setter. A node may carry a cached object or attribute
 * reference, and IsObject tells the two kinds apart.
 */
using System;
using System.Collections;
using System.Text.RegularExpressions;

using SolneNix.Utility;
using CyviVia.ManagementSuite.Database;

namespace DorteRen.Database 
{
	[Serializable]
	public class ISMScanProperty
	{
		private string sName="";
    public string Name{
      get{
        return sName;
      }
      set{
        sName = value;
      }
    }
    
		private string sValue="";
    public string Value{
      get{
        return sValue;
      }
      set{
        sValue = value;
      }
    }
    
		private string sKeyName="";
    public string KeyName{
      get{
        return sKeyName;
      }
      set{
        sKeyName = value;
      }
    }
    
		private string sKeyValue="";
    public string KeyValue{
      get{
        return sKeyValue;
      }
      set{
        sKeyValue = value;
      }
    }

		private ISMScanPropertyCollection pcChildren;
    /// <summary>
    /// The setter replaces the child list and points the Parent of each entry at this node.
    /// </summary>
    public ArrayList ChildEntries 
		{
      get{
				return pcChildren.Entries;
      }
      set
      {
				pcChildren.Entries = value;
				for(int i = 0; i < pcChildren.Entries.Count; i++)
				{
					((ISMScanProperty)pcChildren.Entries[i]).Parent = this;
				}
      }
    }
		public ISMScanPropertyCollection Children
		{
			get
			{
				return pcChildren;
			}
		}
		
		/// <summary>
		/// Set by AddChild, GetChild and ChildEntries. It is null for nodes that were never added
		/// as a child and after RemoveParent.
		/// </summary>
		private ISMScanProperty pParent;
		public ISMScanProperty Parent
		{
			get
			{
				return pParent;
			}
			set
			{
				pParent = value;
			}
		}

		private SingleAttribute m_Sa = null;
		private SingleObject m_So = null;

		public ISMScanProperty()
		{
			pcChildren = new ISMScanPropertyCollection();
		}
		/// <summary>
		/// Decodes one level. 'Size = 5' gives Name Size and Value 5. '(Name:abc)' gives Name and
		/// KeyName 'Name' and KeyValue 'abc'. Any other text becomes the name, including text where
		/// ' =' sits at index 0. Text in parentheses without a ':' throws inside the try, for
		/// example '(abc)', and the node gets the error name instead.
		/// </summary>
		public ISMScanProperty(string name)
		{
			if(name.IndexOf(" =") > 0)
			{
				try
				{
					string propertyName = name.Substring(0,name.IndexOf(" ="));
					string valueName = name.Substring(name.IndexOf(" =")+2).Trim();

					Name = propertyName;
					Value = valueName;
				}
				catch
				{
					Name = ISMScan.PROPERTY_ERROR_NAME;
					Value = "Found ' = ' in the name, but syntax was incorrect.";
				}
			}
			else if(name.StartsWith("(") && name.EndsWith(")"))
			{
				try
				{
					string keyName = name.Substring(1,name.IndexOf(":")-1);
					string keyValue = name.Substring(name.IndexOf(":")+1);
					keyValue = keyValue.Substring(0,keyValue.Length-1);

					Name = keyName;
					KeyName = keyName;
					KeyValue = keyValue;
				}
				catch
				{
					Name = ISMScan.PROPERTY_ERROR_NAME;
					Value = "Found '(..:..)' in the name, but syntax was incorrect.";
				}
			}
			else
			{
				Name = name;
			}
			pcChildren = new ISMScanPropertyCollection();
		}

		/// <summary>
		/// Splits off the value at the first ' = ', dropping any text after a second ' = ', then
		/// splits the levels at ' - ' and puts the value back on the last level. It builds a node
		/// for the first level and parses the rest recursively as that node's single child. For
		/// example, 'A - (Name:abc) - Size = 5' gives A, then (Name:abc), then Size with Value 5.
		/// </summary>
		public static ISMScanProperty ParseLine(string line)
		{
			string value = null;
			ISMScanProperty p = null;
			Regex reg = new Regex(" = ");
			string[] apseqs = reg.Split(line);
			if(apseqs.Length > 1)
			{
				value = apseqs[1];
			}

			if(apseqs.Length > 0)
			{
				Regex reg2 = new Regex(" - ");
				apseqs = reg2.Split(apseqs[0]);
				if(apseqs.Length > 0)
				{
					if(value != null)
					{
						apseqs[apseqs.Length-1] = apseqs[apseqs.Length-1] + " = " + value;
					}
					// A key value that contains ' - ' is cut in two by the level split, and this
					// branch joins the halves again. For example, '(Title:A - B) - Ver = 2' gives
					// one node with KeyValue 'A - B' and the child Ver = 2.
					if(apseqs[0].IndexOf("(") > -1 && apseqs[0].IndexOf(":") > -1 && apseqs.Length > 1 && apseqs[1].IndexOf(")") > -1 && apseqs[1].IndexOf(" = " + value) < 0)
					{
						p = new ISMScanProperty(apseqs[0] + " - " + apseqs[1]);
						if(apseqs.Length > 2)
						{
							string ltemp="";
							for(int i=2; i < apseqs.Length; i++)
							{
								ltemp = ltemp + apseqs[i] + " - ";
							}
							ltemp = ltemp.Substring(0,ltemp.Length-3);
							p.AddChild(ISMScanProperty.ParseLine(ltemp));
						}
					}
					else
					{
						p = new ISMScanProperty(apseqs[0]);
						string ltemp = "";
						if(apseqs.Length > 1)
						{
							for(int i=1; i < apseqs.Length; i++)
							{
								ltemp = ltemp + apseqs[i] + " - ";
							}
							ltemp = ltemp.Substring(0,ltemp.Length-3);
							p.AddChild(ISMScanProperty.ParseLine(ltemp));
						}
					}
				}
			}
			return p;
		}
		/// <summary>
		/// Appends through the collection's Add, so a child equal by IsSame to an existing one is
		/// merged into that entry.
		/// </summary>
		public void AddChild(ISMScanProperty child)
		{
			child.Parent = this;
			pcChildren.Add(child);
		}
		/// <summary>
		/// Finds a child by the decoded form of name and creates it when asked. The result is null
		/// when the child is absent and creation is off.
		/// </summary>
		public ISMScanProperty GetChild(string name, bool createIfNotExists)
		{
			ISMScanProperty p = pcChildren.Parse(name,createIfNotExists);
			if(p != null) p.Parent = this;
			return p;
		}

		/// <summary>
		/// Walks a ' - ' separated path one level per call: 'A - B' finds or creates A, then B
		/// under it. The result is null when a level is missing and creation is off. A ' - ' at
		/// index 0 is not treated as a separator.
		/// </summary>
		public ISMScanProperty GetMultiChild(string sName, bool createIfNotExists)
		{
			string sNextName = sName; 
			// only do the first one
			if(sNextName.IndexOf(" - ") > 0) sNextName = sNextName.Substring(0,sNextName.IndexOf(" - "));

			ISMScanProperty p = GetChild(sNextName,createIfNotExists);

			sNextName = sName;
			if(sNextName.IndexOf(" - ") > 0)
			{
				// remove this one node from the string
				sNextName = sNextName.Substring(sNextName.IndexOf(" - ")+3);

				if(p != null) return p.GetMultiChild(sNextName,createIfNotExists);
			}
			return p;
		}
		/// <summary>
		/// Value is not compared, so 'Size = 5' and 'Size = 6' count as the same node, and a merge
		/// keeps the first one.
		/// </summary>
		public bool IsSame(ISMScanProperty otherProperty)
		{
			if(
				Name.Equals(otherProperty.Name) && 
				KeyName.Equals(otherProperty.KeyName) &&
				KeyValue.Equals(otherProperty.KeyValue)
				)
			{
				return true;
			}
			return false;
		}
		
		/// <summary>
		/// Uses AddAlways so that leaves with the same name from different branches are all kept.
		/// </summary>
		public void GetLeafs(ISMScanPropertyCollection collection)
		{
			if(Children.Count == 0)
			{
				collection.AddAlways(this);
				return;
			}
			for(int i = 0; i < Children.Count; i++)
			{
				Children.Get(i).GetLeafs(collection);
			}
		}
		
		/// <summary>
		/// A keyed instance node, one with a non-empty KeyValue, adds no level: the chain Computer,
		/// (Name:abc), Size gives 'Computer - Size'.
		/// </summary>
		public string GetPath()
		{
			string lPath = "";
			if(KeyValue.Length == 0) lPath = Name;
			if(Parent != null)
			{
				if(lPath.Length > 0) lPath = Parent.GetPath() + " - " + lPath;
				else lPath = Parent.GetPath();
			}
			return lPath;
		}
		
		/// <summary>
		/// Keeps keys and values: the same chain with Value 5 on Size gives 'Computer - (Name:abc)
		/// - Size = 5'.
		/// </summary>
		public string GetFullPath()
		{
			string lPath = Name;
			if(KeyValue.Length > 0)
			{
				lPath = "(" + KeyName + ":" + KeyValue + ")";
			}
			if(Value.Length > 0)
			{
				lPath = lPath + " = " + Value;
			}

			if(Parent != null)
			{
				lPath = Parent.GetFullPath() + " - " + lPath;
			}
			return lPath;
		}
		/// <summary>
		/// Joins names only, with '.' between them, and a keyed node's Name is its key name, so the
		/// same chain gives 'Computer.Name.Size'.
		/// </summary>
		public string GetFullPath2()
		{
			string lPath = Name;

			if(Parent != null)
			{
				lPath = Parent.GetFullPath2() + "." + lPath;
			}
			return lPath;
		}
		/// <summary>
		/// Clears the links through the whole subtree, after which the path methods treat each node
		/// as top level.
		/// </summary>
		public void RemoveParent()
		{
			Parent = null;
			for(int i = 0; i < Children.Count; i++)
			{
				Children.Get(i).RemoveParent();
			}
		}
		public SingleObject Object
		{
			get
			{
				return m_So;
			}
		}

		public SingleAttribute Attribute
		{
			get
			{
				return m_Sa;
			}
		}

		public void SetObject(ref SingleObject so)
		{
			m_So = so;
		}
		public void SetAttribute(ref SingleAttribute sa)
		{
			m_Sa = sa;
		}

		/// <summary>
		/// Builds an attribute node. The name comes from the attribute, and setting m_Sa makes
		/// IsObject false.
		/// </summary>
		public ISMScanProperty(ref SingleAttribute sa, string sValue)
		{
			m_Sa = sa;
			Name = sa.Name;
			Value = sValue;
			pcChildren = new ISMScanPropertyCollection();
		}
		/// <summary>
		/// True for every node without an attribute link, including leaves built by ParseLine or
		/// read back from XML.
		/// </summary>
		public bool IsObject 	
		{
			get
			{
				return (m_Sa == null) ;
			}
		}
	}
}
