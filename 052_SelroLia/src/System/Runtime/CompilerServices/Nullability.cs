/*
 * Declares two internal attribute types under names the C# compiler looks for, with nullable
 * analysis disabled.
 */
#nullable disable

namespace System.Runtime.CompilerServices
{
    [AttributeUsage(AttributeTargets.Module, AllowMultiple = false, Inherited = false)]
    internal sealed class RefSafetyRulesAttribute : Attribute
    {
        public readonly int Version;

        /// <summary>
        /// The single argument is stored unchanged in Version.
        /// </summary>
        public RefSafetyRulesAttribute(int c)
        {
            Version = c;
        }
    }
}

namespace Microsoft.CodeAnalysis
{
    internal sealed class EmbeddedAttribute : System.Attribute { }
}

#nullable restore
