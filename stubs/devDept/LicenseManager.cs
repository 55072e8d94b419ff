// Stand-in for the devDept library's licence manager. No key of the real library can be checked
// here, so every key is refused: the check stays in force and a control type stays unlicensed.
using System;
using System.Collections.Generic;

namespace devDept
{
    public static class LicenseManager
    {
        private static readonly object sync_ = new object();
        private static readonly HashSet<Type> unlocked_ = new HashSet<Type>();

        /// <summary>
        /// Unlocks the given control type with a licence key. The stand-in knows no valid key, so the
        /// type is left locked.
        /// </summary>
        public static void Unlock(Type type, string key)
        {
            if (type == null)
                throw new ArgumentNullException(nameof(type));
            lock (sync_)
            {
                if (IsValidKey(type, key))
                    unlocked_.Add(type);
            }
        }

        /// <summary>Whether a valid key has unlocked the type.</summary>
        public static bool IsUnlocked(Type type)
        {
            lock (sync_)
                return type != null && unlocked_.Contains(type);
        }

        private static bool IsValidKey(Type type, string key)
        {
            // The real key check belongs to the library's maker and is not rebuilt.
            return false;
        }
    }
}
