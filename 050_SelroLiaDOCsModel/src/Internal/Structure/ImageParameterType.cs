/*
 * Describes the image parameter type: byte-array values held in ImageParameter and shown through
 * BitmapParameterFormatter. It has a variant size and always uses its maximum of 1073741823.
 * LanguageType is overridden with the same byte-array type the base class already returns.
 */
using System;
using SelroLia.DOCs.Model.Parameters;
using SelroLia.DOCs.Model.Structure;
using SelroLia.DOCs.Resources.Strings;

namespace SelroLia.DOCs.Model.Internal.Structure
{
	internal class ImageParameterType : BlobParameterType
	{
		public ImageParameterType()
			: base( SelroLia.DOCs.Data.ParameterTypeId.Image )
		{
		}

		public override string Name
		{
			get { return Texts.ImageParameterTypeText; }
		}

		public override Type LanguageType
		{
			get { return typeof( Byte[] ); }
		}

		public override int MaxSize
		{
			get { return 1073741823; }
		}

		public override bool IsVariantSize
		{
			get { return true; }
		}

		public override bool AlwaysMaxSize
		{
			get { return true; }
		}

		internal override ParameterFormatter GetParameterFormatter()
		{
			return new BitmapParameterFormatter();
		}

		internal override Parameter CreateParameter( ParameterCollection owner, ParameterInfo info )
		{
			return new ImageParameter( owner, info );
		}

		public override Type GetObjectParameterType()
		{
			return typeof( ImageParameter );
		}
	}
}
