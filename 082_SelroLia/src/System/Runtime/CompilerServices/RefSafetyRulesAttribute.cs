namespace System.Runtime.CompilerServices
{
    // Embedded into multiple assemblies, visibility should be limited to the assembly that embeds it, to avoid conflicts when multiple different definitions exist
    [AttributeUsage(AttributeTargets.Module, AllowMultiple = false, Inherited = false)]
    internal sealed class RefSafetyRulesAttribute : Attribute
    {
        /// <summary>
        /// Holds the constructor argument as given. It is readonly, so it is fixed after
        /// construction.
        /// </summary>
        public readonly int Version;

        public RefSafetyRulesAttribute(int c)
        {
            Version = c;
        }
    }
}
