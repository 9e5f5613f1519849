namespace DorteRen.Database
{
    /// <summary>An attribute with a Power Sort order (MP_SortAttrs): the attribute and the table holding its values in order (SortValue, OrderIdn).</summary>
    public class SortAttribute
    {
        public string Attribute = "";
        public string Table = "";
    }
}
