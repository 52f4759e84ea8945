/*
 * Describes the data-table parameter type, a blob stored through ByteArrayParameter. It reports
 * IsSupported as false and cannot be encrypted. It has a variant size but supports neither a size
 * setting nor a max-size setting, and its maximum size is fixed at 1073741823.
 */
using System;
using SelroLia.DOCs.Model.Parameters;
using SelroLia.DOCs.Model.Structure;
using SelroLia.DOCs.Resources.Strings;

namespace SelroLia.DOCs.Model.Internal.Structure
{
	internal class DataTableParameterType : BlobParameterType
	{
		public DataTableParameterType()
			: base( SelroLia.DOCs.Data.ParameterTypeId.DataTable )
		{
		}

		public override string Name
		{
			get { return Texts.DataTableParameterTypeText; }
		}

		public override int MaxSize
		{
			get { return 1073741823; }
		}

		public override bool SupportsSize
		{
			get { return false; }
		}

		public override bool SupportsMaxSize
		{
			get { return false; }
		}

		public override bool IsVariantSize
		{
			get { return true; }
		}

		public override bool IsSupported
		{
			get { return false; }
		}

		public override bool CanBeEncrypted
		{
			get { return false; }
		}

		internal override Parameter CreateParameter( ParameterCollection owner, ParameterInfo info )
		{
			return new ByteArrayParameter( owner, info );
		}

		public override Type GetObjectParameterType()
		{
			return typeof( ByteArrayParameter );
		}
	}
}
