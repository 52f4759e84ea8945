namespace System.Runtime.CompilerServices 
{
    /// <summary>
    /// At most one of these applies per module, and it is not inherited.
    /// </summary>
    [AttributeUsage(AttributeTargets.Module, AllowMultiple = false, Inherited = false)]
    sealed class RefSafetyRulesAttribute : Attribute
    {
        public readonly int Version;

        public RefSafetyRulesAttribute(int a) 
        { 
            // The value is stored exactly as passed, with no range check.
            Version = a; 
        } 
    }
}
