/*
 * Holds two groups of tests against the management suite's database layer. LicenseManagerTests
 * checks that each Data Analytics authorization query on a new LicenseManager returns false, and
 * the quantity query returns zero, for three version strings. DalWrapperTests builds fresh
 * metadata for each test in the configured database. That metadata is a child object under the
 * root Computer object, a Name attribute mapped to Computer.DeviceName, and an Owner attribute
 * stored in UNMODELEDDATA, plus two computers with an owner value on the first. It then checks the
 * SQL that DalWrapper generates, its parsing helpers and device deletion. Dispose deletes those
 * rows again.
 */
using System;
using System.Data;
using CyviVia.ManagementSuite.Database;
using SolneNix.QuabeRex;
using Xunit;

public class LicenseManagerTests
{
    [Fact] // The host's licence manager, as CyviViaKeyCache asks it
    public void RefusesEveryDataAnalyticsProduct()
    {
        ILicenseManager lm = new LicenseManager();
        foreach (string version in new[] { "11.0", "10.0", "9.60" })
        {
            Assert.False(lm.DataAnalyticsAssetControlIsAuthorized(version));
            Assert.False(lm.DataAnalyticsDataTranslationServicesIsAuthorized(version));
            Assert.False(lm.DataAnalyticsDatabaseDoctorIsAuthorized(version));
            Assert.False(lm.DataAnalyticsDiscoveryServicesIsAuthorized(version));
            Assert.False(lm.DataAnalyticsExecutiveReportPackIsAuthorized(version));
            Assert.False(lm.DataAnalyticsRapidDeploymentIsAuthorized(version));
            Assert.False(lm.DataAnalyticsSoftwareStoreIsAuthorized(version));
            Assert.Equal(0, lm.DataAnalyticsQuantityAuthorized(version));
        }
    }
}

// Works on the started PostgreSQL database (scripts/db.sh start): metadata rows for a Computer
// attribute (a Computer column) and an unmodeled one (UNMODELEDDATA) under a child object.
public class DalWrapperTests : IDisposable
{
    /// <summary>
    /// First eight hex digits of a new GUID. Every name this instance creates ends in it, so its
    /// rows can be told apart from other runs and deleted by suffix.
    /// </summary>
    readonly string _tag = Guid.NewGuid().ToString("N").Substring(0, 8);
    readonly Database _db = new Database(Database.ConfiguredConnectionString);
    /// <summary>
    /// _rootObj and _rootRel stay -1 when a root Computer relation already existed. Dispose then
    /// passes -1 into its IN lists, which matches no row, so a pre-existing root is left alone.
    /// </summary>
    readonly int _pc1, _pc2, _childRel, _nameAttr, _ownerAttr, _rootObj = -1, _rootRel = -1;
    readonly string _name, _owner;

    public DalWrapperTests()
    {
        // PARENTREL_IDN = 0 marks a top-level relation; the object definition is compared in upper
        // case against COMPUTER.
        DataRow root = _db.ExecuteRowP("SELECT R.METAOBJRELATIONS_IDN FROM METAOBJRELATIONS R, METAOBJECTS O WHERE R.METAOBJECTS_IDN = O.METAOBJECTS_IDN AND R.PARENTREL_IDN = 0 AND UPPER(O.DEF) = 'COMPUTER'");
        int rootRel;
        if (root != null)
            rootRel = Convert.ToInt32(root[0]);
        else
        {
            _rootObj = AddObject("Computer");
            rootRel = _rootRel = AddRelation(0, _rootObj);
        }
        // The child object is named "Custom <tag>" and hangs under the root relation, whichever
        // way that relation was obtained.
        _childRel = AddRelation(rootRel, AddObject("Custom " + _tag));
        // Attribute paths quote names that contain spaces; with tag 1a2b3c4d this is
        // Computer."Name 1a2b3c4d", and _owner adds the child object between root and attribute.
        _name = "Computer.\"Name " + _tag + "\"";
        _owner = "Computer.\"Custom " + _tag + "\".\"Owner " + _tag + "\"";
        // Name maps to the DeviceName column of the Computer table itself, so its values come from
        // the computer rows.
        _nameAttr = AddAttribute("Name " + _tag, "DeviceName", rootRel, "Computer");
        // Owner lives in the DATASTRING column of UNMODELEDDATA, keyed by computer and attribute
        // relation rather than in a Computer column.
        _ownerAttr = AddAttribute("Owner " + _tag, "DATASTRING", _childRel, "UNMODELEDDATA");

        _pc1 = AddComputer("pc1-" + _tag);
        _pc2 = AddComputer("pc2-" + _tag);
        // Only pc1 gets an owner value; pc2 has none, which the NOT EXISTS test depends on.
        _db.ExecuteNonQueryP("INSERT INTO UNMODELEDDATA (COMPUTER_IDN, METAOBJATTRRELATIONS_IDN, DATASTRING) VALUES (?, ?, ?)", _pc1, _ownerAttr, "alice");
    }

