/*
 * Binds product licences to one core server and turns an encrypted activation file into a list of
 * licence keys that callers can query by product. A machine key text is built from the core server
 * name plus either a disk serial number read through WMI or a decrypted registry or ServerId
 * value, and the result is encrypted with itself. That key text decrypts the activation file; it
 * also decrypts each key, and each key's CheckSum must equal it. KeyFile works with string product
 * names and Key. KeyFile2 uses the PRODUCTNAMES and PRODUCTVERSION enums with Key2, reads the
 * server name through a SingleDatabase, and also records a maintenance expiry date.
 */
using System;
using System.Collections ;
using System.IO;
using System.Management;
using System.Net;
using SolneNix.Utility ;
using System.Xml;
using DorteRen.Database;
using DorteRen.Database.Properties;
using Microsoft.Win32;


namespace DorteRen.Licensing
{
	/// <summary>
	/// Call LoadKeyFile before any lookup; the lookup methods only search keys that LoadKeyFile has
	/// already accepted.
	/// </summary>
	public sealed class KeyFile
	{
		private const string KEYFILE = "KeyFile";
		private const string DEVICE = "Device";
		private const string TRIAL = "Trial";
		private const string TRUE = "true";
		private const string FALSE = "false";
		private string m_Device = "";
		/// <summary>
		/// Machine key text built by GetKeyInfo. It is empty until then, and it is the key for both
		/// the file and every key inside it.
		/// </summary>
		private string m_sKeyText = "";
		private const string KEYS = "Keys";
		private const string KEY = "Key";
		private const string VALUE = "Value";
		/// <summary>
		/// Accepted Key objects in file order. Nothing clears this list, so loading a second file
		/// adds to what is already here.
		/// </summary>
		private ArrayList m_Keys= new ArrayList();
		/// <summary>
		/// Fallback value for the encrypted machine suffix, used only when the server is not this
		/// host and its registry value is empty.
		/// </summary>
		private string m_ServerId="";
		public string ServerId{get{return m_ServerId;} set{m_ServerId=value;}}
		public string Device{get{return m_Device;} set{m_Device=value;}}
		/// <summary>
		/// Builds the machine key text if it is still empty, but does not load any keys. It returns
		/// a new array copied from m_Keys.
		/// </summary>
		public Key[] Keys
		{
			get
			{
				if (m_sKeyText == null || m_sKeyText.Length ==0 )
					GetKeyInfo();

				
				Key[] keys = new Key[m_Keys.Count];
				for (int i =0;i<m_Keys.Count;i++)
					keys[i] = (Key)m_Keys[i];

				return keys;
			}
		}

		public KeyFile()
		{
		
		}

		/// <summary>
		/// sFile goes to EncryptDecrypt.Decrypt as ciphertext, and the plain text must be XML with
		/// a KeyFile root. A wrong root throws. A Device attribute that is missing or differs from
		/// the core server name, compared without case, also throws. Keys that fail LoadKey or have
		/// run out are skipped without error.
		/// </summary>
		public bool LoadKeyFile(string sFile)
		{
			XmlDocument doc = null;
			XmlElement root = null;
			string sFileText="";

			// The key text is rebuilt on every load, so a change to ServerId or to the registry
			// takes effect on the next load.
			GetKeyInfo();

			sFileText = EncryptDecrypt.Decrypt(m_sKeyText,sFile);

			doc = new XmlDocument();
			doc.LoadXml(sFileText);

			root = doc.DocumentElement;

			if (root.Name != KEYFILE)
				throw new Exception(Resources.This_is_not_valid_keyfile_No);

			// The mismatch exception thrown inside this try is caught by its own catch. Its
			// message is therefore wrapped, and a missing attribute (a null reference) is reported
			// the same way.
			try
			{
				string sString = root.Attributes[DEVICE].Value;
				if (sString.ToUpper()!=LDMS.GetCoreServerName().ToUpper())
					throw new Exception(Resources.This_keyfile_is_not_for_this);
			}
			catch (Exception ex)
			{
				throw new Exception(Resources.Activation_file_is_not_for_this + ex.Message);
			}

			try
			{
				XmlNode keysnode = root.SelectSingleNode(KEYS);
				if (keysnode != null)
				{
					XmlNodeList keys = keysnode.SelectNodes(KEY);
					if (keys != null)
					{
						// Each Key element's Value attribute is itself an encrypted key. Date
						// parse errors and missing Value attributes from LoadKey are rethrown as a
						// corrupt-key error, and that stops the whole load.
						for (int i=0;i<keys.Count;i++)
						{
							Key key = Key.LoadKey(m_sKeyText,keys[i].Attributes[VALUE].Value);
							if (key != null)
							{
								if (ValidateKey(key))  m_Keys.Add(key);
							}
						}
					}
				}
			}
			catch (Exception ex)
			{
				throw new Exception(Resources.One_of_the_keys_is_corrupt + ex.Message);
			}

			return true;
		}

