using System;
using System.Data;
using SolneNix.QuabeRex;
using CyviVia.ManagementSuite.Database;

namespace DorteRen.Database.Common
{
	/// <summary>MetaArchitecture class is a container for an SMP architecture member.  This can then be used by 
	/// the CachedMetaData class which is used to access the Cyvivia database.  This class,
	/// and this type/nature, ensures that the access to the database, is abstracted away from the user.
	/// </summary>
	public abstract class MetaArchitecture : MetaGroup
	{
        public int NextGroupKey
        {
            get { return m_NextGroupKey; }
            set { m_NextGroupKey = value; }
        }
        public int Mode
        {
            get { return m_Mode; }
            set { m_Mode = value; }
        }


        int m_NextGroupKey = ODatabase.NOT_EXIST;
        
        /// <summary>
        /// 0 - Windows Network
        /// 1 - ITSD
        /// </summary>
        int m_Mode = 0;

		public MetaArchitecture()
		{
        }

        public MetaArchitecture(ref CachedMetaDataBase cache, int currentMachine)
        {
            this.Cache = cache;   
        }

        //constructor used for opening existing MetaArchitecture in SMP
        public MetaArchitecture(ref CachedMetaDataBase cache, int currentMachine, DataRow dr)
            : this(ref cache, currentMachine)
        {
            this.Cache = cache;
  
           try {Name = (string)dr["ArchitectureName"];}
            catch {}
            try {ArchitectureKey = (int) dr["ArchitectureKey"];}
            catch {}
            try {NextGroupKey = (int) dr["NextGroupKey"];}
            catch {}
            try {Mode = (int)dr["Mode"];}
            catch {}
        }

        public override MetaGroup GetGroup(string sBNF)
        {
            return GetGroup(sBNF, false);
        }
        public MetaGroup GetGroup(string sBNF, bool bCreate)
        {
            for (int i = 0; i < Children.Count; i++)
            {
                if (sBNF.ToUpper() == ((MetaGroup)Children[i]).Name.ToUpper()) return (MetaGroup)Children[i];
            }

            if (bCreate)
            {
                MetaArchitecture ma = this;
                MetaGroup grp = CreateGroup(ref ma);
                grp.Name = sBNF;
                Children.Add(grp);
                return grp;
            }
            else return null;
        }
        public abstract MetaGroup CreateGroup(ref MetaArchitecture arch);
	}
}
