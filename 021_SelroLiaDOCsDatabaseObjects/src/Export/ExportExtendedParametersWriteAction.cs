/*
 * Chain link that removes extended or aliased parameters whose value is null or DBNull, then
 * passes the object on, so empty extended values are not exported.
 */
using System.Threading.Tasks;
using SelroLia.DOCs.Data;
using SelroLia.DOCs.DatabaseObjects.Cache;

namespace SelroLia.DOCs.DatabaseObjects.Export
{
	internal sealed class ExportExtendedParametersWriteAction : ExportObjectWriteAction
	{
		public ExportExtendedParametersWriteAction(ExportObjectWriteAction next)
			: base(next)
		{
		}

		public override async ValueTask ProcessAsync(ReferenceDataObject dataObject)
		{
			dataObject.Parameters.RemoveAll(p => ParameterInfoCache.IsExtendedOrAliasedParameter(p.ParameterId) && (p.Value == null || p.Value == System.DBNull.Value));
			await Next.ProcessAsync(dataObject);
		}
	}
}
