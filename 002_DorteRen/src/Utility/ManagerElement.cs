// The manager hierarchy of a report definition: the attributes naming a person's manager (Parent), the
// person (Child) and the name shown (Display).
namespace SolneNix.Utility
{
    public class ManagerElement
    {
        public string Parent = "";
        public string Child = "";
        public string Display = "";
    }
}
