/*
 * Builds a tree of scan properties, fills it from one of two sources, and can save it to an XML
 * file and read it back. LoadFromFile parses a text scan file line by line. Each line becomes a
 * chain of nodes, and the chain is merged into the top-level collection. LoadFromTables walks a
 * cached object hierarchy and turns DataSet rows into object and attribute nodes. SetFileImages
 * and LoadFromTables link nodes to cached object and attribute definitions through m_Cache, and
 * each of them sets m_Cache before it looks anything up.
 */
using System;
using System.IO;
using System.Xml.Serialization;

using System.Data;

using CyviVia.ManagementSuite.Database;

using SolneNix.Utility;

namespace DorteRen.Database 
{
	[Serializable]
	public class ISMScan
	{
		/// <summary>
		/// Top-level nodes of the tree. Every load method merges into this collection, and
		/// RestoreFromDisk replaces it.
		/// </summary>
		private ISMScanPropertyCollection pcProperties;

    /// <summary>
    /// LoadFromTables sets m_SoRoot and m_ds, and AddRow reads them while it adds rows, so both
    /// must be assigned before AddRow runs.
    /// </summary>
    private SingleObject m_SoRoot = null;
    private DataSet m_ds = null;
		private CachedMetaData m_Cache = null;
		
		/// <summary>
		/// The string constructor of ISMScanProperty gives this name to a node whose text had a
		/// malformed ' =' or '(..:..)' form.
		/// </summary>
		public static string PROPERTY_ERROR_NAME = " - ERROR - ";
    
    public ISMScan()
    {
      pcProperties = new ISMScanPropertyCollection();
    }
    
    public ISMScanPropertyCollection Properties
    {
      get
      {
        return pcProperties;
      }
    }
		
		public bool SaveToDisk(string FilePath)
		{
			try
			{
        for(int i = 0; i < pcProperties.Count; i++)
        {
          // Parent is a public read/write property, so the serializer would follow it back up the
          // tree. Clearing every link first keeps the output a downward tree, and this method does
          // not restore the links.
          pcProperties.Get(i).RemoveParent();
        }
        
				// The extra types let the ArrayList entries be written as ISMScanProperty
				// elements. Object and attribute links are read-only properties, so they are not
				// written.
				XmlSerializer ser = new XmlSerializer(typeof(ISMScanPropertyCollection),new Type[]{typeof(ISMScanProperty),typeof(ISMStateChange),typeof(ISMStateChangeCollection)});
				// StreamWriter replaces any existing file at the path. Every failure is thrown on
				// to the caller, so the method either returns true or throws.
				using(TextWriter w = new StreamWriter(FilePath))
				{
					ser.Serialize(w,pcProperties);
				}
			}
			catch(System.Exception p_exception)
			{
				throw p_exception;
			}
			return true;
		}
		public bool RestoreFromDisk(string FilePath)
		{
			try
			{
				ISMScanPropertyCollection coll;
				XmlSerializer ser = new XmlSerializer(typeof(ISMScanPropertyCollection),new Type[]{typeof(ISMScanProperty),typeof(ISMStateChange),typeof(ISMStateChangeCollection)});
				using(TextReader r = new StreamReader(FilePath))
				{
					coll = (ISMScanPropertyCollection)ser.Deserialize(r);
				}
				// The tree is swapped in only after a full read succeeds, so a missing or
				// unreadable file returns false and leaves the current properties unchanged.
				pcProperties = coll;
			}
			catch
			{
        return false;
			}
			return true;
		}

		/// <summary>
		/// Collects the childless nodes of all top-level trees, depth first and in list order.
		/// </summary>
		public ISMScanPropertyCollection GetLeafs()
		{
			ISMScanPropertyCollection coll = new ISMScanPropertyCollection();
			for(int i = 0; i < this.Properties.Count; i++)
			{
				this.Properties.Get(i).GetLeafs(coll);
			}
			return coll;
		}
		
		public void LoadFromFile(string path)
		{
			if(!File.Exists(path)) 
			{
				throw new System.Exception("The input file '" + path + "' could not be found.");
			}

      bool bIsDelta;
			StreamReader r = new StreamReader(path);
			try
			{
			// The whole file is read once for the delta check, then reopened so that line parsing
			// starts at the top.
			bIsDelta = IsDeltaScan(r.ReadToEnd());
			r.Close();
			r = new StreamReader(path);

			string line = null;
      
			while((line = r.ReadLine()) != null)
			{
				// Lines between _BeginContents and _EndContents, matched on trimmed exact text,
				// are skipped. Every other line is parsed into a node chain, and Add merges it
				// into any existing top node with the same name and key. An empty line gives a
				// node with an empty name.
				if(line.Trim().Equals("_BeginContents"))
				{
          // skip forward to _EndContents
					ReadUntil(r,"_EndContents");
				}
        else  pcProperties.Add(ISMScanProperty.ParseLine(line));
			}
			}
			finally
			{
				r.Close();
			}
		}

