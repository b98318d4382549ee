/*
 * Declares an internal empty marker attribute with no members or logic.
 */
using System;

namespace Microsoft.CodeAnalysis
{
    internal sealed class EmbeddedAttribute : Attribute
    {
    }

}
