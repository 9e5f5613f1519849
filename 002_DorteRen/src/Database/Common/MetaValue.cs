/*
 * Pairs an integer key with a string value as a cache item; the parameterless constructor gives
 * key 0 and an empty value.
 */
using SolneNix.QuabeRex;
using CyviVia.ManagementSuite.Database;

namespace DorteRen.Database.Common
{
	public class MetaValue : CacheItemBase
	{
		int m_Key= 0;
		string m_Value= "";

		public int Key
        {
            get { return m_Key; }
            set { m_Key = value; }
        }
		public string Value
        {
            get { return m_Value; }
            set { m_Value = value; }
        }

	
        public MetaValue()
        {
            m_Key = 0;
            m_Value = ""; 
        }

        /// <summary>
        /// The value is stored as given, so a null sValue stays null.
        /// </summary>
        public MetaValue(int iKey, string sValue)
		{
			m_Key = iKey;
			m_Value = sValue;
        }
    }
}
