/*
 * One report of a report definition (see XMLReport): its type, titles, the fields and column headers of its
 * SQL, sort/group, the options its option form shows, and the plug-in (DLLName/DLLClass) that computes it.
 */
using System;
using System.Collections.Generic;
using System.Xml;

namespace SolneNix.Utility
{
    /// <summary>
    /// Every setting is a public field with a default. The XmlElement constructor fills them, and
    /// ToXml writes them back in a form that constructor reads. Add, AddField, AddColumnHeader and
    /// AddFT grow the repeated settings one value at a time.
    /// </summary>
    public class Report
    {
        /// <summary>
        /// RPT_GRAPH shares GRAPH's value 3, so CROSSTABULATION is 4 and QUERY is 5. A GRAPH report
        /// may be written out under either name, and both parse back to 3.
        /// </summary>
        public enum TYPE { TEXT = 0, SUMMARY, DETAIL, GRAPH, RPT_GRAPH = GRAPH, CROSSTABULATION, QUERY }

        public TYPE Type = TYPE.DETAIL;
        public string PageTitle = "";
        public string ReportTitle = "";
        public string SubTitle = "";
        public string Information = "";
        public string Logo = "";
        public string Where = "";
        /// <summary>
        /// Stays null rather than empty when a definition has no fields, so readers check for null,
        /// as FieldAsString does.
        /// </summary>
        public FieldElement[] Field;
        public List<ColumnElement> ColumnHdr = new List<ColumnElement>();
        public string[] Sort;
        public string[] Group;
        public string[] FieldMod;
        /// <summary>The CSS class of each column (query reports) and the messages shown under a row.</summary>
        public string[] Format;
        public string[] Message1;
        public string[] Message2;
        /// <summary>The column masks of a NoDAL report: [0, i] display mask, [1, i] type (INT, DATE, DATETIME or text).</summary>
        public string[,] FieldTypes;
        /// <summary>
        /// The XmlElement constructor always stores an array here, empty when there are no Detail
        /// children.
        /// </summary>
        public Report[] Detail = new Report[0];
        /// <summary>
        /// Null rather than empty when there are no PickAttr children.
        /// </summary>
        public ReportPickAttr[] PickAttrs;
        public ManagerElement Manager;
        public string DLLName = "";
        public string DLLClass = "";
        public string ReportRunFile = "mp_report_run.aspx";
        public string LSIAttrib = "";
        public string LSITable = "";
        public string LSIColumn = "";
        public bool IncNotExists;
        public bool ReportPicker3;
        public string DeleteCol = "";
        public string StartDate = "";
        public string EndDate = "";
        public string SortAttribute = "";
        public string NumberAttribute = "";
        /// <summary>
        /// The defaults "&gt;" and 30 remain when the definition leaves NumberOperation empty or
        /// gives no whole-number NumberValue.
        /// </summary>
        public string NumberOperation = ">";
        public int NumberValue = 30;
        public string ShowComputer = "";
        public string ShowComputerText = "";
        public bool ShowDate;
        public bool ShowDepart = true;
        public bool ShowNumber;
        public bool ShowProduct;
        public bool ShowSpecialSort;
        public bool ShowTotals = true;
        public bool DisplayTotals = true;
        public bool AddTotals;
        public bool NoDAL;
        public bool NoBUAdd;
        public bool IsERP;
        public bool OneComputer;
        public bool Query;
        public int BreakSort;
        public int MasterChildCount = 1;
        /// <summary>The hourly rate of an administrator's time (ROI report).</summary>
        public string HourlyRate = "0";
        public DorteRen.Utility.LDPRODUCT LDProduct = DorteRen.Utility.LDPRODUCT.All;
        /// <summary>Query (matrix) reports: rows and columns of console queries, pivoted by row or by scope column.</summary>
        public enum PivotType { NONE = 0, ROW, COLUMN }
        public PivotType Pivot_Type = PivotType.NONE;
        public string PivotColumn = "";
        public List<ColumnElement> ColumnElements = new List<ColumnElement>();
        public List<RowElement> RowElements = new List<RowElement>();
        /// <summary>The script run on each field's value (one per field) or on every field of the row.</summary>
        public string[] Script;
        public string RowScript = "";
        public string CoreNames = "";
        /// <summary>Device summary: the attribute whose value stands for the device, and whether &lt;REPLACE&gt; in the SQL takes it.</summary>
        public string SummaryAttribute = "";
        public bool SummaryReplace;

