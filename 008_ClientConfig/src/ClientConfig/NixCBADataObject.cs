/*
 * Holds the core server name, a path and the certificates an agent should trust, and saves them as
 * one element with a Certificates child. Certificates live in a hashtable from name to a selected
 * flag; only selected ones are written, and loading marks every stored one as selected. The core
 * name defaults to the fully qualified name from EClientConfig. If that is unavailable it falls
 * back to the first IPv4 address of this machine, which is looked up once and cached for the whole
 * process.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Collections;
using System.Xml;

namespace ClientConfig
{
	/// <summary>
	///	Class to hold nix CBA data
	/// </summary>
	public class NixCBADataObject : ClientConfigDataObject
	{		
		private string _path;
		/// <summary>
		/// Keys are certificate names and values are boxed bools saying whether each certificate is
		/// selected. OnOk casts every value to bool, so only bools may be stored.
		/// </summary>
		private Hashtable _certHash = new Hashtable();
		private string _coreName = string.Empty;
        /// <summary>
        /// This is static, so one cached address serves every instance; an empty value means no
        /// lookup has yet found an IPv4 address.
        /// </summary>
        private static string _coreIP = string.Empty;

		public string Path
		{
			get{return _path;}
			set{_path = value;}
		}
		public Hashtable certs
		{
			get {return _certHash;}
		}
		public string CoreName
		{
			get {return _coreName;}
			set {_coreName = value;}
		}
        /// <summary>
        /// Gets the Core IP Address.
        /// </summary>
        public static string CoreIPAddress
        {
            get
            {
                // The lookup repeats on each call until it finds an address, because a failed or
                // IPv4-less result leaves the cache empty.
                if (string.IsNullOrEmpty(_coreIP))
                {
                    try
                    {
                        // An empty host name asks for the addresses of the local machine.
                        IPAddress[] ips = Dns.GetHostAddresses(string.Empty);
                        foreach (IPAddress ipaddr in ips)
                        {
                            // Only the first IPv4 address is kept and IPv6 addresses are skipped,
                            // so a host with only IPv6 addresses yields an empty string.
                            if (ipaddr.AddressFamily == AddressFamily.InterNetwork)
                            {
                                _coreIP = ipaddr.ToString();
                                break;
                            }
                        }
                    }
                    catch
                    {
                        //just in case sometimes an exception is thrown
                        //if we get an exception the CoreIP will return string.Empty
                    }
                }
                return _coreIP;
            }
        }
		/// <summary>
		/// This constructor will set the default values for the data 
		/// object and set the tagName to NixCba.
		/// </summary>
		public NixCBADataObject()
		{
			tagName = "NixCba";
			SetDefaultValues();
		}		

		/// <summary>
		/// This method will set the default values for all properties in
		/// this class.
		/// </summary>
		public override void SetDefaultValues() 
		{
			// Only the path and core name are reset; the certificate table is left as it is, and
			// ClearCertificateList is what empties it.
			_path = string.Empty;
            try
            {
                // An empty result and an exception both fall back to the cached IPv4 address,
                // which may itself be empty.
                CoreName = EClientConfig.GetCoreFQDN();
                if (string.IsNullOrEmpty(CoreName))
                {
                    // for whatever reason (server was joined to a new domain that may have a different dns suffix)
                    // the fqdn either returned string.empty or some other exception occurred in GetCoreFQDN
                    // regardless here we just use the core IP address
                    CoreName = CoreIPAddress;
                }
            }
            catch (Exception)
            {
                // something happened, go ahead and use the coreip instead
                CoreName = CoreIPAddress;
            }
		}
		
		/// <summary>
		/// This method will add an attribute to the xml for each cba 
		/// option that is configurable.
		/// </summary>
		/// <param name="settings">An XmlDocument that will contain the 
		///  data (settings) to be added to the xml of the client configuration file we will write out.</param>
		/// <returns>Returns false if the initialization of the xml document had a problem
		/// or if there was an exception thrown, otherwise it returns true.</returns>
		public override bool OnOk(XmlDocument settings)
		{						
			bool result = false;

			if(InitXmlDoc(settings) == false)
				return false;			
	
			try
			{
				AppendAttribute("Path", Path);
				AppendAttribute("CoreName", CoreName);
				// OnLoad expects the certificate names as attribute values of a child named
				// Certificates, which this block produces between CreateChild and AppendChild.
				CreateChild("Certificates");
				int i = 0; 
				foreach (string key in _certHash.Keys)
				{
					// Deselected entries are skipped without using up a number, so numbering stays
					// consecutive. With A selected, B not and C selected, the output is CERT0 and
					// CERT1 for A and C, in hashtable enumeration order, which is not sorted.
					if((bool)_certHash[key])
					{
						string certName = string.Format("CERT{0}", i);
						AppendAttribute(certName, key);
						i++;
					}
				}
				AppendChild();

				FinalizeXmlDoc();
				result = true;
			}
			catch(Exception)
			{
				result = false;
			}

			return result;
		}

		/// <summary>
		/// This method will load the settings from the xml document.
		/// </summary>
		/// <param name="settings">Xml document containing the nix cfg 
		/// settings to be loaded.</param>
		/// <returns>Returns false if there was an exception thrown, otherwise it returns true.</returns>
		public override bool OnLoad(XmlDocument settings)
		{
			bool result = false;
					
			try
			{			
                // Clearing first makes the loaded certificates replace the current set rather than
                // merge with it; this happens even when the document has no matching element.
                ClearCertificateList();
				XmlNodeList listColl = settings.GetElementsByTagName(tagName);
				foreach(XmlNode cbaNode in listColl)
				{
					XmlAttributeCollection MacAttributes = cbaNode.Attributes;

					XmlNode retNode = MacAttributes.GetNamedItem("Path");
					if(retNode != null)
						Path = retNode.Value;			
					retNode = MacAttributes.GetNamedItem("CoreName");
					if(retNode != null)
						CoreName = retNode.Value;									
					// Only children named Certificates are read and all other children are
					// skipped.
					for(int i = 0; i < cbaNode.ChildNodes.Count; i++)
					{
						if(!cbaNode.ChildNodes[i].Name.Equals("Certificates"))
							continue;
						XmlNode certNode =  cbaNode.ChildNodes[i];
						XmlAttributeCollection CertAttributes = certNode.Attributes;
						// Attribute names are ignored and each value is taken as a certificate
						// name, so the CERT numbering written by OnOk does not matter when
						// loading.
						foreach (XmlNode cert in CertAttributes)
						{
							certNode = cert;
							if (certNode != null)
							{
								// Every loaded certificate is marked selected, and a repeated name
								// just updates the existing entry.
								AddCertificate(certNode.Value, true);
							}
						}
					}						
				}
				result = true;
			}
			catch(Exception)
			{
				result = false;
			}
			return result;
		}						

        /// <summary>
        /// This method will clear the current certificate Hashtable
        /// </summary>
        public void ClearCertificateList()
        {
            _certHash.Clear();
        }
		
		/// <summary>
		/// This method will add the certificate to the hash and set the
		/// value to true or false depending on the value of the addCert parameter.
		/// </summary>
		/// <param name="certName">The name of the certificate to use as a key.</param>
		/// <param name="addCert">A bool that indicates whether or not to add the certificate.</param>
		/// <returns>True if the add (or update if the key already exists)
		/// was successful.</returns>
		public bool AddCertificate(string certName, bool addCert)
		{			
			bool success = false;
			// A null name throws from the hashtable lookup; the empty catch turns that into a
			// false result and leaves the table unchanged.
			try
			{
				// An existing key is updated in place, so the same name never appears twice.
				if(_certHash.Contains(certName))
				{
					_certHash[certName] = addCert;                    
				}
				else
				{
					_certHash.Add(certName, addCert);
				}
				success = true;
			}
			catch(Exception)
			{}

			return success;
		}
	} // class NixCBADataObject
} // namespace ClientConfig
