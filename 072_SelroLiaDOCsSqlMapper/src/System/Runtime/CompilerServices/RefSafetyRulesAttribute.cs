// ReSharper disable once CheckNamespace
namespace System.Runtime.CompilerServices
{
	[System.AttributeUsage(System.AttributeTargets.Module, AllowMultiple = false, Inherited = false)]
	internal sealed partial class RefSafetyRulesAttribute : System.Attribute
	{
		/// <summary>
		/// Stores the passed number as Version. The attribute usage allows it only once per module,
		/// and it is not inherited.
		/// </summary>
		public RefSafetyRulesAttribute(int c)
		{
			Version = c;
		}
	}
}
