/*
 * Base of the objects the console keeps in the core database and moves between cores as export
 * files. Export files carry the suite version that wrote them; while CheckIfVersionsMatch is on, a
 * file from another version is not saved.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Xml.Serialization;
using CyviVia.ManagementSuite.Database;

namespace CyviVia.ManagementSuite.Data
{
    public class Exportable
    {
        /// <summary>Process-wide: refuse to save objects exported by another suite version.</summary>
        public static bool CheckIfVersionsMatch = true;

        public static readonly string CurrentVersion = typeof(Exportable).Assembly.GetName().Version.ToString();

        /// <summary>Suite version of the export file the object came from.</summary>
        [XmlAttribute]
        public string Version = CurrentVersion;

        public int ID { get; set; }
        public virtual string Name { get; set; }
        public string Guid { get; set; }
        public int? OwnerID { get; set; }

        /// <summary>Table that holds objects of this type.</summary>
        [XmlIgnore]
        public virtual string TableName { get { return GetType().Name; } }

        [XmlIgnore]
        public virtual string IDColumn { get { return TableName + "_Idn"; } }

        public static Exportable New(Type type)
        {
            return (Exportable)Activator.CreateInstance(type, true);
        }

        /// <summary>Every object of the type stored in the database.</summary>
        public static List<Exportable> EnumerateInDB(Type type)
        {
            List<Exportable> list = new List<Exportable>();
            foreach (DataRow row in DBCache.db.ExecuteDataTableP("select * from " + New(type).TableName).Rows)
            {
                Exportable item = New(type);
                item.LoadFromRow(row);
                list.Add(item);
            }
            return list;
        }

        /// <summary>Fills the object from one row of its table.</summary>
        protected virtual void LoadFromRow(DataRow row)
        {
            ID = Convert.ToInt32(row[IDColumn]);
            if (row.Table.Columns.Contains("Name")) Name = Convert.ToString(row["Name"]);
            if (row.Table.Columns.Contains("Guid")) Guid = Convert.ToString(row["Guid"]);
            DB.FillFromRow(this, row, DBLoadSaveLevel.None);
        }

        /// <summary>
        /// Saves the object; returns its Guid, or an empty string when it was not saved.
        /// </summary>
        public string SaveToDB(bool failIfCoresDontMatch, DBLoadSaveLevel level)
        {
            if (CheckIfVersionsMatch && Version != CurrentVersion)
            {
                RollingLog.Log("{0} '{1}' was exported by version {2}, this is {3}: not saved.", GetType().Name, Name, Version, CurrentVersion);
                return string.Empty;
            }
            bool wasSaving = ExportableSaveState.SavingToDB;
            ExportableSaveState.SavingToDB = true;
            try
            {
                _previousExportable = ID > 0 ? LoadFromDB(GetType(), ID) : (!string.IsNullOrEmpty(Guid) && DB.ColumnMembers(GetType()).GetEnumerator().MoveNext() ? LoadFromDB(GetType(), Guid) : null);
                if (_previousExportable != null)
                {
                    ID = _previousExportable.ID;
                    Revision = _previousExportable.Revision;
                }
                if (string.IsNullOrEmpty(Guid))
                    Guid = System.Guid.NewGuid().ToString();
                if (string.IsNullOrEmpty(LastSavedBy))
                    LastSavedBy = CurrentUserName;
                BeforeSave(level);
                OnSaveToDB(failIfCoresDontMatch, level);
            }
            catch (System.Data.Common.DbException e) when (NameInUse())
            {
                RollingLog.Log("{0} '{1}' not saved, the name is in use: {2}", GetType().Name, Name, e.Message);
                return string.Empty;
            }
            finally
            {
                ExportableSaveState.SavingToDB = wasSaving;
            }
            return Guid ?? string.Empty;
        }

        /// <summary>True when another row of the table holds the object's name (a save that broke a unique name fails as not saved).</summary>
        private bool NameInUse()
        {
            return DBCache.db.ExecuteScalarP("select count(*) from " + TableName + " where Name = ? and " + IDColumn + " <> ?", Name, ID) > 0;
        }

        public string SaveToDB()
        {
            return SaveToDB(false, DBLoadSaveLevel.All);
        }

        public string SaveToDB(DBLoadSaveLevel level)
        {
            return SaveToDB(false, level);
        }

        /// <summary>
        /// Writes the object's rows. Types with [EColumn] members get their row written here; other
        /// stored types supply their own.
        /// </summary>
        protected virtual void OnSaveToDB(bool failIfCoresDontMatch, DBLoadSaveLevel whatToSave)
        {
            if (DB.ColumnMembers(GetType()).GetEnumerator().MoveNext())
                DB.SaveRow(this);
        }

        /// <summary>The row as it was before this save (null for a new object).</summary>
        [XmlIgnore]
        protected Exportable _previousExportable;

        [XmlIgnore]
        public int Revision { get; set; }

        /// <summary>The console user saving; written to LastSavedBy.</summary>
        public static string CurrentUserName = Environment.UserName;

        /// <summary>True when saves go through the core's web service rather than the database.</summary>
        public static bool SaveViaWebService = false;

        public string LastSavedBy { get; set; }

        /// <summary>When the row was last written (read from the LastSavedDate column).</summary>
        [XmlIgnore]
        public DateTime LastSavedDate { get; set; }

        /// <summary>Suite version the object was last saved with.</summary>
        [XmlIgnore]
        public string ActualVersion { get { return CurrentVersion; } }

        [XmlIgnore]
        public string ClassName { get { return GetType().FullName; } }

        [XmlIgnore]
        public virtual string ClassNameLocalized { get { return GetType().Name; } }

        [XmlIgnore]
        public string ClassNameShort { get { return GetType().Name; } }

        /// <summary>Type name written into export files.</summary>
        [XmlIgnore]
        public string __UserTypeForExporting { get { return GetType().FullName; } set { } }

        /// <summary>Guid written into export files.</summary>
        [XmlIgnore]
        public string __GuidForExporting { get { return Guid; } set { Guid = value; } }
        public string RemoteConsole { get; set; }
        public string Notes { get; set; }

        /// <summary>Owner id as text ("1" is the public owner, also used when there is no owner).</summary>
        [XmlIgnore]
        public string OwnerShort { get { return OwnerID.HasValue ? OwnerID.Value.ToString() : "1"; } }

        [XmlIgnore]
        public string Owner { get { return OwnerID.HasValue && OwnerID.Value != 1 ? OwnerID.Value.ToString() : "Public"; } }

        /// <summary>The object can only be saved at the core, not at a remote console.</summary>
        [XmlIgnore]
        public bool MustSaveAtCore { get; set; }

        [XmlIgnore]
        public virtual GroupMemberType GroupMemberType { get { return GroupMemberType.None; } }

        /// <summary>Start of the select that loads objects of this type; the table has the alias e.</summary>
        [XmlIgnore]
        public virtual string SelectPrefix { get { return "SELECT e.* FROM " + TableName + " e "; } }

        /// <summary>Extra condition, starting with AND, for enumerating objects of this type.</summary>
        [XmlIgnore]
        public virtual string And_EnumerateFilter { get { return ""; } }

        protected virtual void BeforeSave(DBLoadSaveLevel whatToSave)
        {
        }

        public virtual void BeforeExport()
        {
        }

        /// <summary>An object already in the database that this one duplicates, or null.</summary>
        public virtual Exportable FindDuplicate()
        {
            return null;
        }

        /// <summary>Called after imported guids were remapped to this core's guids.</summary>
        protected virtual void OnHandleRemappedChildGuids()
        {
        }

        public void DeleteFromDB()
        {
            OnDeleteFromDB();
        }

        public virtual void OnDeleteFromDB()
        {
            if (ID > 0)
                DBCache.db.ExecuteNonQueryP("delete from " + TableName + " where " + IDColumn + " = ?", ID);
        }

        public List<Exportable> EnumerateInDB(DBLoadSaveLevel level)
        {
            return LoadFromDBWithSQL(GetType(), SelectPrefix + "WHERE 1 = 1 " + And_EnumerateFilter);
        }

        public static Exportable LoadFromDB(Type type, int id)
        {
            Exportable sample = New(type);
            return First(LoadFromDBWithSQL(type, sample.SelectPrefix + "WHERE e." + sample.IDColumn + " = ?", id));
        }

        /// <summary>The object with the id; the level says how much of what it references is loaded with it.</summary>
        public static Exportable LoadFromDB(Type type, DBLoadSaveLevel level, int id)
        {
            return LoadFromDB(type, id);
        }

        public static Exportable LoadFromDB(Type type, string guid)
        {
            return First(LoadFromDBByColumn(type, "Guid", guid));
        }

        public static List<Exportable> LoadFromDBByColumn(Type type, string column, object value)
        {
            return LoadFromDBWithSQL(type, New(type).SelectPrefix + "WHERE e." + column + " = ?", value);
        }

        public static List<Exportable> LoadFromDBByFilter(Type type, DBLoadSaveLevel level, string filter, params object[] parameters)
        {
            return LoadFromDBWithSQL(type, New(type).SelectPrefix + "WHERE " + filter, parameters);
        }

        public static List<Exportable> LoadFromDBWithSQL(Type type, string sql, params object[] parameters)
        {
            List<Exportable> list = new List<Exportable>();
            foreach (DataRow row in DBCache.db.ExecuteDataTableP(sql, parameters).Rows)
            {
                Exportable item = New(type);
                DB.FillFromRow(item, row, DBLoadSaveLevel.None);
                list.Add(item);
            }
            return list;
        }

        private static Exportable First(List<Exportable> list)
        {
            return list.Count > 0 ? list[0] : null;
        }
    }
}
