using System;
using System.Collections;
using System.Data;
using System.Xml;
using System.Windows.Forms;
using System.Text.RegularExpressions;

namespace DorteRen.Database.Common
{
	public abstract class CachedMetaDataBase
	{
		public enum SCHEMATYPE
		{
			CYVIVIA,
			SCCM,
			ACCM,
		}



		#region Static methods and methods to deal with our objects


		/// <summary>
		/// This static method can build a new CachedMetaData object by class name. 
		/// </summary>
		/// <param name="sDll">
		/// DLL that contains our class.  Can merely be the ".dll" file name,
		/// in which case the current directory is assumed.  Or it can be a full path.
		/// </param>
		/// <param name="sType">Type is the type of database.  ie. CyviVia, ACCM, SCCM, etc.</param>
		/// <returns></returns>
		public static CachedMetaDataBase CreateCachedMetaData(string sType, string sContext, string sDll, string sConString)
		{
			try
			{
				if(sType != null && sType.Length > 0)
				{
					string s = sDll;
					if(s.IndexOf("\\")==-1)s = System.Windows.Forms.Application.StartupPath+"\\"+sDll;
					System.Reflection.Assembly assembly = System.Reflection.Assembly.LoadFile(s);
					Type tp = assembly.GetType(sContext+"."+sType+"CachedMetaData");
					CachedMetaDataBase cmd = (CachedMetaDataBase)Activator.CreateInstance(tp);
					cmd.ConnectionString= sConString;
					return cmd;
				}
			}
			catch(System.Exception e)
			{
				throw new System.Exception("Error attempting to create CachedMetaData object.  sType ="+sType+", sContext="+sContext+", sDll="+sDll+".  Error = "+e.Message+" "+e.StackTrace);
			}
			return null;
		}

		#endregion

		DeviceBase m_CurrentDevice = null;
		public DeviceBase CurrentDevice
		{
			get
			{
				return m_CurrentDevice;
			}
			set
			{
				m_CurrentDevice = value;
			}
		}
		public ArrayList AllArchitectures
		{
			get
			{
				return m_Archs;
			}
		}

		public abstract string GetRootArchitectureName();

		ODatabase m_db = null;
		protected DataSet m_DS = null;
		public abstract string ConnectionString{get;set;}
		public ODatabase Database {get{return m_db;}set{m_db=value;}}

		DateTime m_MDTime = DateTime.MinValue;
		bool m_bSuspendUpdate = false;
		public abstract ODatabase GetNewDatabase();

		public virtual int CurrentCachedMachine{get{return m_CurrentCachedMachine;}set{m_CurrentCachedMachine = value;}}

		int m_CurrentCachedMachine = 0;
		string MyGUID = System.Guid.NewGuid().ToString();
			
		/// <summary>
		/// This method's job is to create a new Architectuure object
		/// We overload this method because each of the different types of databases 
		/// require different objects to support their unique architectures.  The
		/// current cached machine is here so that the new architecture can be 
		/// populated with specific data.
		/// </summary>
		/// <returns></returns>
		public abstract MetaArchitecture CreateArchitecture(ref CachedMetaDataBase ca, int iCurrentCachedMachine);


		/// <summary>
		/// Returns the date the metadata was last modified, used to determine
		/// if it is time to refresh our tables from the database
		/// </summary>
		public abstract System.DateTime GetModifiedDate();

		protected ArrayList m_Archs = null;
		public abstract MetaGroup CreateNewGroup(); 
		public abstract MetaAttribute CreateNewAttribute();
		public abstract MetaAttribute CreateNewAttribute(bool bCreate, string sBnf);
		public abstract string BuildSQL(string[] Attributes, string sWhere, string[] sSort);
		public abstract int[] GetComputersWhereValue(string myValue);

		/// <summary>
		/// Default constructor - If the user wants to control the database,
		/// this is how they do it.
		/// </summary>
		public CachedMetaDataBase(){}
		/// <summary>
		/// Constructor to simplify memory handling
		/// </summary>
		/// <param name="sd"></param>
		public CachedMetaDataBase(ref ODatabase sd)
		{
			Database = sd;
			Rebuild();
		}
		public void Add(MetaArchitecture ma)
		{
			if(GetArchitecture(ma.Name)==null)m_Archs.Add(ma);
		}

