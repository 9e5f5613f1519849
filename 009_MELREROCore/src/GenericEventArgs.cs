/*
 * Immutable EventArgs carrying one to five typed values, with a static Create family whose type
 * inference lets callers omit the type arguments.
 */
using System;

namespace MELRERO.Core
{
    public static class GenericEventArgs
    {
        /// <summary>
        /// For example Create(42) infers TItem as int and returns a GenericEventArgs&lt;int&gt;
        /// whose Item is 42; each overload only forwards to the matching constructor.
        /// </summary>
        public static GenericEventArgs<TItem> Create<TItem>(TItem item)
        {
            return new GenericEventArgs<TItem>(item);
        }

        public static GenericEventArgs<TItem1, TItem2> Create<TItem1, TItem2>(TItem1 item1, TItem2 item2)
        {
            return new GenericEventArgs<TItem1, TItem2>(item1, item2);
        }

        /// <summary>
        /// Types may differ per position, so Create("a", 1, true) gives GenericEventArgs&lt;string,
        /// int, bool&gt;.
        /// </summary>
        public static GenericEventArgs<TItem1, TItem2, TItem3> Create<TItem1, TItem2, TItem3>(TItem1 item1, TItem2 item2, TItem3 item3)
        {
            return new GenericEventArgs<TItem1, TItem2, TItem3>(item1, item2, item3);
        }

        public static GenericEventArgs<TItem1, TItem2, TItem3, TItem4> Create<TItem1, TItem2, TItem3, TItem4>(TItem1 item1, TItem2 item2, TItem3 item3, TItem4 item4)
        {
            return new GenericEventArgs<TItem1, TItem2, TItem3, TItem4>(item1, item2, item3, item4);
        }

        public static GenericEventArgs<TItem1, TItem2, TItem3, TItem4, TItem5> Create<TItem1, TItem2, TItem3, TItem4, TItem5>(TItem1 item1, TItem2 item2, TItem3 item3, TItem4 item4, TItem5 item5)
        {
            return new GenericEventArgs<TItem1, TItem2, TItem3, TItem4, TItem5>(item1, item2, item3, item4, item5);
        }
    }
    
    /// <summary>
    /// The value is set once in the constructor and exposed read-only, so handlers cannot replace
    /// it, though a mutable referenced object can still change.
    /// </summary>
    public class GenericEventArgs<TItem> : EventArgs
    {
        private readonly TItem _item;

        public GenericEventArgs(TItem item)
        {
            _item = item;
        }

        public TItem Item => _item;
    }

    /// <summary>
    /// Items keep the order of the constructor arguments: item1 becomes Item1 and item2 becomes
    /// Item2.
    /// </summary>
    public class GenericEventArgs<TItem1, TItem2> : EventArgs
    {
        private readonly TItem1 _item1;
        private readonly TItem2 _item2;

        public GenericEventArgs(TItem1 item1, TItem2 item2)
        {
            _item1 = item1;
            _item2 = item2;
        }

        public TItem1 Item1 => _item1;
        public TItem2 Item2 => _item2;
    }

    /// <summary>
    /// Same pattern with three values; none of them is checked, so null items are stored as given.
    /// </summary>
    public class GenericEventArgs<TItem1, TItem2, TItem3> : EventArgs
    {
        private readonly TItem1 _item1;
        private readonly TItem2 _item2;
        private readonly TItem3 _item3;

        public GenericEventArgs(TItem1 item1, TItem2 item2, TItem3 item3)
        {
            _item1 = item1;
            _item2 = item2;
            _item3 = item3;
        }

        public TItem1 Item1 => _item1;
        public TItem2 Item2 => _item2;
        public TItem3 Item3 => _item3;
    }

    /// <summary>
    /// Four readonly values, each assigned only in the constructor.
    /// </summary>
    public class GenericEventArgs<TItem1, TItem2, TItem3, TItem4> : EventArgs
    {
        private readonly TItem1 _item1;
        private readonly TItem2 _item2;
        private readonly TItem3 _item3;
        private readonly TItem4 _item4;

        public GenericEventArgs(TItem1 item1, TItem2 item2, TItem3 item3, TItem4 item4)
        {
            _item1 = item1;
            _item2 = item2;
            _item3 = item3;
            _item4 = item4;
        }

        public TItem1 Item1 => _item1;
        public TItem2 Item2 => _item2;
        public TItem3 Item3 => _item3;
        public TItem4 Item4 => _item4;
    }

    /// <summary>
    /// Five values; the five-argument Create builds this type, and the constructor is also public.
    /// </summary>
    public class GenericEventArgs<TItem1, TItem2, TItem3, TItem4, TItem5> : EventArgs
    {
        private readonly TItem1 _item1;
        private readonly TItem2 _item2;
        private readonly TItem3 _item3;
        private readonly TItem4 _item4;
        private readonly TItem5 _item5;

        public GenericEventArgs(TItem1 item1, TItem2 item2, TItem3 item3, TItem4 item4, TItem5 item5)
        {
            _item1 = item1;
            _item2 = item2;
            _item3 = item3;
            _item4 = item4;
            _item5 = item5;
        }

        public TItem1 Item1 => _item1;
        public TItem2 Item2 => _item2;
        public TItem3 Item3 => _item3;
        public TItem4 Item4 => _item4;
        public TItem5 Item5 => _item5;
    }
}
