/*
 * Defines the result envelope for document requests. RequestResult carries an optional error, and
 * RequestResult<T> adds a typed Value, with one concrete subclass per payload type. A result
 * counts as failed when it is null or has Error set, whatever its Value holds.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

using SelroLia.DOCs.Common.Errors;
using SelroLia.DOCs.Model.FilePreview.CADService;
using SelroLia.DOCs.Model.FilePreview.Contract.Models;
using SelroLia.DOCs.Data;

namespace SelroLia.DOCs.Model.FilePreview.Contract
{
	/// <summary>
	/// KnownType lists each of the fifteen subclasses declared below, so DataContractSerializer
	/// accepts them wherever a RequestResult is declared. A new subclass must be added here as
	/// well, or it cannot be read back in that position.
	/// </summary>
	[DataContract]
	[KnownType(typeof(CadDocumentRequestResult))]
	[KnownType(typeof(StringRequestResult))]
	[KnownType(typeof(VariableCollectionRequestResult))]
	[KnownType(typeof(FragmentCollectionRequestResult))]
	[KnownType(typeof(ConnectorCollectionRequestResult))]
	[KnownType(typeof(LCSCollectionRequestResult))]
	[KnownType(typeof(Fragment3DRequestResult))]
	[KnownType(typeof(BoolRequestResult))]
	[KnownType(typeof(DoubleRequestResult))]
	[KnownType(typeof(NullableDoubleRequestResult))]
	[KnownType(typeof(PropertyCollectionRequestResult))]
	[KnownType(typeof(PageInfoArrayRequestResult))]
	[KnownType(typeof(RestResponseRequestResult))]
	[KnownType(typeof(ProductStructureCollectionRequestResult))]
	[KnownType(typeof(QualityAnalysisCollectionRequestResult))]
	public class RequestResult
	{
		/// <summary>
		/// Replaces any earlier error, always tagged DatabaseErrorType.Unknown. Value is left as it
		/// was, so a result can carry both a value and an error.
		/// </summary>
		public void SetError(Exception exception)
		{
			Error = new InternalErrorData(exception, DatabaseErrorType.Unknown);
		}

		/// <summary>
		/// Static, so it can be called with a null reference. For example, a result with Value set
		/// and a non-null Error still counts as faulted.
		/// </summary>
		public static bool IsNullOrFaulted(RequestResult result)
		{
			return result == null || result.Error != null;
		}

		[DataMember(Order = 1, EmitDefaultValue = false)]
		public virtual InternalErrorData Error { get; set; }
	}

	/// <summary>
	/// Abstract, so only the concrete subclasses below can be instantiated and sent.
	/// </summary>
	[DataContract]
	public abstract class RequestResult<T> : RequestResult
	{
		/// <summary>
		/// Order 100 places Value after Error, which has Order 1. With EmitDefaultValue false, a
		/// null Value is not written, and neither is false in BoolRequestResult or 0.0 in
		/// DoubleRequestResult; readers then see the type's default.
		/// </summary>
		[DataMember(Order = 100, EmitDefaultValue = false)]
		public virtual T Value { get; set; }
	}

	[DataContract] public class CadDocumentRequestResult : RequestResult<CadDocumentData> { }

	[DataContract] public class StringRequestResult : RequestResult<string> { }

	[DataContract] public class VariableCollectionRequestResult : RequestResult<List<VariableData>> { }

	[DataContract] public class FragmentCollectionRequestResult : RequestResult<List<FragmentData>> { }

	[DataContract] public class ConnectorCollectionRequestResult : RequestResult<List<ConnectorData>> { }

	[DataContract] public class LCSCollectionRequestResult : RequestResult<List<LcsData>> { }

	[DataContract] public class Fragment3DRequestResult : RequestResult<Fragment3DData> { }

	[DataContract] public class BoolRequestResult : RequestResult<bool> { }

	[DataContract] public class DoubleRequestResult : RequestResult<double> { }

	[DataContract] public class NullableDoubleRequestResult : RequestResult<double?> { }

	[DataContract] public class PropertyCollectionRequestResult : RequestResult<List<PropertyData>> { }

	[DataContract] public class PageInfoArrayRequestResult : RequestResult<PageInfo[]> { }

	[DataContract] public class RestResponseRequestResult : RequestResult<RestResponseData> { }

	[DataContract] public class ProductStructureCollectionRequestResult : RequestResult<List<ProductStructureData>> { }

	[DataContract] public class QualityAnalysisCollectionRequestResult : RequestResult<QualityAnalysisResult[]> { }
}
