using System;

namespace Microsoft.CodeAnalysis
{
    // Embedded stub representing the C#-recognized EmbeddedAttribute
    // for embedding this file in a library to enable certain C# features.

    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Struct | AttributeTargets.Enum | AttributeTargets.Interface | AttributeTargets.Delegate, AllowMultiple = false, Inherited = false)]
    internal sealed class EmbeddedAttribute : Attribute
    {
        /// <summary>
        /// Marker attribute only. It holds no state.
        /// </summary>
        public EmbeddedAttribute() { }
    }
}