	    /// <summary>
	    /// A key is usable until GraceExpires once Expires has passed. For example, with Expires on
	    /// March 1 and GraceExpires on March 15, March 10 passes and March 16 fails. If
	    /// GraceExpires is earlier than Expires, the key still lasts until Expires.
	    /// </summary>
	    private bool ValidateKey(Key key)
		{
			DateTime dt = DateTime.Now;
	        if (dt>key.Expires)
			{
				if (dt > key.GraceExpires)
					return false;
			}
			return true;
		}

		
		/// <summary>
		/// Returns NodeCount of the first usable key whose product and version strings match
		/// exactly, case included. It returns 0 when no key matches.
		/// </summary>
		public int GetCountForProduct(string sProduct, string sVersion)
		{

			for (int i = 0;i<m_Keys.Count;i++)
			{
				Key key = (Key)m_Keys[i];
				if (key.Product==sProduct && key.Version == sVersion)
					if (ValidateKey(key)) return key.NodeCount;
			}
			return 0;

		}
		/// <summary>
		/// sProduct is the key's product. The DBDR, ERP and SS families also accept names beginning
		/// with their alias prefixes; for example, DBDR with "ExportDB2" becomes "EXPORTDB2" and
		/// matches.
		/// </summary>
		private bool IsProductSame(string sProduct,string sProduct2)
		{
			sProduct2 = sProduct2.ToUpper();
			switch (sProduct.ToUpper())
			{
				case "DBDR":
					if (sProduct2 == "DBDR" || sProduct2.StartsWith("EXPORTDB"))return true;
					return false;
				case"ERP":
					if (sProduct2 == "ERP" || sProduct2.StartsWith("EXECRP"))return true;
					return false;
				case "SS":
					if (sProduct2 == "SS" || sProduct2.StartsWith("SOFTSTOR"))return true;
					return false;
				case "EPNP":
				case "ISM":
				case "DTS":
				case "RD":
				case "AC":
				case "DS":
				default:
					break;
			}
			// Only sProduct2 is upper-cased. A lower-case sProduct therefore never matches here,
			// while "ISM" against "ism7" does match.
			if (sProduct2.StartsWith(sProduct))return true;
			return false;
		}
		/// <summary>
		/// Returns the first usable key in load order whose product family matches, whatever its
		/// version. It returns null when none does.
		/// </summary>
		public Key GetKeyForProduct(string sProductOnly)
		{
			
			for (int i = 0;i<m_Keys.Count;i++)
			{
				Key key = (Key)m_Keys[i];
				if (IsProductSame(key.Product,sProductOnly))
					if (ValidateKey(key))return key;
			}
			return null;
		}


		/// <summary>
		/// Needs an exact, case-sensitive match on both product and version.
		/// </summary>
		public Key GetKeyForProduct(string sProduct, string sVersion)
		{
			
			for (int i = 0;i<m_Keys.Count;i++)
			{
				Key key = (Key)m_Keys[i];
				if (key.Product==sProduct && key.Version == sVersion)
					if (ValidateKey(key))return key;
			}
			return null;
		}

