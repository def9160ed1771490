// Stand-in for the IxbeRen helper library's TypeExtensions (type queries missing from older .NET profiles).
using System;

namespace IxbeRen
{
    public static class TypeExtensions
    {
        /// <summary>
        /// True for a generic type whose type arguments are given, such as IDictionary&lt;string, int&gt;;
        /// false for a generic definition such as IDictionary&lt;,&gt; and for non-generic types.
        /// </summary>
        public static bool IsConstructedGenericType(Type type)
        {
            return type.IsGenericType && !type.IsGenericTypeDefinition;
        }
    }
}
