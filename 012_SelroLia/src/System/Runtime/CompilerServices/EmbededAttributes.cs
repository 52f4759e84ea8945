/*
 * Declares attribute types under the System.Runtime.CompilerServices and Microsoft.CodeAnalysis
 * names so code here can use them.
 */
namespace System.Runtime.CompilerServices
{
    [AttributeUsage(AttributeTargets.Module, AllowMultiple = false, Inherited = false)]
    sealed class RefSafetyRulesAttribute : Attribute
    {
        /// <summary>
        /// Holds the constructor argument; one per module, not inherited.
        /// </summary>
        public readonly int Version;

        public RefSafetyRulesAttribute(int version) => this.Version = version;
    }
}

namespace Microsoft.CodeAnalysis
{
    internal sealed partial class EmbeddedAttribute : System.Attribute
    {
        public EmbeddedAttribute()
        {
        }
    }
}
