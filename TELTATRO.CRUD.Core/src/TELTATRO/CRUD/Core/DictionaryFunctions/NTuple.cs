/*
 * Serves as a composite key with value equality, as used for grouping rows. Two tuples are equal
 * when they have the same length and pairwise-equal elements, and the hash combines the elements
 * in order so that equal tuples hash alike.
 */
using System.Collections.Generic;
using System.Linq;

namespace TELTATRO.CRUD.Core.DictionaryFunctions
{
    class NTuple<T> : System.IEquatable<NTuple<T>>
    {
        public readonly T[] Values;
        public NTuple(IEnumerable<T> values)
        {
            Values = values.ToArray();
        }
        public override bool Equals(object? obj) => ReferenceEquals(this, obj) || Equals(obj as NTuple<T>);

        public bool Equals(NTuple<T>? other)
        {
            if (ReferenceEquals(this, other)) return true;
            if (other is null) return false;

            int length = Values.Length;
            if (length != other.Values.Length) return false;

            for (int i = 0; i < length; i++)
                if (!Equals(Values[i], other.Values[i])) return false;

            return true;
        }

        public override int GetHashCode()
        {
            // Combine hash codes deterministically (avoid exceptions on null).
            int hash = 17;
            // The order of elements matters: (1, null) gives (17*37+1)*37+0 = 23310, while (null,
            // 1) gives (17*37+0)*37+1 = 23274.
            foreach (T v in Values)
                hash = hash * 37 + (v is null ? 0 : v.GetHashCode());
            return hash;
        }
    }
}
