/*
 * Class import action that adds nothing to its base; its only constructor is private and forwards
 * every argument, so instances can be created only inside this class.
 */
using SelroLia.DOCs.Database;
using SelroLia.DOCs.DatabaseObjects.Import;

namespace SelroLia.DOCs.Converter.Actions
{
	class ImportDocumentsClassesAction : ImportClassesAction
	{
		private ImportDocumentsClassesAction(ImportContext context, string SourceServerName, string SourceDbName, string SourceUserLogin, string SourceUserPassword, ImportedRefrenceList refrencelist)
			: base(context, SourceServerName, SourceDbName, SourceUserLogin, SourceUserPassword, refrencelist)
		{
		}
	}
}
