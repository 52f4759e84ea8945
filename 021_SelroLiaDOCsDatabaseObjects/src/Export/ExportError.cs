namespace SelroLia.DOCs.DatabaseObjects.Export
{
	/// <summary>
	/// Codes of ExportException. InactiveGroup (1) gets its own message; every other code gives the
	/// generic text followed by the exception's information.
	/// </summary>
	internal static class ExportError
	{
		/// <summary>
		/// Errors collected during the export.
		/// </summary>
		public const int Error = 0;

		/// <summary>
		/// The reference is deactivated.
		/// </summary>
		public const int InactiveGroup = 1;

		/// <summary>
		/// The user may not export the objects of the reference.
		/// </summary>
		public const int DeniedObject = 2;

		/// <summary>
		/// The group of linked objects has no master group.
		/// </summary>
		public const int InvalidLinkedGroup = 3;
	}
}