        public Report() { }

        /// <summary>
        /// Each scalar setting is read through Text, so it may be an attribute or a child element.
        /// Bool, int and enum settings keep their initial values when absent. Plain strings become
        /// "", except ReportRunFile, NumberOperation and HourlyRate, which keep their defaults.
        /// </summary>
        public Report(XmlElement e)
        {
            // An absent or unparsable type gives DETAIL. Names match without case, and a number
            // such as "2" also parses, giving DETAIL.
            Type = Enum<TYPE>(Text(e, "Type"), TYPE.DETAIL);
            PageTitle = Text(e, "PageTitle");
            ReportTitle = Text(e, "ReportTitle");
            SubTitle = Text(e, "SubTitle");
            // A report that has only a ReportTitle uses it as its page title too.
            if (PageTitle.Length == 0) PageTitle = ReportTitle;
            Information = Text(e, "Information");
            Logo = Text(e, "Logo");
            Where = Text(e, "Where");
            DLLName = Text(e, "DLLName");
            DLLClass = Text(e, "DLLClass");
            string s = Text(e, "ReportRunFile");
            if (s.Length > 0) ReportRunFile = s;
            LSIAttrib = Text(e, "LSIAttrib");
            LSITable = Text(e, "LSITable");
            LSIColumn = Text(e, "LSIColumn");
            // Absent settings keep the field's initial value; any present text other than true,
            // yes or 1 (any case, trimmed) sets the flag false.
            IncNotExists = Bool(Text(e, "IncNotExists"), IncNotExists);
            ReportPicker3 = Bool(Text(e, "ReportPicker3"), ReportPicker3);
            DeleteCol = Text(e, "DeleteCol");
            StartDate = Text(e, "StartDate");
            EndDate = Text(e, "EndDate");
            SortAttribute = Text(e, "SortAttribute");
            NumberAttribute = Text(e, "NumberAttribute");
            s = Text(e, "NumberOperation");
            if (s.Length > 0) NumberOperation = s;
            // A NumberValue such as "abc" or "30.5" fails int parsing and leaves 30.
            NumberValue = Int(Text(e, "NumberValue"), NumberValue);
            ShowComputer = Text(e, "ShowComputer");
            ShowComputerText = Text(e, "ShowComputerText");
            ShowDate = Bool(Text(e, "ShowDate"), ShowDate);
            // ShowDepart starts true: left out, it stays true, while "no", "false" or even "2"
            // sets it false.
            ShowDepart = Bool(Text(e, "ShowDepart"), ShowDepart);
            ShowNumber = Bool(Text(e, "ShowNumber"), ShowNumber);
            ShowProduct = Bool(Text(e, "ShowProduct"), ShowProduct);
            ShowSpecialSort = Bool(Text(e, "ShowSpecialSort"), ShowSpecialSort);
            ShowTotals = Bool(Text(e, "ShowTotals"), ShowTotals);
            DisplayTotals = Bool(Text(e, "DisplayTotals"), DisplayTotals);
            AddTotals = Bool(Text(e, "AddTotals"), AddTotals);
            NoDAL = Bool(Text(e, "NoDAL"), NoDAL);
            NoBUAdd = Bool(Text(e, "NoBUAdd"), NoBUAdd);
            IsERP = Bool(Text(e, "IsERP"), IsERP);
            OneComputer = Bool(Text(e, "OneComputer"), OneComputer);
            Query = Bool(Text(e, "Query"), Query);
            BreakSort = Int(Text(e, "BreakSort"), BreakSort);
            MasterChildCount = Int(Text(e, "MasterChildCount"), MasterChildCount);
            s = Text(e, "HourlyRate");
            if (s.Length > 0) HourlyRate = s;
            // Both All and ALL name 0, so either spelling, in any case, gives the same product.
            LDProduct = Enum<DorteRen.Utility.LDPRODUCT>(Text(e, "LDProduct"), LDProduct);
            Pivot_Type = Enum<PivotType>(Text(e, "PivotType"), Pivot_Type);
            PivotColumn = Text(e, "PivotColumn");
            // Column and Row children fill ColumnElements and RowElements in document order.
            foreach (XmlElement c in Children(e, "Column"))
                ColumnElements.Add(new ColumnElement(c));
            foreach (XmlElement r in Children(e, "Row"))
                RowElements.Add(new RowElement(r));
            Script = Texts(e, "Script");
            RowScript = Text(e, "RowScript");
            CoreNames = Text(e, "CoreNames");
            SummaryAttribute = Text(e, "SummaryAttribute");
            SummaryReplace = Bool(Text(e, "SummaryReplace"), SummaryReplace);

            var fields = new List<FieldElement>();
            foreach (XmlElement f in Children(e, "Field"))
                fields.Add(new FieldElement(f));
            // As with the other repeated settings, having no Field children leaves null, not an
            // empty array.
            Field = fields.Count > 0 ? fields.ToArray() : null;
            foreach (XmlElement c in Children(e, "ColumnHdr"))
                ColumnHdr.Add(new ColumnElement(c.InnerText) { Css = c.GetAttribute("Css"), Query = c.GetAttribute("Query") });
            Sort = Texts(e, "Sort");
            Group = Texts(e, "Group");
            FieldMod = Texts(e, "FieldMod");
            Format = Texts(e, "Format");
            Message1 = Texts(e, "Message1");
            Message2 = Texts(e, "Message2");
            // Each FieldType child adds one column: its Mask goes to row 0 and its Type,
            // upper-cased, to row 1. Two children typed "int" and "date" give FieldTypes[1,0] =
            // "INT" and FieldTypes[1,1] = "DATE".
            var types = new List<XmlElement>(Children(e, "FieldType"));
            if (types.Count > 0)
            {
                FieldTypes = new string[2, types.Count];
                for (int i = 0; i < types.Count; i++)
                {
                    FieldTypes[0, i] = Text(types[i], "Mask");
                    FieldTypes[1, i] = Text(types[i], "Type").ToUpperInvariant();
                }
            }
            var details = new List<Report>();
            foreach (XmlElement d in Children(e, "Detail"))
                details.Add(new Report(d));
            Detail = details.ToArray();
            var picks = new List<ReportPickAttr>();
            foreach (XmlElement p in Children(e, "PickAttr"))
                picks.Add(new ReportPickAttr(Text(p, "Attribute"), Text(p, "DisplayName")));
            PickAttrs = picks.Count > 0 ? picks.ToArray() : null;
            // With several Manager children the last one wins; with none, Manager stays null.
            foreach (XmlElement m in Children(e, "Manager"))
                Manager = new ManagerElement { Parent = Text(m, "Parent"), Child = Text(m, "Child"), Display = Text(m, "Display") };
        }