		/// <summary>
		/// The key text starts as the upper-cased core server name. One suffix is added from the
		/// remote registry or ServerId, a disk serial number, or the local registry. The result is
		/// then encrypted with itself, so the same machine always gives the same text.
		/// </summary>
		private void GetKeyInfo()
		{
			m_sKeyText = LDMS.GetCoreServerName().ToUpper();
            
			// Get name of current server (local or remote)
           System.Management.ManagementScope scope = new ManagementScope("\\\\" + m_sKeyText);
			// A server other than this host cannot be read for disks here, so the suffix comes
			// from its registry value, or from ServerId when that value is empty. Either one is
			// decrypted with the server name.
			if (m_sKeyText.ToUpper() !=System.Net.Dns.GetHostName().ToUpper())
			{
				string keytext = DorteRen.Utility.Registry.GetStringValue(m_sKeyText,RegistryHive.LocalMachine,"Software\\DorteRen\\Activation","Source");
				if (keytext == null || keytext.Length ==0)
					keytext = ServerId;
				keytext = EncryptDecrypt.Decrypt(m_sKeyText,keytext);
				m_sKeyText = m_sKeyText+keytext;

			}
			else
			{

				try
				{
					ObjectQuery q = new ObjectQuery("SELECT Caption, Size, DriveType FROM Win32_LogicalDisk");
					// Get disk information
					ManagementObjectSearcher searcher = new ManagementObjectSearcher(scope, q);
					ManagementObjectCollection disks = searcher.Get();
					// With no disks, or no disk of the chosen type, m_sKeyText stays as the bare
					// server name before the final encryption.
					if (disks!=null && disks.Count >= 1)
					{
						ManagementObject disk = null;
						int iCounter = 0;
						// iCounter ends as the index of the first disk whose DriveType reads "3".
						// A row that fails to read still counts, so the index stays in line with
						// enumeration order.
						foreach (ManagementObject diskrow in disks)
						{
							//try to find a physical non-removivable drive
							try
							{
								string sDriveType = diskrow["DriveType"].ToString();
								if (sDriveType == "3")
								{
									disk = diskrow;
									break;
								}
							}

							catch
							{}
							iCounter = iCounter+1;

						}

						if (disk != null)
						{
							q= new ObjectQuery("SELECT * FROM Win32_PhysicalMedia");
							searcher = new ManagementObjectSearcher(scope,q);
							ManagementObjectCollection pms = searcher.Get();


							// With no physical media reported, the local registry value is used,
							// the same as in the failure path below.
							if (pms == null || pms.Count == 0)
							{
								// Get local key from registry
								
								string keytext = DorteRen.Utility.Registry.GetStringValue("HKEY_LOCAL_MACHINE","Software\\DorteRen\\Activation","Source");
								keytext= EncryptDecrypt.Decrypt(m_sKeyText,keytext);
								m_sKeyText =m_sKeyText+keytext;

							}
							else
							{
								int iCounterTwo=0;
								// Takes the serial number of the physical medium at the same index
								// as the chosen disk. If there are fewer media than that index,
								// the first medium is used; for example, disk index 2 with one
								// medium gives medium 0. A failed serial read leaves only the
								// server name.
								foreach (ManagementObject pm in pms)
								{
									if (iCounterTwo == iCounter)
									{
										try
										{
											m_sKeyText = m_sKeyText + pm["SerialNumber"].ToString();
										}
										catch{}
										break;
									}
									else if (pms.Count <= iCounter)
									{
										// we found the key but not in the right place now
										// we need to either find the right physical disk
										// or we just use the first key found.
										try
										{
											m_sKeyText = m_sKeyText + pm["SerialNumber"].ToString();
										}
										catch{}
										break;
									}
									iCounterTwo = iCounterTwo+1;
								}
							}
						}
					}
					}
				catch
				{
					// Get local key from registry
					string keytext = DorteRen.Utility.Registry.GetStringValue("HKEY_LOCAL_MACHINE","Software\\DorteRen\\Activation","Source");
					// Any WMI failure falls back to the local registry value, decrypted with the
					// server name.
					keytext= EncryptDecrypt.Decrypt(m_sKeyText,keytext);
					m_sKeyText =m_sKeyText+keytext;

				}
			}

			// The text is used as both key and data. The result is what files and keys must be
			// encrypted with, and what each key's CheckSum must equal.
			m_sKeyText = EncryptDecrypt.Encrypt(m_sKeyText,m_sKeyText);
			
		}


	}

	/// <summary>
	/// Immutable licence entry: product, version, node count and three expiry dates. It is built
	/// only through LoadKey or by the Key2 subclass.
	/// </summary>
	public class Key
	{
		protected const string CHECKSUM="CheckSum";
		protected const string PRODUCT="Product";
		protected const string VERSION="Version";
		protected const string NODES="NodeCount";
		protected const string KEY="Key";
		protected const string DATEEXPIRES="DateExpires";
		protected const string GRACEEXPIRES="GraceExpires";
		protected const string EXTRANODEGRACEEXPIRES="ExtraNodeGraceExpires";
		private string m_sKey="";
		private string m_sProduct="";
		private string m_sVersion="";
		private int m_iNodeCount = 0;
		private DateTime m_Expires = DateTime.MinValue;
		public DateTime Expires{get{return m_Expires;}}
		private DateTime m_GraceExpires=DateTime.MinValue;
		public DateTime GraceExpires{get{return m_GraceExpires;}}
		private DateTime m_ExtraNodeExpires=DateTime.MinValue;
		public DateTime ExtraNodeExpires{get{return m_ExtraNodeExpires;}}

		public string Product{get{return m_sProduct;}}
		public string Version{get{return m_sVersion;}}
		public int NodeCount{get{return m_iNodeCount;}}

