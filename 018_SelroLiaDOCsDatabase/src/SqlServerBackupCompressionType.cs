/*
 * Has one value, MS_XPRESS, described by a Strings.Texts resource; being 0, it is also the
 * default.
 */
using SelroLia.DOCs.Common.Extensions;
using SelroLia.DOCs.ServerResources;
using static SelroLia.DOCs.Common.Extensions.AdvancedEnumsExtensions;

namespace SelroLia.DOCs.Database
{
	public enum SqlServerBackupCompressionType
	{
		[ResourceKeyDescription(typeof(Strings.Texts), nameof(Strings.Texts.SqlServerBackupCompressionMsXpress))]
		MS_XPRESS,
	}
}
