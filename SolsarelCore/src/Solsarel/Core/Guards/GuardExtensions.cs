using System;
using System.Runtime.CompilerServices;

namespace Solsarel.Core.Guards
{
    public static class GuardExtensions
    {
        /// <summary>Returns the value, or throws ArgumentNullException naming the argument when it is null.</summary>
        public static T ThrowIfNull<T>(this T value, [CallerArgumentExpression("value")] string name = null) where T : class
        {
            return value ?? throw new ArgumentNullException(name);
        }
    }
}