		// These functions will not work and must be overloaded
		public virtual void Rebuild(){}
		private void BuildArchitecture(ref MetaArchitecture arch){}
		private void BuildGroup(ref MetaGroup grp){}

		/// <summary>
		/// Can only be used to get top levels
		/// </summary>
		/// <param name="sArch"></param>
		/// <returns></returns>
		public MetaArchitecture GetArchitecture(string sArch){return GetArchitecture(sArch,false);}
		public MetaArchitecture GetArchitecture(string sArch, bool bCreate)
		{
			try
			{
				if(m_DS == null)Rebuild();
				//This is to CYA when the user doesn't build the datatable first

				for(int i = 0; i < m_Archs.Count; i++)
				{
					MetaArchitecture ma = (MetaArchitecture)m_Archs[i];
					if(ma.Name.ToUpper() == sArch.ToUpper())return ma;
				}
				if(bCreate)
				{
					CachedMetaDataBase cs = this;
					MetaArchitecture ma = CreateArchitecture(ref cs, CurrentCachedMachine);
					ma.Name = sArch;
					Add(ma);
					return ma;
				}
			}
			catch
			{
			}
			return null;
		}


		/// <summary>
		/// Can never be used to get attributes (BNF)
		/// </summary>
		/// <param name="sBNF"></param>
		/// <returns></returns>
		public MetaGroup GetGroup(string sBNF){return GetGroup(sBNF, false);}
		public MetaGroup GetGroup(string sBNF,  bool bCreate)
		{
			try
			{
				if(m_DS == null)Rebuild();
				//This is to CYA when the user doesn't build the datatable first

				//Sometimes a 'group' is identified as a .BMP file.  This will have to
				//be translated to a proper group (these differ in each Platform).
				sBNF = GetPlatformGroup(sBNF);
				string[] Parts = SplitBNF(sBNF);

				MetaArchitecture ma = GetArchitecture(Parts[0], bCreate );
				if(ma != null)
				{
					if(Parts.Length>1)return ma.GetGroup(Parts[1], bCreate);
					else return ma;
				}
			}catch{}
			return null;
		}
		public virtual string GetPlatformGroup(string sBNF){return sBNF;}
		public virtual string GetPlatformAttribute(string sBNF){return sBNF;}
		public MetaAttribute GetAttribute(string sBNF){return GetAttribute(sBNF,false);}
		public MetaAttribute GetAttribute(string sBNF, bool bCreate)
		{
			try
			{
				if(m_DS == null)
				{
					Rebuild();
				}
				sBNF = GetPlatformAttribute(StripQuotes(sBNF));
				string[] Parts = SplitBNF(sBNF);
				MetaGroup mg = null;
				for(int i = 0; i < Parts.Length-1; i++)
				{
					if(i == 0)mg = GetArchitecture(Parts[i],bCreate);
					else mg = i == 1 ? ((MetaArchitecture)mg).GetGroup(Parts[i], bCreate) : mg.GetGroup(Parts[i]);
				}
				if(mg != null)return mg.GetAttribute(Parts[Parts.Length-1],bCreate);

			}
			catch
			{
			}
			return null;
		}
		public MetaAttribute GetAttribute(string sBNF, string sType, int iLength, bool bKey, bool bCreate)
		{
			try
			{
				if(m_DS == null)Rebuild();
				//This is to CYA when the user doesn't build the datatable first
				sBNF = GetPlatformAttribute(StripQuotes(sBNF));
				string[] Parts = SplitBNF(sBNF);
				MetaArchitecture ma = GetArchitecture(Parts[0], bCreate);

				if(ma != null)
				{
					MetaGroup mg = ma.GetGroup(Parts[1], bCreate);
					if(mg != null)
					{
						return mg.GetAttribute(Parts[2], bCreate);
					}
				}
			}
			catch
			{}
			return null;
		}
		public static string[] SplitBNF(string sBNF)
		{
			string[] Parts = null;
			if(sBNF.IndexOf("\".\"") > 0)
			{
				int iPrev = 1;//Set index to 2nd character 
				ArrayList al = new ArrayList();
				if(!sBNF.StartsWith("\""))
				{
					int iFirst = sBNF.IndexOf("\"");
					al.AddRange(sBNF.Substring(0, iFirst-1).Split(".".ToCharArray()));
					iPrev = iFirst+1;
				}
				while(true)
				{
					try
					{
						int iCurr = sBNF.IndexOf("\"", iPrev+1);//Start search at 3rd character in BNF
						if(iCurr == -1)break;
						if(iCurr > iPrev)
						{
							string s = sBNF.Substring(iPrev, (iCurr-iPrev));
							if(s != ".")al.Add(s);
						}
						iPrev = iCurr+1;
					}
					catch
					{
						break;
					}
				}
				if(iPrev+1 < sBNF.Length)al.AddRange(sBNF.Substring(iPrev+1).Split(".".ToCharArray()));
				Parts = new string[al.Count];
				for(int i = 0; i < al.Count; i++)Parts[i]=(string)al[i];
			}
			else Parts = sBNF.Split(".".ToCharArray());

			for(int i = 0; i < Parts.Length; i++)
			{
				if(Parts[i].StartsWith("\""))Parts[i] = Parts[i].Substring(1);
				if(Parts[i].EndsWith("\""))Parts[i] = Parts[i].Substring(0,Parts[i].Length-1);
			}

			return Parts;
		}

