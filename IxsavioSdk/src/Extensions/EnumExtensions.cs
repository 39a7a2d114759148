using System;

namespace Ixsavio.Sdk.Extensions
{
    public static class EnumExtensions
    {
        /// <summary>
        /// Converts an enum value to the value of the same name in <typeparamref name="T"/>; a name
        /// that T lacks throws ArgumentException.
        /// </summary>
        public static T ConvertTo<T>(this Enum value) where T : struct, Enum
        {
            return Enum.Parse<T>(value.ToString());
        }
    }
}
