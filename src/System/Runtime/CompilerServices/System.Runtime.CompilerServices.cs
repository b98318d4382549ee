#pragma warning disable

namespace System.Runtime.CompilerServices
{
    /// <summary>
    /// Nullable annotation attribute; the byte flags describe the nullability of the target and, in
    /// the array form, of each part of its type.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Property | AttributeTargets.Field | AttributeTargets.Event | AttributeTargets.Parameter | AttributeTargets.ReturnValue | AttributeTargets.GenericParameter, AllowMultiple = false, Inherited = false)]
    internal sealed class NullableAttribute : Attribute
    {
        public readonly byte[] NullableFlags;

        /// <summary>
        /// [Nullable(b)]: A one byte flag that applies to its target
        /// </summary>
        public NullableAttribute(byte c)
        {
            // The single-byte form is stored as a one-element array so readers always see an
            // array.
            NullableFlags = new[] { c };
        }

        /// <summary>
        /// [Nullable(new byte[] { b, b, ... })]: An array of flag values
        /// representing the entire type hierarchy of its target.
        /// </summary>
        public NullableAttribute(byte[] c)
        {
            NullableFlags = c;
        }
    }

    /// <summary>
    /// Project-wide default type annotations for non-annotated references.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Struct | AttributeTargets.Method | AttributeTargets.Interface | AttributeTargets.Delegate, AllowMultiple = false, Inherited = false)]
    internal sealed class NullableContextAttribute : Attribute
    {
        public readonly byte Flag;

        /// <summary>
        /// Constructor
        /// </summary>
        public NullableContextAttribute(byte c)
        {
            Flag = c;
        }
    }
}