		/// <summary>
		/// These protected constructors exist for Key2. The second one leaves the product string
		/// empty.
		/// </summary>
		protected Key(string sCheckSum,string sProduct, int iNodeCount, DateTime expires,DateTime graceexpires,DateTime extraexpires)
		{
			m_sKey = sCheckSum;
			m_sProduct = sProduct;
			m_iNodeCount = iNodeCount;
			m_Expires = expires;
			m_GraceExpires = graceexpires;
			m_ExtraNodeExpires = extraexpires;
		}
		protected Key(string sCheckSum, int iNodeCount, DateTime expires,DateTime graceexpires,DateTime extraexpires)
		{
			m_sKey = sCheckSum;
			m_iNodeCount = iNodeCount;
			m_Expires = expires;
			m_GraceExpires = graceexpires;
			m_ExtraNodeExpires = extraexpires;
		}
		private Key(string sCheckSum, string sProduct,string sVersion, int iNodeCount, DateTime expires,DateTime graceexpires,DateTime extraexpires):this(sCheckSum,sProduct,iNodeCount,expires,graceexpires,extraexpires)
		{
			m_sVersion=sVersion;
		}
		/// <summary>
		/// Decrypts sKeyData with sKey and reads one Key element. It returns null for a wrong root,
		/// a CheckSum other than sKey, or a missing or non-numeric Product, Version or NodeCount. A
		/// bad or missing date throws instead.
		/// </summary>
		public static Key LoadKey(string sKey, string sKeyData)
		{
			string sProduct = "";
			string sVersion="";
			string sCheckSum="";
			int iNodes= 0;

			
			string sData = EncryptDecrypt.Decrypt(sKey,sKeyData);
			XmlDocument doc = new XmlDocument();
			doc.LoadXml(sData);
			XmlElement root = doc.DocumentElement;

			if (root.Name != KEY)return null;
			try
			{
				sCheckSum = root.Attributes[CHECKSUM].Value;
			}
			catch
			{
				return null;
			}
			// This comparison ties the key to the machine key text that decrypted it. A key moved
			// from another server yields null.
			if (sCheckSum != sKey)return null;
			
			try
			{
				sProduct = root.Attributes[PRODUCT].Value;
			}
			catch
			{
				return null;
			}
			try
			{
				sVersion = root.Attributes[VERSION].Value;
			}
			catch
			{
				return null;
			}
			try
			{
				iNodes = Convert.ToInt32(root.Attributes[NODES].Value);
			}
			catch
			{
				return null;
			}

			DateTime dtExpires = DateTime.MinValue;
			DateTime dtGraceExpires = DateTime.MinValue;
			DateTime dtNodeGraceExpires = DateTime.MinValue;
			// Dates are parsed with US conventions whatever the machine's culture, so "03/04/2030"
			// is March 4.
			System.Globalization.CultureInfo  ci = new System.Globalization.CultureInfo("en-US");


			try
			{
				dtExpires = Convert.ToDateTime(root.Attributes[DATEEXPIRES].Value,ci);
			}
			catch (Exception ex)
			{
				throw new Exception(Resources.Activation_file_date_expires_is + ex.Message);
			}

			try
			{
				dtGraceExpires =  Convert.ToDateTime(root.Attributes[GRACEEXPIRES].Value,ci);
			}
			catch (Exception ex)
			{
				throw new Exception(Resources.Activation_file_grace_expires_is + ex.Message);
			}
			
			try
			{
				
				dtNodeGraceExpires = Convert.ToDateTime(root.Attributes[EXTRANODEGRACEEXPIRES].Value,ci);
			}
			catch (Exception ex)
			{
				throw new Exception(Resources.Activation_file_extra_node_grace + ex.Message);
			}
		    return new Key(sCheckSum, sProduct,sVersion,iNodes,dtExpires,dtGraceExpires,dtNodeGraceExpires);

		}
	}

	/// <summary>
	/// Same flow as KeyFile, but it uses enums and Key2. It reads the server name through Database,
	/// so set Database before loading or reading Keys.
	/// </summary>
	public sealed class KeyFile2
	{
		private const string KEYFILE = "KeyFile";
		private const string DEVICE = "Device";
		private const string TRIAL = "Trial";
		private const string TRUE = "true";
		private const string FALSE = "false";
		private string m_Device = "";
		private string m_sKeyText = "";
		private const string KEYS = "Keys";
		private const string KEY = "Key";
		private const string VALUE = "Value";
		private const string MAINTENACE = "MaintenanceExpires";
		/// <summary>
		/// Stays DateTime.MinValue unless the loaded file carries a parseable MaintenanceExpires
		/// attribute.
		/// </summary>
		private DateTime m_MaintenanceExpires = DateTime.MinValue;
		private ArrayList m_Keys= new ArrayList();
		private string m_ServerId="";
		/// <summary>
		/// Passed to LDMS.GetCoreServerName both for the device check and for building the key
		/// text.
		/// </summary>
		private SingleDatabase m_sd = null;
		public SingleDatabase Database{get{return m_sd;} set{ m_sd = value;}}
		public DateTime MaintenanceExpires{get{return m_MaintenanceExpires;} set{ m_MaintenanceExpires = value;}}
		public string ServerId{get{return m_ServerId;} set{m_ServerId=value;}}
		public string Device{get{return m_Device;} set{m_Device=value;}}
		public Key2[] Keys
		{
			get
			{
				if (m_sKeyText == null || m_sKeyText.Length ==0 )
					GetKeyInfo();

				
				Key2[] keys = new Key2[m_Keys.Count];
				for (int i =0;i<m_Keys.Count;i++)
					keys[i] = (Key2)m_Keys[i];

				return keys;
			}
		}

