/*
 * Marks a property of an agent behavior whose object's own [BehaviorPair] properties are stored as
 * pairs named "<property>_<pair>". When the pair UpgradeIfPairIsMissing is not stored yet, the
 * behavior's UpgradeValue is called for the property instead of reading the pairs.
 */
using System;

namespace CyviVia.ManagementSuite.Data
{
    [AttributeUsage(AttributeTargets.Property)]
    public class BehaviorPairIncludeAttribute : Attribute
    {
        public string UpgradeIfPairIsMissing { get; set; }
    }
}
