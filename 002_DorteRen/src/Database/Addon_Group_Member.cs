/*
 * Addon_Group_Member links a group id to a config id with a run order, filled from a DataRow or
 * from a Member XML element. In the XML the config is stored by name. The writing BuildXml turns
 * the id into a name with db.GetConfig, and the reading BuildXml resolves the name back to an id,
 * refusing members whose config cannot be found.
 */
using System;
using System.Data;
using System.Windows.Forms;
using System.Xml;
using SolneNix.QuabeRex;

namespace DorteRen.Database
{
	/// <summary>
	/// Addon Group Member class
	/// </summary>
	public class Addon_Group_Member
	{
		#region Local Variables
		/// <summary>
		/// These names are static fields rather than constants, so code elsewhere can reassign them
		/// at run time.
		/// </summary>
		public static string GM_IDN		= "MP_AddOn_Groups_Members_Idn";
		public static string GROUPS_IDN	= "MP_AddOn_Groups_Idn";
		public static string CONFIG_IDN	= "MP_AddOn_Config_Idn";
		public static string GM_TABLE	= "MP_AddOn_Groups_Members";
		public static string RUNORDER	= "GroupRunOrder";
        public const string MEMBER = "Member";
        public const string RUNORDERTEXT = "RunOrder";
        public const string CONFIG = "Config";


		/// <summary>
		/// A run order never set from a row or from XML stays at NOT_EXIST.
		/// </summary>
		private int	m_Idn		= QuabeRex.NOT_EXIST;
		private int	m_Group		= QuabeRex.NOT_EXIST;
		private int	m_Config	= QuabeRex.NOT_EXIST;
		private int	m_RunOrder	= QuabeRex.NOT_EXIST;
		#endregion

		#region Public Properties
        public int Idn
        {
            set
            {
                m_Idn = value;
            }
            get
            {
                return m_Idn;
            }
        }
        public int Group
        {
            set
            {
                m_Group = value;
            }
            get
            {
                return m_Group;
            }
        }
        public int Config
        {
            set
            {
                m_Config = value;
            }
            get
            {
                return m_Config;
            }
        }
        public int RunOrder
        {
            set
            {
                m_RunOrder = value;
            }
            get
            {
                return m_RunOrder;
            }
        }
        #endregion

        #region Constructors
        public Addon_Group_Member()
		{
		}

		/// <summary>
		/// Each column is read separately, so a bad or missing column leaves only that field at
		/// NOT_EXIST.
		/// </summary>
		public Addon_Group_Member(DataRow dr)
		{
			try
			{
				Idn			= Convert.ToInt32(dr[GM_IDN].ToString());
			}
			catch	{};

			try
			{
				Group		= Convert.ToInt32(dr[GROUPS_IDN].ToString());
			}
			catch	{};

			
			try
			{
				Config		= Convert.ToInt32(dr[CONFIG_IDN].ToString());
			}
			catch	{};

			try
			{
				RunOrder	= Convert.ToInt32(dr[RUNORDER].ToString());
			}
			catch	{};
		}
        #endregion
        #region Public Methods
        /// <summary>
        /// The Config attribute is omitted when the config id no longer resolves, and the reading
        /// BuildXml then rejects that member on reload.
        /// </summary>
        public XmlElement BuildXml(AddonDatabase db, XmlElement el)
        {
            el.SetAttribute(RUNORDERTEXT, RunOrder.ToString());
            ADDON_CONFIG sac = db.GetConfig(Config);
            if (sac != null)
                el.SetAttribute(CONFIG, sac.Name);
            return el;
        }

        /// <summary>
        /// Returns true only when the Config attribute names an existing config. A missing or
        /// non-numeric RunOrder is tolerated and leaves the previous value.
        /// </summary>
        public bool BuildXml(AddonDatabase db, XmlNode nod)
        {

            try
            {
                RunOrder = Convert.ToInt32(nod.Attributes[RUNORDERTEXT].Value);
            }
            catch
            {
            }


            try
            {
                string sname = nod.Attributes[CONFIG].Value;
                ADDON_CONFIG sac = db.GetConfig(sname);
                if (sac != null)
                    Config = sac.ID;
                else
                    return false;
            }
            catch
            {
                return false;
            }
            return true;
        }
        #endregion
	}
}
