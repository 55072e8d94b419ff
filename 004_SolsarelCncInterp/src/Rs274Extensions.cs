using System;

namespace Solsarel.Cnc.Interp
{
    public static class Rs274Extensions
    {
        /// <summary>
        /// Compares the string beginning at the index with a reference string. If they are equal the index is updated and returns true. Otherwise returns false
        /// </summary>
        /// <param name="s">The string to compare with the index</param>
        /// <param name="index">The index that references the location of the string to compare with</param>
        /// <param name="reference">The string to compare with</param>
        /// <returns></returns>
        public static bool CompareToReferenceString(this string s, ref int index, string reference)
        {
            // The match is case-sensitive and culture-aware. A reference running past the end of s
            // compares unequal instead of throwing.
            if (String.Compare(s, index, reference, 0, reference.Length) == 0)
            {
                // On a match the index moves just past the reference, and on a mismatch it is left
                // unchanged.
                index += reference.Length;
                return true;
            }
            return false;
        }
    }
}