		public static string ConvertDashedToBNF(string Text)
		{
			Text = Text.Replace(" - ", ".");
			if(!Text.StartsWith("Computer."))Text = "Computer."+Text; 
			return Text;
		}
		public static string ConvertFromBNFToDashed(string Text)
		{
			if(Text.StartsWith("Computer."))Text = Text.Remove(0,"Computer.".Length);
			if(Text.IndexOf("\"") > - 1)
			{
				string[] sParts = Text.Split(".".ToCharArray());
				string sTmp = "";
				for(int i = 0; i < sParts.Length; i++)
				{
					if(sTmp.Length > 0)sTmp+= " - ";
					sTmp+=sParts[i];
					if(sParts[i].IndexOf("\"") > -1 && sParts[i].IndexOf("\"") == sParts[i].LastIndexOf("\""))
					{
						//Look ahead to find the end
						while(true)
						{
							i++;
							if(i < sParts.Length)
							{
								sTmp = sTmp+"."+sParts[i];
								if(sParts[i].IndexOf("\"") > -1)break;
							}
							else break;
						}
					}
				}
				return sTmp;
			}
			else return Text.Replace(".", " - ");
		}

		/// <summary>
		/// This function should only be used by CachedMetaData subclasses because
		/// it will not work without a knowledge of how the various platforms
		/// handle MetaData.
		/// </summary>
		/// <param name="sXML"></param>
		public void UpdateAttributeValuesFromXML(string sXML)
		{
			string sBNF="";
			string Key = "";
			string sValue="";
			XmlDocument doc = new XmlDocument();
			doc.XmlResolver = null;
			doc.LoadXml(sXML);
			XmlNodeList xnl = doc.GetElementsByTagName("Value");
			for(int i = 0; i < xnl.Count; i++)
			{
				sBNF = "";
				Key = "";
				sValue = "";
				try{sBNF = xnl[i].Attributes["BNF"].Value.ToString();}catch{}
				try{Key = xnl[i].Attributes["Key"].Value.ToString();}catch{}
				try{sValue = xnl[i].Attributes["AttrValue"].Value.ToString();}catch{}
				MetaAttribute ma = GetAttribute(sBNF,true);
				if(ma != null)
				{
					ma.SetValue(Key, sValue);
				}
			}
		}
		public void UpdateModified()
		{
			try
			{
				if(m_db==null)return;  //Not working on a current db
				lock(this)
				{
					if(!m_bSuspendUpdate)
					{
						System.DateTime dt = GetModifiedDate();
						if(dt > m_MDTime)
						{
							m_MDTime = dt;
							Rebuild();
						}
					}
				}
			}
			catch{}
		}