		public KeyFile2()
		{
		
		}

		public bool LoadKeyFile(string sFile)
		{
			XmlDocument doc = null;
			XmlElement root = null;
			string sFileText="";

			GetKeyInfo();

			sFileText = EncryptDecrypt.Decrypt(m_sKeyText,sFile);

			doc = new XmlDocument();
			doc.LoadXml(sFileText);

			root = doc.DocumentElement;

			if (root.Name != KEYFILE)
				throw new Exception(Resources.This_is_not_valid_keyfile_No);

			try
			{
				string sString = root.Attributes[DEVICE].Value;
				if (sString.ToUpper()!= LDMS.GetCoreServerName(this.Database).ToUpper())
					throw new Exception(Resources.This_keyfile_is_not_for_this);
			}
			catch (Exception ex)
			{
				throw new Exception(Resources.Activation_file_is_not_for_this + ex.Message);
			}

			// The attribute is optional. A missing or bad value is ignored and MaintenanceExpires
			// keeps its earlier value.
			try
			{
				System.Globalization.CultureInfo cc = new System.Globalization.CultureInfo("en-US");
				MaintenanceExpires  = Convert.ToDateTime(root.Attributes[MAINTENACE].Value,cc);				
			}
			catch {}
						

			try
			{
				XmlNode keysnode = root.SelectSingleNode(KEYS);
				if (keysnode != null)
				{
					XmlNodeList keys = keysnode.SelectNodes(KEY);
					if (keys != null)
					{
						for (int i=0;i<keys.Count;i++)
						{
							Key2 key = Key2.LoadKey(m_sKeyText,keys[i].Attributes[VALUE].Value);
							if (key != null)
							{
								if (ValidateKey(key))  m_Keys.Add(key);
							}
						}
					}
				}
			}
			catch (Exception ex)
			{
				throw new Exception(Resources.One_of_the_keys_is_corrupt + ex.Message);
			}

			return true;
		}

	    private bool ValidateKey(Key2 key)
		{
			DateTime dt = DateTime.Now;
	        if (dt>key.Expires)
			{
				if (dt > key.GraceExpires)
					return false;
			}
			return true;
		}

		
		/// <summary>
		/// Version &gt;= compares the enum's underlying values, so a key counts for the requested
		/// version and any PRODUCTVERSION member placed after it. It returns NodeCount of the first
		/// usable match, or 0.
		/// </summary>
		public int GetCountForProduct(PRODUCTNAMES prod, PRODUCTVERSION sVersion)
		{
			for (int i = 0;i<m_Keys.Count;i++)
			{
				Key2 key = (Key2)m_Keys[i];
				if (IsProductSame(key.Product, prod) && key.Version >= sVersion)
					if (ValidateKey(key)) return key.NodeCount;
			}
			return 0;

		}
		/// <summary>
		/// Matches an enum product against a text name. Outside the three alias families, the text
		/// must start with the enum member's name.
		/// </summary>
		private bool IsProductSame(PRODUCTNAMES prod, string sProduct2)
		{
			sProduct2 = sProduct2.ToUpper();
			switch (prod)
			{
				case PRODUCTNAMES.DBDR:
					if (sProduct2 == "DBDR" || sProduct2.StartsWith("EXPORTDB"))return true;
					return false;
				case PRODUCTNAMES.ERP:
					if (sProduct2 == "ERP" || sProduct2.StartsWith("EXECRP"))return true;
					return false;
				case PRODUCTNAMES.SS:
					if (sProduct2 == "SS" || sProduct2.StartsWith("SOFTSTOR"))return true;
					return false;
				default:
					if (sProduct2.StartsWith(prod.ToString()))return true;
					return false;
			}
		}
		/// <summary>
		/// prod is the key's product and prod2 the one requested. A DTS key therefore also covers
		/// each DTS sub-product, while a sub-product key covers only itself.
		/// </summary>
		private bool IsProductSame(PRODUCTNAMES prod, PRODUCTNAMES prod2)
		{
			if (prod == prod2) return true;
			switch (prod2)
			{
				case PRODUCTNAMES.DTSAGGREGATE:
				case PRODUCTNAMES.DTSBULK:
				case PRODUCTNAMES.DTSCALCULATE:
				case PRODUCTNAMES.DTSCUSTOM:
				case PRODUCTNAMES.DTSIMPORT:
				case PRODUCTNAMES.DTSLDAPIMPORT:
				case PRODUCTNAMES.DTSMAP:
				case PRODUCTNAMES.DTSNORMALIZE:
				case PRODUCTNAMES.DTSWEB:
					if (prod == PRODUCTNAMES.DTS) return true		;
					break;
			}			
			return false;
		}
		/// <summary>
		/// This is the reverse of IsProductSame. A key for a DTS sub-product satisfies a request
		/// for DTS itself.
		/// </summary>
		private bool IsProductLike(PRODUCTNAMES prod, PRODUCTNAMES prod2)
		{
			if (prod == prod2) return true;
			switch (prod)
			{
				case PRODUCTNAMES.DTSAGGREGATE:
				case PRODUCTNAMES.DTSBULK:
				case PRODUCTNAMES.DTSCALCULATE:
				case PRODUCTNAMES.DTSCUSTOM:
				case PRODUCTNAMES.DTSIMPORT:
				case PRODUCTNAMES.DTSLDAPIMPORT:
				case PRODUCTNAMES.DTSMAP:
				case PRODUCTNAMES.DTSNORMALIZE:
				case PRODUCTNAMES.DTSWEB:
					if (prod2 == PRODUCTNAMES.DTS) return true		;
					break;
			}			
			return false;
		}
		public Key2 GetKeyForProduct(PRODUCTNAMES prod)
		{
			
			for (int i = 0;i<m_Keys.Count;i++)
			{
				Key2 key = (Key2)m_Keys[i];
				if (IsProductSame(key.Product,prod))
					if (ValidateKey(key))return key;
			}
			return null;
		}


