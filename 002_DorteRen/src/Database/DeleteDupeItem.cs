namespace DorteRen.Database
{
    /// <summary>An attribute whose equal values mark duplicate computers, and the values that never count as duplicates.</summary>
    public class DeleteDupeItem
    {
        public string Attribute = "";
        public string[] Excludes = null;
    }
}