        /// <summary>The field values joined with commas.</summary>
        public string FieldAsString
        {
            get
            {
                // No fields gives ""; fields "a.b" and "c" give "a.b,c", joined without quoting.
                if (Field == null) return "";
                var l = new List<string>();
                foreach (FieldElement f in Field) l.Add(f.Value);
                return string.Join(",", l.ToArray());
            }
        }

        /// <summary>Adds a value of a repeated setting: FIELD, COLUMNHDR, SORT, GROUP, FORMAT, MESSAGE1 or MESSAGE2.</summary>
        public void Add(string sKind, string sValue)
        {
            // The kind matches without case. An unknown kind throws an ArgumentException naming
            // it, and a null kind throws before the switch is reached.
            switch (sKind.ToUpperInvariant())
            {
                // Each value grows its array by one through Append, so a null array becomes a
                // one-element array.
                case "FIELD": Field = Append(Field, new FieldElement { Value = sValue }); break;
                case "COLUMNHDR": AddColumnHeader(sValue, ""); break;
                case "SORT": Sort = Append(Sort, sValue); break;
                case "GROUP": Group = Append(Group, sValue); break;
                case "FORMAT": Format = Append(Format, sValue); break;
                case "MESSAGE1": Message1 = Append(Message1, sValue); break;
                case "MESSAGE2": Message2 = Append(Message2, sValue); break;
                default: throw new ArgumentException("Unknown report setting " + sKind);
            }
        }

        /// <summary>Adds a field: its attribute path and control type (the sizes are the console's layout hints).</summary>
        public void AddField(string sName, string sValue, string sControlType, int iWidth, int iHeight, int iAlign, int iMax, int iDisplay)
        {
            // A null control type is stored as "" because ToXml reads ControlType.Length.
            Field = Append(Field, new FieldElement { Value = sValue, ControlType = sControlType ?? "" });
        }

        public void AddColumnHeader(string sName, string sCss)
        {
            // The list is public and may have been set to null, so it is recreated before adding.
            if (ColumnHdr == null) ColumnHdr = new List<ColumnElement>();
            ColumnHdr.Add(new ColumnElement(sName) { Css = sCss ?? "" });
        }

