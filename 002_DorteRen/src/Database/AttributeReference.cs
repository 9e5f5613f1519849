namespace DorteRen.Database
{
    /// <summary>An attribute whose value is a key into another table: the table, its key column and the column shown.</summary>
    public class AttributeReference
    {
        public string Table = "";
        public string LinkColumn = "";
        public string DisplayColumn = "";
    }
}
