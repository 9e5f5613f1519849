/*
 * A set of Exportables moved together as one export file, plus the lookup of Exportable types by
 * assembly and type name (null when the assembly or the type cannot be found).
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Xml.Serialization;

namespace CyviVia.ManagementSuite.Data
{
    public class ExportableContainer : Exportable
    {
        /// <summary>The items the export file holds.</summary>
        public List<Exportable> Items = new List<Exportable>();

        /// <summary>Every Exportable type of the loaded assemblies, for XML serialization.</summary>
        public static Type[] PossibleExportableTypes
        {
            get
            {
                List<Type> types = new List<Type>();
                foreach (Assembly a in AppDomain.CurrentDomain.GetAssemblies())
                {
                    Type[] all;
                    try { all = a.GetTypes(); } catch (ReflectionTypeLoadException e) { all = e.Types; }
                    foreach (Type t in all)
                        if (t != null && typeof(Exportable).IsAssignableFrom(t) && !t.IsAbstract && !t.ContainsGenericParameters && t.IsPublic)
                            types.Add(t);
                }
                return types.ToArray();
            }
        }

        /// <summary>Reads an export file written by XmlSerializer for the given type.</summary>
        public static Exportable Import(Stream stream, Type type)
        {
            using (stream)
                return (Exportable)new XmlSerializer(type, PossibleExportableTypes).Deserialize(stream);
        }

        /// <summary>Writes the export file.</summary>
        public void Export(Stream stream)
        {
            new XmlSerializer(GetType(), PossibleExportableTypes).Serialize(stream, this);
        }

        /// <summary>Saves every item of the file.</summary>
        protected override void OnSaveToDB(bool failIfCoresDontMatch, DBLoadSaveLevel whatToSave)
        {
            foreach (Exportable item in Items)
                item.SaveToDB(failIfCoresDontMatch, whatToSave);
        }

        public static Type GetType(string assemblyName, string typeName)
        {
            foreach (Assembly a in AppDomain.CurrentDomain.GetAssemblies())
            {
                if (string.Compare(a.GetName().Name, assemblyName, true) == 0)
                    return a.GetType(typeName, false, true);
            }
            try
            {
                return Assembly.Load(assemblyName).GetType(typeName, false, true);
            }
            catch (Exception)
            {
                return null;
            }
        }
    }
}