        /// <summary>Adds a column's mask and type (FieldTypes[0, i] and [1, i]).</summary>
        public void AddFT(string sMask, string sType)
        {
            // The 2×n array is copied into a new 2×(n+1) one: with two columns stored, columns 0
            // and 1 are copied and the new mask and type go to column 2. Unlike the constructor,
            // this method stores the type without upper-casing it.
            int n = FieldTypes == null ? 0 : FieldTypes.GetLength(1);
            var ft = new string[2, n + 1];
            for (int i = 0; i < n; i++) { ft[0, i] = FieldTypes[0, i]; ft[1, i] = FieldTypes[1, i]; }
            ft[0, n] = sMask ?? "";
            ft[1, n] = sType ?? "";
            FieldTypes = ft;
        }

        /// <summary>
        /// A null array counts as empty. The result is always a new array, so [a, b] with v gives
        /// [a, b, v] and leaves the old array unchanged.
        /// </summary>
        private static T[] Append<T>(T[] a, T v)
        {
            int n = a == null ? 0 : a.Length;
            var r = new T[n + 1];
            if (n > 0) Array.Copy(a, r, n);
            r[n] = v;
            return r;
        }

        /// <summary>The report as an element the constructor reads back.</summary>
        internal XmlElement ToXml(XmlDocument doc, string sName)
        {
            XmlElement e = doc.CreateElement(sName);
            // Type is the only setting written as an attribute; Text finds it there, just as it
            // finds the others among the child elements.
            e.SetAttribute("Type", Type.ToString());
            Put(e, "PageTitle", PageTitle); Put(e, "ReportTitle", ReportTitle); Put(e, "SubTitle", SubTitle);
            Put(e, "Information", Information); Put(e, "Logo", Logo); Put(e, "Where", Where);
            Put(e, "DLLName", DLLName); Put(e, "DLLClass", DLLClass); Put(e, "ReportRunFile", ReportRunFile);
            Put(e, "LSIAttrib", LSIAttrib); Put(e, "LSITable", LSITable); Put(e, "LSIColumn", LSIColumn);
            Put(e, "DeleteCol", DeleteCol); Put(e, "StartDate", StartDate); Put(e, "EndDate", EndDate);
            Put(e, "SortAttribute", SortAttribute); Put(e, "NumberAttribute", NumberAttribute);
            Put(e, "NumberOperation", NumberOperation); Put(e, "NumberValue", NumberValue.ToString());
            Put(e, "ShowComputer", ShowComputer); Put(e, "ShowComputerText", ShowComputerText);
            // Booleans are written as "True" or "False", which Bool upper-cases to TRUE or FALSE
            // when the report is read back.
            Put(e, "ShowDate", ShowDate.ToString()); Put(e, "ShowDepart", ShowDepart.ToString());
            Put(e, "ShowNumber", ShowNumber.ToString()); Put(e, "ShowProduct", ShowProduct.ToString());
            Put(e, "ShowSpecialSort", ShowSpecialSort.ToString()); Put(e, "ShowTotals", ShowTotals.ToString());
            Put(e, "DisplayTotals", DisplayTotals.ToString()); Put(e, "AddTotals", AddTotals.ToString());
            Put(e, "NoDAL", NoDAL.ToString()); Put(e, "NoBUAdd", NoBUAdd.ToString()); Put(e, "IsERP", IsERP.ToString());
            Put(e, "OneComputer", OneComputer.ToString()); Put(e, "Query", Query.ToString());
            Put(e, "IncNotExists", IncNotExists.ToString()); Put(e, "ReportPicker3", ReportPicker3.ToString());
            Put(e, "BreakSort", BreakSort.ToString()); Put(e, "MasterChildCount", MasterChildCount.ToString());
            // The LDProduct value 0 has two names, so either All or ALL may be written; both parse
            // back to 0.
            Put(e, "LDProduct", LDProduct.ToString()); Put(e, "HourlyRate", HourlyRate);
            if (Field != null)
                foreach (FieldElement f in Field)
                {
                    XmlElement fe = Put(e, "Field", f.Value);
                    // The attribute is left out when empty, and FieldElement reads a missing
                    // attribute as "" anyway.
                    if (f.ControlType.Length > 0) fe.SetAttribute("ControlType", f.ControlType);
                }
            if (ColumnHdr != null)
                foreach (ColumnElement c in ColumnHdr)
                {
                    XmlElement ce = Put(e, "ColumnHdr", c.Name);
                    if (!string.IsNullOrEmpty(c.Css)) ce.SetAttribute("Css", c.Css);
                }
            // Puts writes one element per value and nothing for a null array, so a null setting
            // reads back as null.
            Puts(e, "Sort", Sort); Puts(e, "Group", Group); Puts(e, "FieldMod", FieldMod);
            Puts(e, "Format", Format); Puts(e, "Message1", Message1); Puts(e, "Message2", Message2);
            if (FieldTypes != null)
                for (int i = 0; i < FieldTypes.GetLength(1); i++)
                {
                    // A null value leaves an empty FieldType element to hold the Mask and Type
                    // children.
                    XmlElement t = Put(e, "FieldType", null);
                    Put(t, "Mask", FieldTypes[0, i]);
                    Put(t, "Type", FieldTypes[1, i]);
                }
            if (Detail != null)
                foreach (Report d in Detail)
                    e.AppendChild(d.ToXml(doc, "Detail"));
            if (PickAttrs != null)
                foreach (ReportPickAttr p in PickAttrs)
                {
                    XmlElement pe = Put(e, "PickAttr", null);
                    Put(pe, "Attribute", p.Attribute);
                    Put(pe, "DisplayName", p.DisplayName);
                }
            if (Manager != null)
            {
                XmlElement m = Put(e, "Manager", null);
                Put(m, "Parent", Manager.Parent); Put(m, "Child", Manager.Child); Put(m, "Display", Manager.Display);
            }
            // This runs last, so a derived report's extra settings follow the common ones; the
            // base version adds nothing.
            WriteMore(e);
            return e;
        }

