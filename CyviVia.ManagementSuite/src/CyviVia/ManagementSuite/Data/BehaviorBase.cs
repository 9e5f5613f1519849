/*
 * Base of the behavior classes whose settings are properties: [BehaviorPair] properties and the
 * objects of [BehaviorPairInclude] properties are moved to and from the stored pairs. A new behavior
 * starts from its defaults; a loaded one from its pairs, with UpgradeValue for missing ones.
 */
using System;
using System.Globalization;
using System.Reflection;

namespace CyviVia.ManagementSuite.Data
{
    public abstract class BehaviorBase : EAgentBehavior
    {
        protected abstract int __BehaviorType { get; }

        /// <summary>Name given to the default behavior of the type.</summary>
        public virtual string NameFormatString { get { return GetType().Name; } }

        protected BehaviorBase()
        {
            BehaviorType = __BehaviorType;
            LoadBehaviorDefaultsInternal();
            Name = NameFormatString;
        }

        protected virtual void LoadBehaviorDefaultsInternal()
        {
        }

        /// <summary>Called for a pair or included property that is not stored yet, to fill it from older settings.</summary>
        public virtual void UpgradeValue(string pairName)
        {
        }

        private static string PairName(PropertyInfo p)
        {
            BehaviorPairAttribute a = (BehaviorPairAttribute)Attribute.GetCustomAttribute(p, typeof(BehaviorPairAttribute));
            return a == null ? null : (string.IsNullOrEmpty(a.PairName) ? p.Name : a.PairName);
        }

        private static string ToText(object v)
        {
            if (v is DateTime) return ((DateTime)v).ToString("o", CultureInfo.InvariantCulture);
            return Convert.ToString(v, CultureInfo.InvariantCulture);
        }

        private static object FromText(string s, Type t)
        {
            if (t.IsEnum) return Enum.Parse(t, s, true);
            if (t == typeof(DateTime)) return DateTime.Parse(s, CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind);
            return Convert.ChangeType(s, t, CultureInfo.InvariantCulture);
        }

        /// <summary>Copies an object's [BehaviorPair] properties into pairs with the given prefix.</summary>
        private static void ObjectToPairs(object obj, string prefix, AgentBehavior target)
        {
            foreach (PropertyInfo p in obj.GetType().GetProperties())
            {
                string name = PairName(p);
                if (name != null && p.CanRead)
                    target.SetPair(prefix + name, ToText(p.GetValue(obj, null)));
            }
        }

        /// <summary>Sets an object's [BehaviorPair] properties from the pairs with the given prefix.</summary>
        private static void PairsToObject(AgentBehavior source, string prefix, object obj)
        {
            foreach (PropertyInfo p in obj.GetType().GetProperties())
            {
                string name = PairName(p);
                if (name == null || !p.CanWrite) continue;
                string v = source.GetValue(prefix + name);
                if (v != null)
                    p.SetValue(obj, FromText(v, p.PropertyType), null);
            }
        }

        protected override void WritePairs()
        {
            ObjectToPairs(this, "", this);
            foreach (PropertyInfo p in GetType().GetProperties())
                if (p.IsDefined(typeof(BehaviorPairIncludeAttribute), true))
                    ObjectToPairs(p.GetValue(this, null), p.Name + "_", this);
            base.WritePairs();
        }

        protected override void ReadPairs()
        {
            base.ReadPairs();
            foreach (PropertyInfo p in GetType().GetProperties())
            {
                string name = PairName(p);
                if (name != null && GetValue(name) == null)
                    UpgradeValue(name);
            }
            PairsToObject(this, "", this);
            foreach (PropertyInfo p in GetType().GetProperties())
            {
                BehaviorPairIncludeAttribute inc = (BehaviorPairIncludeAttribute)Attribute.GetCustomAttribute(p, typeof(BehaviorPairIncludeAttribute));
                if (inc == null) continue;
                if (!string.IsNullOrEmpty(inc.UpgradeIfPairIsMissing) && GetValue(inc.UpgradeIfPairIsMissing) == null)
                    UpgradeValue(p.Name);
                else
                    PairsToObject(this, p.Name + "_", p.GetValue(this, null));
            }
        }

        /// <summary>Fills target from the pairs "<pair>_*" of the type's default behavior, when there is one.</summary>
        public static void LoadObjectFromDefault(int behaviorType, string pair, object target)
        {
            AgentBehavior def = FindWithGuid(behaviorType, GetDefaultBehaviorID(behaviorType));
            if (def != null)
                PairsToObject(def, pair + "_", target);
        }
    }

    /// <summary>A behavior class with its group class; registers the class under its type number.</summary>
    public abstract class BehaviorBase<TBehavior, TGroup> : BehaviorBase
        where TBehavior : BehaviorBase<TBehavior, TGroup>
        where TGroup : EAgentBehaviorBaseGroup
    {
        static BehaviorBase()
        {
            TBehavior sample = (TBehavior)Activator.CreateInstance(typeof(TBehavior), true);
            Register(sample.__BehaviorType, typeof(TBehavior), typeof(TBehavior).Name);
        }
    }
}
