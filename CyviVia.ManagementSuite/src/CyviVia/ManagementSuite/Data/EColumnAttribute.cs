/*
 * Marks a field of an Exportable as a column of its database table. The column has the field's name.
 */
using System;

namespace CyviVia.ManagementSuite.Data
{
    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Property)]
    public class EColumnAttribute : Attribute
    {
    }
}