    /// <summary>
    /// The check is case-sensitive and matches '_DELETED' anywhere in the text, including inside
    /// skipped blocks.
    /// </summary>
    public bool IsDeltaScan(string contents)
    {
      if( contents.IndexOf("_DELETED") >= 0)
      {
        return true;
      }
      return false;
    }

    /// <summary>
    /// Consumes lines up to and including the first one whose trimmed text equals strToFind. If no
    /// line matches, the reader is left at the end of the stream.
    /// </summary>
    public void ReadUntil(StreamReader strReader, string strToFind)
		{
			string line=null;
			while( (line = strReader.ReadLine()) != null )
			{
        if( line.Trim().Equals(strToFind) ) return;
			}
		}

    /// <summary>
    /// The tree must already be loaded. This method stores the cache and then links each node to
    /// its cached definition.
    /// </summary>
    public void SetFileImages(ref CachedMetaData cache)
    {
			m_Cache = cache;
			SetObjectsAndAttrs(ref pcProperties);
    }
		/// <summary>
		/// Nodes with children are looked up as objects and childless nodes as attributes, each by
		/// its GetPath converted with ConvertToBNF. An object node that already has a link is not
		/// looked up again, but its children are still visited.
		/// </summary>
		private void SetObjectsAndAttrs(ref ISMScanPropertyCollection pcProps)
		{
			for(int i = 0; i < pcProps.Count; i++)
			{
				ISMScanProperty p = pcProps.Get(i);
				if( p.Children.Count > 0) // object
				{
					if(p.Object == null) 
					{
						SingleObject so = m_Cache.GetObject(SolneNix.Utility.ScanFileManipulate.ConvertToBNF(
																									p.GetPath()
																									));
						p.SetObject(ref so);
					}
					if(p.Children.Count > 0) // recursive...
					{
						ISMScanPropertyCollection temp = p.Children;
						SetObjectsAndAttrs(ref temp);
					}
				}
				else // attribute
				{
					if(p.Parent != null)
					{
						// Under a keyed instance node, the attribute path starts from the
						// grandparent's path, so the instance level is left out. For example, the
						// chain Computer, (Name:abc), Size gives 'Computer - Size'.
						if(p.Parent.KeyName != null && p.Parent.KeyName != "")
						{
							string sTempPath = p.Parent.Parent.GetPath() + " - " + p.Name;
							SingleAttribute sa = m_Cache.GetAttribute(SolneNix.Utility.ScanFileManipulate.ConvertToBNF(
																												sTempPath
																												));
							p.SetAttribute(ref sa);
						}
						else
						{
							SingleAttribute sa = m_Cache.GetAttribute(SolneNix.Utility.ScanFileManipulate.ConvertToBNF(
																												p.GetPath()
																												));
							p.SetAttribute(ref sa);
						}
					}
					else
					{
						SingleAttribute sa = m_Cache.GetAttribute(SolneNix.Utility.ScanFileManipulate.ConvertToBNF(
																											p.GetPath()
																											));
						p.SetAttribute(ref sa);
					}
				}
			}
		}
		/// <summary>
		/// The order matters. AddTable builds nodes from the rows, SetObjects then links object
		/// nodes that still lack an object by GetFullPath2, and PruneObjects runs last to remove
		/// object nodes left without children.
		/// </summary>
		public void LoadFromTables(ref CachedMetaData cache, string sBNF, ref DataSet ds)
		{
			m_Cache = cache;
			m_SoRoot = m_Cache.GetObject(sBNF);
			m_ds = ds;
			AddTable(ref m_SoRoot, ref ds);

			SetObjects(ref pcProperties);

			PruneObjects(ref pcProperties);
		}
		private void PruneObjects(ref ISMScanPropertyCollection pcProps)
		{
			// The loop runs backwards so that Delete does not shift entries not yet visited.
			// Children are pruned first, so a parent whose whole subtree was emptied is removed
			// too, while attribute nodes are kept.
			for(int i = pcProps.Count-1; i >= 0; i--)
			{
				ISMScanProperty p = pcProps.Get(i);
				if(p.IsObject)
				{
					if(p.Children.Count > 0)
					{
						ISMScanPropertyCollection temp = p.Children;
						PruneObjects(ref temp);
					}
					if(p.Children.Count == 0)
						pcProps.Delete(i);
				}
			}
		}
		private void SetObjects(ref ISMScanPropertyCollection pcProps)
		{
			for(int i = 0; i < pcProps.Count; i++)
			{
				ISMScanProperty p = pcProps.Get(i);
				if(p.IsObject) // object
				{
					if(p.Object == null) 
					{
						SingleObject so = m_Cache.GetObject(p.GetFullPath2());
						p.SetObject(ref so);
					}
					if(p.Children.Count > 0) // recursive...
					{
						ISMScanPropertyCollection temp = p.Children;
						SetObjects(ref temp);
					}
				}
			}
		}
		private void AddTable(ref SingleObject so, ref DataSet ds)
		{
			// The match ignores case, and the assignment overwrites Tablename on the cached object
			// itself before the table lookup.
			if(so.BNF.ToUpper() == "COMPUTER.SOFTWARE.PACKAGE") 
				so.Tablename = "AppSoftware";
			// The DataSet indexer returns null for an unknown name. An object without a table
			// therefore adds no rows, but its children are still walked.
			DataTable dt = ds.Tables[so.Tablename];
			if(dt != null)
			{
				AddTable(ref so, ref dt);
			}
			if(so.Children != null)
			{
				for(int i = 0; i < so.Children.Count; i++)
				{
					SingleObject co = (SingleObject)so.Children[i];
					AddTable(ref co, ref ds);
				}
			}
		}
		private void AddTable(ref SingleObject so, ref DataTable dt)
		{
			for(int k = 0; k < dt.Rows.Count; k++)
			{
				AddRow(ref so, dt.Rows[k]);
			}
		}
		private void AddRow(ref SingleObject so, DataRow dr)
		{
			// An object without attributes adds nothing for any of its rows.
			if(so.Attributes == null || so.Attributes.Count == 0) return;

      string sPath = ScanFileManipulate.ConvertFromBNF(so.BNF);
      // When ConvertFromBNF changed the text and the BNF starts with COMPUTER, the root object's
      // name is put in front of the path.
      if(sPath != so.BNF && so.BNF.ToUpper().StartsWith("COMPUTER")) sPath = m_SoRoot.Name + " - " + sPath;

			// ParseLine builds the node chain for the path and Add merges it into the top level.
			// GetMultiChild then walks the rest of the path from the top node, so 'R - A - B' ends
			// on node B under A under R.
			ISMScanProperty p = pcProperties.Add(ISMScanProperty.ParseLine(sPath));

      if(sPath.IndexOf(" - ") > 0) p = p.GetMultiChild(sPath.Substring(sPath.IndexOf(" - ")+3),true);

			p.SetObject(ref so);

      // For one-to-many objects with a dotted BNF, each row gets a child named by its key column
      // value with trailing spaces trimmed, and that row's attributes go under this child.
      if(so.IsOneToMany() && so.BNF.IndexOf(".")>0)
      {
        SingleAttribute sakey = so.GetKeyAttribute();
        string sname = dr[sakey.Column].ToString().TrimEnd();

        ISMScanProperty p2 = new ISMScanProperty();
        p2.Name = sname;
        p2.SetObject(ref so);

        p.AddChild(p2);

        p = p2;
      }
      
			for(int i = 0; i < so.Attributes.Count; i++)
			{
				try
				{
					SingleAttribute sa = (SingleAttribute)so.Attributes[i];
					// Attributes stored in the unmodified table take their value from the first
					// row there that has the attribute's RelIdn, not from dr.
					if(sa.Table == SingleDatabase.UNMODTABLE)
					{
						if(so.IsOneToMany() && so.BNF.IndexOf(".")>0)
						{
							// skip the unmod crap for TMR'ed things...
						}
						else
						{
							DataRow[] rows = m_ds.Tables[SingleDatabase.UNMODTABLE].Select("METAOBJATTRRELATIONS_IDN = " + sa.RelIdn);
							if(rows != null && rows.Length > 0)
							{
								if(!Convert.IsDBNull(rows[0][sa.Column]))
									p.AddChild(new ISMScanProperty(ref sa, rows[0][sa.Column].ToString().TrimEnd()));
							}
						}
					}
					else
					{
						// A DBNull value adds no node. AddChild merges by name, so when rows share
						// one node, a later row adds nothing for an attribute name already present
						// and the first value stays. An exception for one attribute is swallowed,
						// and only that attribute is left out.
						if(!Convert.IsDBNull(dr[sa.Column]))
							p.AddChild(new ISMScanProperty(ref sa, dr[sa.Column].ToString().TrimEnd()));
					}
				}
				catch{}
			}
		}

	}
}
