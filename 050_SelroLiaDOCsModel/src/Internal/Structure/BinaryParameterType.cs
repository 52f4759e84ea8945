/*
 * Describes the binary parameter type: a blob with a size setting capped at 8000, whose parameters
 * are created as ByteArrayParameter, the same type that GetObjectParameterType reports.
 */
using System;
using SelroLia.DOCs.Model.Parameters;
using SelroLia.DOCs.Model.Structure;
using SelroLia.DOCs.Resources.Strings;

namespace SelroLia.DOCs.Model.Internal.Structure
{
	internal class BinaryParameterType : BlobParameterType
	{
		public BinaryParameterType()
			: base( SelroLia.DOCs.Data.ParameterTypeId.Binary )
		{
		}

		public override string Name
		{
			get { return Texts.BinaryParameterTypeText; }
		}

		public override int MaxSize
		{
			get { return 8000; }
		}

		public override bool SupportsSize
		{
			get { return true; }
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
