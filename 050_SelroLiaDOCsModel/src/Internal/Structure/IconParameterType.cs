/*
 * Describes the icon parameter type. Its values are IconImage objects, held by IconParameter and
 * formatted by IconParameterFormatter, and the type always uses its maximum size.
 */
using System;
using System.Linq;
using SelroLia.DOCs.Model.Parameters;
using SelroLia.DOCs.Model.Structure;
using SelroLia.DOCs.Resources.Strings;

namespace SelroLia.DOCs.Model.Internal.Structure
{
	internal class IconParameterType : BlobParameterType
	{
		public IconParameterType()
			: base( SelroLia.DOCs.Data.ParameterTypeId.Icon )
		{
		}

		public override string Name
		{
			get { return Texts.Icon; }
		}

		public override Type LanguageType
		{
			get { return typeof( IconImage ); }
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
			return new IconParameterFormatter();
		}

		internal override Parameter CreateParameter( ParameterCollection owner, ParameterInfo info )
		{
			return new IconParameter( owner, info );
		}

		public override Type GetObjectParameterType()
		{
			return typeof( IconParameter );
		}

		internal override bool TryParseString( string s, IFormatProvider provider, out object result )
		{
			// Null or empty text goes straight to the base result: false, with a null result.
			if ( String.IsNullOrEmpty( s ) )
				return base.TryParseString( s, provider, out result );

			try
			{
				// Reads the string as pairs of hexadecimal digits. For example, "0AFF" takes
				// positions 0 and 2 and gives the bytes 10 and 255. A non-hex character throws,
				// and so does an odd length, because the last Substring runs past the end; both
				// are handled below.
				byte[] data = Enumerable.Range( 0, s.Length ).Where( x => x % 2 == 0 ).Select( x => Convert.ToByte( s.Substring( x, 2 ), 16 ) ).ToArray();
				result = new IconImage( data );
			}
			catch
			{
				// Any parsing failure falls back to the base result: false, with a null result.
				return base.TryParseString( s, provider, out result );
			}
			return true;
		}
	}
}
