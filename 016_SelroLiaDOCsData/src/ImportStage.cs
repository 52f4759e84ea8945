namespace SelroLia.DOCs.Data
{
	/// <summary>
	/// Numbers of the import passes that IImportContext.SetReplaceImportedStage records for an
	/// imported object; each pass follows the one before it (parameters use 1 and 2 in the same way).
	/// </summary>
	internal static class ImportStage
	{
		/// <summary>
		/// The first pass: the object's own ids are remapped.
		/// </summary>
		internal const int Setup = 1;
	}
}
