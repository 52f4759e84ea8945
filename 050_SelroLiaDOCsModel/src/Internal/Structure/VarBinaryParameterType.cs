/*
 * Describes the variable-length binary parameter type, a blob held in ByteArrayParameter with a
 * variant size. It supports both an explicit size up to 8000 and the max-size setting.
 */
using System;
using SelroLia.DOCs.Model.Parameters;
using SelroLia.DOCs.Model.Structure;
using SelroLia.DOCs.Resources.Strings;

namespace SelroLia.DOCs.Model.Internal.Structure
{
	internal class VarBinaryParameterType : BlobParameterType
	{
		public VarBinaryParameterType()
			: base( SelroLia.DOCs.Data.ParameterTypeId.VarBinary )
		{
		}

		public override string Name
		{
			get { return Texts.VarBinaryParameterTypeText; }
		}

		public override int MaxSize
		{
			get { return 8000; }
		}

		public override bool SupportsSize
		{
			get { return true; }
		}

		public override bool SupportsMaxSize
		{
			get { return true; }
		}

		public override bool IsVariantSize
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