    // ExecuteScalarP(sql, int) would take the int as the default value: pass the parameter in an array.
    int Scalar(string sql, object value)
    {
        return _db.ExecuteScalarP(sql, new object[] { value });
    }

    int AddObject(string name)
    {
        _db.ExecuteNonQueryP("INSERT INTO METAOBJECTS (OBJECTNAME, OBJTYPE, INVDATA, RELTBL, TBLRESET, DEF, ENU) VALUES (?, 0, 1, 0, 0, ?, ?)", name, name, name);
        // The new ID is read back as the largest ID with that DEF; the tagged name keeps the match
        // to this row.
        return Scalar("SELECT MAX(METAOBJECTS_IDN) FROM METAOBJECTS WHERE DEF = ?", name);
    }

    int AddRelation(int parent, int obj)
    {
        _db.ExecuteNonQueryP("INSERT INTO METAOBJRELATIONS (PARENTREL_IDN, METAOBJECTS_IDN) VALUES (?, ?)", parent, obj);
        return Scalar("SELECT MAX(METAOBJRELATIONS_IDN) FROM METAOBJRELATIONS WHERE METAOBJECTS_IDN = ?", obj);
    }

    int AddAttribute(string def, string column, int rel, string table)
    {
        // ATTRNAME carries the table column and DEF the attribute's display name; ENU repeats the
        // display name.
        _db.ExecuteNonQueryP("INSERT INTO METAATTRIBUTES (ATTRNAME, LENGTH, DEF, ENU) VALUES (?, 255, ?, ?)", column, def, def);
        int attr = Scalar("SELECT MAX(METAATTRIBUTES_IDN) FROM METAATTRIBUTES WHERE DEF = ?", def);
        // Link row tying the attribute to an object relation and the table that stores its values.
        // Its ID, not the attribute's own ID, is what the tests and UNMODELEDDATA use.
        _db.ExecuteNonQueryP("INSERT INTO METAOBJATTRRELATIONS (METAATTRIBUTES_IDN, METAOBJRELATIONS_IDN, TABLENAME, PARENTTABLE) VALUES (?, ?, ?, '')", attr, rel, table);
        return Scalar("SELECT MAX(METAOBJATTRRELATIONS_IDN) FROM METAOBJATTRRELATIONS WHERE METAATTRIBUTES_IDN = ?", attr);
    }

    int AddComputer(string name)
    {
        _db.ExecuteNonQueryP("INSERT INTO Computer (DeviceName, DeviceId) VALUES (?, ?)", name, name);
        return Scalar("SELECT MAX(Computer_Idn) FROM Computer WHERE DeviceName = ?", name);
    }

    /// <summary>
    /// The order matters. Attributes and objects are deleted through subselects on the link and
    /// relation rows, so those rows must still exist at that point. They are deleted afterwards.
    /// </summary>
    public void Dispose()
    {
        _db.ExecuteNonQueryP("DELETE FROM UNMODELEDDATA WHERE METAOBJATTRRELATIONS_IDN = ?", _ownerAttr);
        // Removes both computers by their shared "-<tag>" suffix.
        _db.ExecuteNonQueryP("DELETE FROM Computer WHERE DeviceName LIKE ?", "%-" + _tag);
        _db.ExecuteNonQueryP("DELETE FROM METAATTRIBUTES WHERE METAATTRIBUTES_IDN IN (SELECT METAATTRIBUTES_IDN FROM METAOBJATTRRELATIONS WHERE METAOBJATTRRELATIONS_IDN IN (?, ?))", _nameAttr, _ownerAttr);
        _db.ExecuteNonQueryP("DELETE FROM METAOBJATTRRELATIONS WHERE METAOBJATTRRELATIONS_IDN IN (?, ?)", _nameAttr, _ownerAttr);
        // _rootRel is -1 unless this instance created the root, so an existing Computer object
        // survives.
        _db.ExecuteNonQueryP("DELETE FROM METAOBJECTS WHERE METAOBJECTS_IDN IN (SELECT METAOBJECTS_IDN FROM METAOBJRELATIONS WHERE METAOBJRELATIONS_IDN IN (?, ?))", _childRel, _rootRel);
        _db.ExecuteNonQueryP("DELETE FROM METAOBJRELATIONS WHERE METAOBJRELATIONS_IDN IN (?, ?)", _childRel, _rootRel);
    }

