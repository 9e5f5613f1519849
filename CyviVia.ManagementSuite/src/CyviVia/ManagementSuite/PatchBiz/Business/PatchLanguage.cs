namespace CyviVia.ManagementSuite.PatchBiz.Business
{
    public class PatchLanguage
    {
        public string Tag { get; set; }
        public string LanguageName { get; set; }
    }
}