		public Key2 GetKeyForProduct(PRODUCTNAMES prod, PRODUCTVERSION sVersion)
		{
			
			for (int i = 0;i<m_Keys.Count;i++)
			{
				Key2 key = (Key2)m_Keys[i];
				if (IsProductSame(key.Product,prod) && key.Version >= sVersion)
					if (ValidateKey(key))return key;
			}
			return null;
		}

		/// <summary>
		/// Among usable keys that are like the request and at least the requested version, this
		/// returns the one with the most nodes. On a tie the earlier key wins, and it returns null
		/// when none qualify.
		/// </summary>
		public Key2 GetKeyForProductLike(PRODUCTNAMES prod, PRODUCTVERSION sVersion)
		{
			Key2 Best  = null;
			
			for (int i = 0;i<m_Keys.Count;i++)
			{
				Key2 key = (Key2)m_Keys[i];
				if (IsProductLike(key.Product,prod) && key.Version >= sVersion)
					if (ValidateKey(key))
					{
						if (Best == null) Best = key;
						else if (key.NodeCount >Best.NodeCount)
							Best = key;
					}

			}
			return Best;
		}


		private void GetKeyInfo()
		{
			m_sKeyText = LDMS.GetCoreServerName(this.Database).ToUpper();
            
			// Get name of current server (local or remote)
           System.Management.ManagementScope scope = new ManagementScope("\\\\" + m_sKeyText);
		   // Only a dotted host name is cut at the first dot and upper-cased; for example,
		   // "HOST.lab" becomes "HOST". A name without a dot is compared exactly as returned.
		   string sRemoteServerString = System.Net.Dns.GetHostName();
		   if (sRemoteServerString.IndexOf(".")>-1)
			   sRemoteServerString = sRemoteServerString.Substring(0,sRemoteServerString.IndexOf(".")).Replace(".","").ToUpper();

			if (m_sKeyText.ToUpper() !=sRemoteServerString)
			{
				string keytext = "";
				keytext= DorteRen.Utility.Registry.GetStringValue(m_sKeyText,RegistryHive.LocalMachine,"Software\\DorteRen\\Activation","Source");
				if (keytext == null || keytext.Length ==0)
					keytext = ServerId;
				keytext = EncryptDecrypt.Decrypt(m_sKeyText,keytext);
				m_sKeyText = m_sKeyText+keytext;

			}
			else
			{

				try
				{
					ObjectQuery q = new ObjectQuery("SELECT Caption, Size, DriveType FROM Win32_LogicalDisk");
					// Get disk information
					ManagementObjectSearcher searcher = new ManagementObjectSearcher(scope, q);
					ManagementObjectCollection disks = searcher.Get();
					if (disks!=null && disks.Count >= 1)
					{
						ManagementObject disk = null;
						int iCounter = 0;
						foreach (ManagementObject diskrow in disks)
						{
							//try to find a physical non-removivable drive
							try
							{
								string sDriveType = diskrow["DriveType"].ToString();
								if (sDriveType == "3")
								{
									disk = diskrow;
									break;
								}
							}

							catch
							{}
							iCounter = iCounter+1;

						}

						if (disk != null)
						{
							q= new ObjectQuery("SELECT * FROM Win32_PhysicalMedia");
							searcher = new ManagementObjectSearcher(scope,q);
							ManagementObjectCollection pms = searcher.Get();


							if (pms == null || pms.Count == 0)
							{
								// Get local key from registry
								
								string keytext = DorteRen.Utility.Registry.GetStringValue("HKEY_LOCAL_MACHINE","Software\\DorteRen\\Activation","Source");
								keytext= EncryptDecrypt.Decrypt(m_sKeyText,keytext);
								m_sKeyText =m_sKeyText+keytext;

							}
							else
							{
								int iCounterTwo=0;
								foreach (ManagementObject pm in pms)
								{
									if (iCounterTwo == iCounter)
									{
										try
										{
											m_sKeyText = m_sKeyText + pm["SerialNumber"].ToString();
										}
										catch{}
										break;
									}
									else if (pms.Count <= iCounter)
									{
										// we found the key but not in the right place now
										// we need to either find the right physical disk
										// or we just use the first key found.
										try
										{
											m_sKeyText = m_sKeyText + pm["SerialNumber"].ToString();
										}
										catch{}
										break;
									}
									iCounterTwo = iCounterTwo+1;
								}
							}
						}
					}
					}
				catch
				{
					// Get local key from registry
					string keytext = DorteRen.Utility.Registry.GetStringValue("HKEY_LOCAL_MACHINE","Software\\DorteRen\\Activation","Source");
					keytext= EncryptDecrypt.Decrypt(m_sKeyText,keytext);
					m_sKeyText =m_sKeyText+keytext;

				}
			}

			m_sKeyText = EncryptDecrypt.Encrypt(m_sKeyText,m_sKeyText);
			
		}


	}
	
