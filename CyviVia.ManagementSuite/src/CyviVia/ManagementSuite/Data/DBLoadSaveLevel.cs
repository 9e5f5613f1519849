/*
 * How much of an Exportable and of what it references is loaded or saved, ordered from the row
 * alone (None) up to everything it references (All); code compares levels with < and >.
 */
namespace CyviVia.ManagementSuite.Data
{
    public enum DBLoadSaveLevel
    {
        None = 0,
        eNoAssociationLoad = 1,
        Shallow = 2,
        BasicInfoOnly = 3,
        ToParent = 4,
        TaskInstance = 5,
        System = 6,
        AllAssociations = 7,
        LoadSaveTree = 8,
        All = 9,
        DBLS_ALL = All,
    }
}