    /// <summary>
    /// GetSQL only returns text; the test executes it itself so the resulting rows can be checked
    /// directly.
    /// </summary>
    DataTable Run(string filter, params string[] display)
    {
        DalWrapper dw = DalWrapper.BuildDalWrapper(_db.ConnectionString);
        string sql = dw.GetSQL(_db.ConnectionString, filter, new[] { _name }, null, display, 0);
        return _db.ExecuteDataTableP(sql);
    }

    [Fact] // GetComputerListWhere's SQL, by metadata, for a query on an unmodeled attribute
    public void SelectsTheComputersTheFilterNames()
    {
        // Filter literals are double-quoted. The LIKE "%-<tag>" clause restricts the result to
        // this instance's computers, and only pc1 has the owner value, so exactly one row comes
        // back, with columns in display order: name, owner, ID.
        DataTable dt = Run(_owner + " = \"alice\" AND " + _name + " LIKE \"%-" + _tag + "\"", _name, _owner, "Computer.ID");

        Assert.Equal(1, dt.Rows.Count);
        // Compared after Trim, so trailing padding in the name column does not fail the test.
        Assert.Equal("pc1-" + _tag, dt.Rows[0][0].ToString().Trim());
        Assert.Equal("alice", dt.Rows[0][1].ToString());
        Assert.Equal(_pc1, Convert.ToInt32(dt.Rows[0][2]));
    }

    [Fact] // the column, table and alias that GetComputerData / GetDuplicateComputerList read back
    public void ParsesColumnTableAndAliasOutOfItsSql()
    {
        DalWrapper dw = DalWrapper.BuildDalWrapper(_db.ConnectionString);
        string sql = dw.GetSQL(_db.ConnectionString, "", null, null, new[] { _name, _owner }, 0);
        string col = "", table = "";

        // Index 1 is the second display path, the owner, whose value comes from
        // UNMODELEDDATA.DATASTRING.
        dw.ParseSQLForColAndTable(sql, 1, ref col, ref table);
        Assert.Equal("DATASTRING", col, true);
        Assert.Equal("UNMODELEDDATA", table, true);
        // Index 0 is the name path. This call overwrites col and table, so table now holds the
        // Computer table used for the alias lookup.
        dw.ParseSQLForColAndTable(sql, 0, ref col, ref table);
        Assert.Equal("DeviceName", col, true);
        Assert.Equal("A0", dw.GetAlias(sql, table));
    }

    [Fact] // NOT EXISTS on a child table becomes NOT IN (subselect): computers without the value
    public void NotExistsKeepsTheComputersWithoutTheValue()
    {
        // Of the two tagged computers only pc2 lacks an owner row, so it is the single result.
        DataTable dt = Run(_owner + " NOT EXISTS AND " + _name + " LIKE \"%-" + _tag + "\"", _name);

        Assert.Equal(1, dt.Rows.Count);
        Assert.Equal("pc2-" + _tag, dt.Rows[0][0].ToString().Trim());
    }

    [Fact] // SingleDatabase.DeleteDevice hands the device to the data-access layer
    public void DeleteDevicesRemovesTheComputerAndItsRows()
    {
        // The ID list travels as an object holding an object array and is passed by ref, as
        // DeleteDevices takes it.
        object ids = new object[] { _pc1 };
        _db.IDal.DeleteDevices(_db.ConnectionString, ref ids);

        Assert.Equal(0, Scalar("SELECT COUNT(*) FROM Computer WHERE Computer_Idn = ?", _pc1));
        // Deleting the computer must also remove its unmodeled rows.
        Assert.Equal(0, Scalar("SELECT COUNT(*) FROM UNMODELEDDATA WHERE COMPUTER_IDN = ?", _pc1));
        // pc2 still existing shows the deletion was limited to the listed ID.
        Assert.Equal(1, Scalar("SELECT COUNT(*) FROM Computer WHERE Computer_Idn = ?", _pc2));
    }

    [Fact]
    public void AnUnknownAttributeIsRefused()
    {
        DalWrapper dw = DalWrapper.BuildDalWrapper(_db.ConnectionString);
        // A display path with no matching metadata makes GetSQL throw ArgumentException rather
        // than produce SQL.
        Assert.Throws<ArgumentException>(() => dw.GetSQL(_db.ConnectionString, "", null, null, new[] { "Computer.\"No such " + _tag + "\"" }, 0));
    }
}