		public static string AddQuotes(string sData)
		{
			if(sData == null)return null;
			if(sData.Length == 0)return sData;
			if(sData.IndexOf(" ")== -1)return sData;
			string[] Parts = sData.Split(".".ToCharArray());
			if(Parts == null)return null;
			string sRetVal = "";
			for(int i = 0; i < Parts.Length; i++)
			{
				if(Parts[i].StartsWith("\""))
				{
					if(Parts[i].EndsWith("\""))
					{
						sRetVal+=Parts[i];
					}
					else
					{
						sRetVal+=Parts[i];
						i++;
						while( i < Parts.Length )
						{
							sRetVal = sRetVal+"."+Parts[i];
							if(Parts[i].EndsWith("\""))
							{
								break;
							}
							i++;
						}
					}
				}
				else if(Parts[i].IndexOf(" ") > -1)sRetVal=sRetVal+"\""+Parts[i]+"\"";
				else sRetVal+=Parts[i];
				if(i < Parts.Length-1)sRetVal+=".";
			}
			return sRetVal;
		}
		public static string StripQuotes(string sBNF)
		{
			return sBNF.Replace("\"","");
		}
		public string BuildSQL(string[] Attributes, string sWhere)
		{
			return BuildSQL(Attributes, sWhere,null);
		}
		/// <summary>
		/// Build an SQL compatible column name from an arbitrary string
		/// </summary>
		/// <param name="sName"></param>
		/// <returns></returns>
		/// 
		#region Other Functions
		public static string FixSQLName(string sName)
		{
			//remove apostrophe, quote and mysql wildcard characters
			sName = sName.Replace(" ","").Replace("-","").Replace("\"","").Replace("'","").Replace("<","").Replace(">","");
			sName = sName.Replace("%","").Replace("*","").Replace("&","").Replace("~","").Replace(".","").Replace("@","");
			sName = sName.Replace("#","").Replace("$","").Replace("^","").Replace("+","").Replace("=","").Replace(",","");
			sName = sName.Replace("?","").Replace("/","").Replace("\\","").Replace("[","").Replace("]","").Replace("{","");
			sName = sName.Replace("|","").Replace("\t","").Replace("}","").Replace("'","").Replace("\"","").Replace("!","");
			sName = sName.Replace("(","").Replace(")","").Replace(":","").Replace(";","");

			//rename reserved SQL words
			if(sName.ToUpper()=="BACKUP") sName="Backup1";
			else if(sName.ToUpper() == "KEY")sName="Key1";
			else if(sName.ToUpper() == "SELECT")sName="Select1";
			else if(sName.ToUpper() =="FROM")sName="From1";
			else if(sName.ToUpper()=="WHERE")sName="Where1";

			//First character may not be a number in SQL
			Regex r = new Regex("[0123456789]");
			Match m = r.Match(sName);
			if(m.Success)
			{
				if(m.Index == 0)
					sName = "A"+sName;
			}
			if(sName.Length > 25)sName = sName.Substring(0,25);
			return sName;
		}
		public enum SortOrder
		{
			NONE,
			ASC,
			DESC
		}

		public MetaAttribute[] GetAttributeList(string[] sAttrs)
		{
			ArrayList al = GetAttributes(sAttrs);
			if(al == null || al.Count == 0)return null;
			MetaAttribute[] Retval = new MetaAttribute[al.Count];
			for(int i = 0; i < al.Count; i++)Retval[i] = (MetaAttribute)al[i];
			return Retval;
		}
		public ArrayList GetAttributes(string[] sAttrs)
		{
			ArrayList al = new ArrayList(sAttrs.Length);
			for(int i = 0; i < sAttrs.Length; i++)
			{
				MetaAttribute ma = GetAttribute(sAttrs[i]);
				if(ma == null)throw new System.Exception("Attribute "+sAttrs[i]+" does not exist.  Cannot build SQL statement.");
				al.Add(ma);
			}
			return al;
		}
		#endregion


	}
	public class CacheItemBase
	{
		CachedMetaDataBase m_Cache = null;

		public MetaGroup Parent{get{return m_Parent;}}
		public CachedMetaDataBase Cache{get{return m_Cache;}set{m_Cache=value;}}
		public string Name{get{return m_Name;}set{m_Name=value;}}
		public string Bitmap{get{return m_Bitmap;}set{m_Bitmap=value;}}
		public string BNF{get{return m_BNF;}set{m_BNF=value;}}
		public string Tablename{get{return m_Tablename;}set{m_Tablename = value;}}

		string m_Name = "";
		string m_Bitmap = "";
		string m_BNF = "";
		string m_Tablename = "";
		protected MetaGroup m_Parent = null;
		public CacheItemBase(){}
	}
}