        /// <summary>Writes the settings a kind of report adds to the common ones.</summary>
        protected virtual void WriteMore(XmlElement e)
        {
        }

        protected static XmlElement Put(XmlElement parent, string sName, string sValue)
        {
            // The parent must belong to a document, since the child is created by the parent's
            // owner document; a null value leaves the element with no text.
            XmlElement c = parent.OwnerDocument.CreateElement(sName);
            if (sValue != null) c.InnerText = sValue;
            parent.AppendChild(c);
            return c;
        }

        private static void Puts(XmlElement parent, string sName, string[] values)
        {
            if (values == null) return;
            foreach (string v in values) Put(parent, sName, v);
        }

        internal static IEnumerable<XmlElement> Children(XmlElement e, string name)
        {
            // Only direct children are yielded, lazily and in document order. Names match without
            // case, and text, comment and other non-element nodes are skipped.
            foreach (XmlNode n in e.ChildNodes)
                if (n is XmlElement && string.Equals(n.Name, name, StringComparison.OrdinalIgnoreCase))
                    yield return (XmlElement)n;
        }

        private static string[] Texts(XmlElement e, string name)
        {
            var l = new List<string>();
            foreach (XmlElement c in Children(e, name))
                l.Add(c.InnerText);
            // Returns null rather than an empty array when no such child exists, which is how the
            // array fields mark an absent setting.
            return l.Count > 0 ? l.ToArray() : null;
        }

        /// <summary>A setting given as an attribute or as a child element's text (names in any case); "" when absent.</summary>
        internal static string Text(XmlElement e, string name)
        {
            // An attribute wins over a child element of the same name, and only the first matching
            // child counts: Type="GRAPH" on the element beats a <Type>TEXT</Type> child.
            foreach (XmlAttribute a in e.Attributes)
                if (string.Equals(a.Name, name, StringComparison.OrdinalIgnoreCase)) return a.Value;
            foreach (XmlElement c in Children(e, name))
                return c.InnerText;
            return "";
        }

        private static bool Bool(string s, bool def)
        {
            // Only an empty string keeps the default; whitespace such as "  " trims to "" and
            // gives false.
            if (s.Length == 0) return def;
            s = s.Trim().ToUpperInvariant();
            return s == "TRUE" || s == "YES" || s == "1";
        }

        private static int Int(string s, int def)
        {
            int i;
            // Absent (empty) or non-integer text such as "1.5" gives the default.
            return int.TryParse(s, out i) ? i : def;
        }

        private static T Enum<T>(string s, T def) where T : struct
        {
            T v;
            // An empty string keeps the default without any parse attempt; names match without
            // case, and numeric strings parse too.
            return s.Length > 0 && System.Enum.TryParse(s, true, out v) ? v : def;
        }
    }
}
