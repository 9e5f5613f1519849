/*
 * Marks a property of an agent behavior as one name/value pair of the behavior's stored settings.
 * The pair has the property's name unless PairName says otherwise.
 */
using System;

namespace CyviVia.ManagementSuite.Data
{
    [AttributeUsage(AttributeTargets.Property)]
    public class BehaviorPairAttribute : Attribute
    {
        public string PairName { get; set; }
    }
}