	/// <summary>
	/// Replaces the base Product and Version with enum-typed properties. A Key2 read through a Key
	/// reference shows the base string values instead.
	/// </summary>
	public sealed class Key2:Key
	{

		public PRODUCTVERSION Version{get{return m_sVersion;}}
		public PRODUCTNAMES Product{get{return m_Prod;}}

		private PRODUCTVERSION m_sVersion=PRODUCTVERSION.UNKNOWN;
		private PRODUCTNAMES m_Prod = PRODUCTNAMES.UNKNOWN;
		/// <summary>
		/// This constructor fills the base product string but leaves the enum product as UNKNOWN.
		/// </summary>
		private Key2(string sCheckSum,string sProduct, PRODUCTVERSION ver, int iNodeCount, DateTime expires,DateTime graceexpires,DateTime extraexpires):base(sCheckSum,sProduct,iNodeCount, expires, graceexpires, extraexpires )
		{
			m_sVersion=ver;
		}
		private Key2(string sCheckSum,  PRODUCTNAMES prod, PRODUCTVERSION ver, int iNodeCount, DateTime expires,DateTime graceexpires,DateTime extraexpires):base(sCheckSum,iNodeCount,expires,graceexpires,extraexpires)
		{
			m_Prod = prod;
			m_sVersion=ver;
		}
		/// <summary>
		/// Follows the same rules as Key.LoadKey, using the inherited attribute names. The product
		/// and version strings are then mapped to enums, and unknown ones become UNKNOWN instead of
		/// rejecting the key.
		/// </summary>
		public static Key2 LoadKey(string sKey, string sKeyData)
		{
			string sProduct = "";
			string sVersion="";
			string sCheckSum="";
			int iNodes= 0;

			
			string sData = EncryptDecrypt.Decrypt(sKey,sKeyData);
			XmlDocument doc = new XmlDocument();
			doc.LoadXml(sData);
			XmlElement root = doc.DocumentElement;

			if (root.Name != KEY)return null;
			try
			{
				sCheckSum = root.Attributes[CHECKSUM].Value;
			}
			catch
			{
				return null;
			}
			if (sCheckSum != sKey)return null;
			
			try
			{
				sProduct = root.Attributes[PRODUCT].Value;
			}
			catch
			{
				return null;
			}
			try
			{
				sVersion = root.Attributes[VERSION].Value;
			}
			catch
			{
				return null;
			}
			try
			{
				iNodes = Convert.ToInt32(root.Attributes[NODES].Value);
			}
			catch
			{
				return null;
			}

			DateTime dtExpires = DateTime.MinValue;
			DateTime dtGraceExpires = DateTime.MinValue;
			DateTime dtNodeGraceExpires = DateTime.MinValue;
			System.Globalization.CultureInfo  ci = new System.Globalization.CultureInfo("en-US");


			try
			{
				dtExpires = Convert.ToDateTime(root.Attributes[DATEEXPIRES].Value,ci);
			}
			catch (Exception ex)
			{
				throw new Exception(Resources.Activation_file_date_expires_is + ex.Message);
			}

			try
			{
				dtGraceExpires =  Convert.ToDateTime(root.Attributes[GRACEEXPIRES].Value,ci);
			}
			catch (Exception ex)
			{
				throw new Exception(Resources.Activation_file_grace_expires_is + ex.Message);
			}
			
			try
			{
				
				dtNodeGraceExpires = Convert.ToDateTime(root.Attributes[EXTRANODEGRACEEXPIRES].Value,ci);
			}
			catch (Exception ex)
			{
				throw new Exception(Resources.Activation_file_extra_node_grace + ex.Message);
			}
		    // Through the second constructor, the base product string stays empty while the enum
		    // holds the product.
		    return new Key2(sCheckSum, GetName(sProduct),GetVersion(sVersion),iNodes,dtExpires,dtGraceExpires,dtNodeGraceExpires);

		}
		/// <summary>
		/// Matches exactly and is case-sensitive, so "V110" gives UNKNOWN.
		/// </summary>
		public static PRODUCTVERSION GetVersion(string sVer)
		{
			switch (sVer)
			{
				case "v110": return PRODUCTVERSION.v110;
				case "v101": return PRODUCTVERSION.v101;
				case "v10": return PRODUCTVERSION.v10;
				case "v20":return PRODUCTVERSION.v20;
				case "v80":return PRODUCTVERSION.v80;
				case "v88400":return PRODUCTVERSION.v88400;
				case "v88500":return PRODUCTVERSION.v88500;
				case "v88600":return PRODUCTVERSION.v88600;
				case "v90":return PRODUCTVERSION.v90;
				case "v901":return PRODUCTVERSION.v901;
				case "v902":return PRODUCTVERSION.v902;
				case "v904":return PRODUCTVERSION.v904;
				case "v905":return PRODUCTVERSION.v905;
				case "v906":return PRODUCTVERSION.v906;
				case "v907":return PRODUCTVERSION.v907;
				case "v950":return PRODUCTVERSION.v950;
				case "v960":return PRODUCTVERSION.v960;
			}
			return PRODUCTVERSION.UNKNOWN;
		}

