/*
 * Defines a module-only, non-repeatable attribute that records one integer version.
 */
namespace System.Runtime.CompilerServices
{
    [AttributeUsage(AttributeTargets.Module,AllowMultiple = false,Inherited = false)]
    sealed class RefSafetyRulesAttribute : Attribute
    {
        public readonly int Version;

        /// <summary>
        /// Copies c into Version unchanged.
        /// </summary>
        public RefSafetyRulesAttribute(int c)
            => this.Version = c;
    }
}
