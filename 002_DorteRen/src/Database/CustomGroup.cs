/*
 * Holds one custom group record. The DataRow constructor copies six columns into fields, reading
 * each in its own try/catch. A missing column or an unconvertible value therefore leaves only that
 * field at its default, and the remaining columns still load. Integer fields start at
 * SolneNix.QuabeRex.QuabeRex.NOT_EXIST and strings start empty; the properties are plain get/set
 * wrappers over these fields.
 */
using System;
using System.Data;

namespace DorteRen.Database
{
    public class CustomGroup
    {
        #region Constructors & Parser
        /// <summary>
        /// Leaves every field at its declared default, so ID, Parent, Type and User read as
        /// NOT_EXIST until set.
        /// </summary>
        public CustomGroup()
        {
        }
        public CustomGroup(DataRow dr)
        {
            try
            {
                // A DBNull id becomes "" through ToString, Convert.ToInt32 rejects that, and the
                // catch leaves ID at NOT_EXIST.
                ID = Convert.ToInt32(dr["CustomGroup_Idn"].ToString());
            }
            catch
            {
            }
            try
            {
                Type = Convert.ToInt32(dr["Type"].ToString());
            }
            catch
            {
            }
            try
            {
                User = Convert.ToInt32(dr["ConsoleUser_Idn"].ToString());
            }
            catch
            {
            }
            try
            {
                // A DBNull user name is stored as an empty string rather than being skipped.
                UserName = dr["UserName"].ToString();
            }
            catch
            {
            }
            try
            {
                Name = dr["Name"].ToString();
            }
            catch
            {
            }
            try
            {
                // A group whose ParentCustomGroup_Idn is DBNull keeps Parent at NOT_EXIST, the
                // same value an unloaded parent has.
                Parent = Convert.ToInt32(dr["ParentCustomGroup_Idn"].ToString());
            }
            catch
            {
            }
        }
        #endregion


        #region Members Declaration
        private string m_Name = "";
        /// <summary>
        /// Shared marker value that callers can compare against to tell whether an id column was
        /// loaded.
        /// </summary>
        private int m_ID = SolneNix.QuabeRex.QuabeRex.NOT_EXIST;
        private int m_Parent = SolneNix.QuabeRex.QuabeRex.NOT_EXIST;
        private int m_Type = SolneNix.QuabeRex.QuabeRex.NOT_EXIST;
        private int m_User = SolneNix.QuabeRex.QuabeRex.NOT_EXIST;
        private string m_UserName = "";
        #endregion

        #region Properties
        public string UserName
        {
            get
            {
                return m_UserName;
            }
            set
            {
                m_UserName = value;
            }
        }
        public int User
        {
            get
            {
                return m_User;
            }
            set
            {
                m_User = value;
            }
        }
        public int Type
        {
            get
            {
                return m_Type;
            }
            set
            {
                m_Type = value;
            }
        }
        public int Parent
        {
            get
            {
                return m_Parent;
            }
            set
            {
                m_Parent = value;
            }
        }
        public int ID
        {
            get
            {
                return m_ID;
            }
            set
            {
                m_ID = value;
            }
        }
        public string Name
        {
            get
            {
                return m_Name;
            }
            set
            {
                m_Name = value;
            }
        }
        #endregion
    }
}