		/// <summary>
		/// Matching ignores case, and the alias names map onto their family's enum, so "exportdb"
		/// gives DBDR. A null name throws.
		/// </summary>
		public static PRODUCTNAMES GetName(string sName)
		{
			switch (sName.ToUpper())
			{
				case "DBDR":	return PRODUCTNAMES.DBDR	;
				case "DTS":	return PRODUCTNAMES.DTS		;
				case "ERP":	return PRODUCTNAMES.ERP		;
				case "EPNP":	return PRODUCTNAMES.EPNP		;
				case "ISM":	return PRODUCTNAMES.ISM		;
				case "RD":	return PRODUCTNAMES.RD		;
				case "SS":	return PRODUCTNAMES.SS		;
				case "AC":	return PRODUCTNAMES.AC		;
				case "DS":	return PRODUCTNAMES.DS		;
				case "EXPORTDB":	return PRODUCTNAMES.DBDR		;
				case "EXECRP":	return PRODUCTNAMES.ERP		;
				case "SOFTSTOR":	return PRODUCTNAMES.SS		;
				case "DTSAGGREGATE":	return PRODUCTNAMES.DTSAGGREGATE		;
				case "DTSBULK":	return PRODUCTNAMES.DTSBULK		;
				case "DTSCALCULATE":	return PRODUCTNAMES.DTSCALCULATE		;
				case "DTSCUSTOM":	return PRODUCTNAMES.DTSCUSTOM		;
				case "DTSIMPORT":	return PRODUCTNAMES.DTSIMPORT		;
				case "DTSLDAPIMPORT":	return PRODUCTNAMES.DTSLDAPIMPORT		;
				case "DTSMAP":	return PRODUCTNAMES.DTSMAP		;
				case "DTSNORMALIZE":	return PRODUCTNAMES.DTSNORMALIZE		;
				case "DTSWEB":	return PRODUCTNAMES.DTSWEB		;
				case "MPAC":	return PRODUCTNAMES.MPAC		;
			}
			return PRODUCTNAMES.UNKNOWN;
		}
	}
}
