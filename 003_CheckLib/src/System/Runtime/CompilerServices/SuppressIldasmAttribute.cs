/*
 * Declares an empty attribute in System.Runtime.CompilerServices, silencing the warning about a
 * same-named imported type.
 */
#pragma warning disable CS0436, CS1061

namespace System.Runtime.CompilerServices
{
    internal sealed class SuppressIldasmAttribute : Attribute
    {
        public SuppressIldasmAttribute()
        {
        }
    }
}
