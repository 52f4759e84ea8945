/*
 * Holds the behaviour shared by the byte-content parameter types. The value type is a byte array
 * with a null default, and values are always nullable. These types cannot be indexed or used in
 * unique indexes and have no value lists. They offer no comparison operators, so their values
 * cannot be searched. String parsing never produces a value. Subclasses add the name, size limits
 * and the concrete parameter class.
 */
using System;
using System.Collections.Generic;
using SelroLia.DOCs.Model.Parameters;
using SelroLia.DOCs.Model.Search;
using SelroLia.DOCs.Model.Structure;

namespace SelroLia.DOCs.Model.Internal.Structure
{
	internal abstract class BlobParameterType : ParameterType
	{
		protected BlobParameterType( SelroLia.DOCs.Data.ParameterTypeId typeId )
			: base( typeId )
		{
		}

		public override Type LanguageType
		{
			get { return typeof( Byte[] ); }
		}

		public override object DefaultValue
		{
			get { return null; }
		}

		public override bool IsBlob
		{
			get { return true; }
		}

		public override bool CanBeIndexed
		{
			get { return false; }
		}

		public override bool CanUseInUniqueIndex
		{
			get { return false; }
		}

		public override bool SupportsValueList
		{
			get { return false; }
		}

		public override List<ParameterType> GetConversionList()
		{
			List<ParameterType> list = new List<ParameterType>( 4 )
			{
				Binary,
				VarBinary,
				Icon,
				Image
			};

			// Removes the calling type if it is in the list, so a Binary type is offered
			// VarBinary, Icon and Image.
			list.Remove( this );

			return list;
		}

		public override List<ComparisonOperator> GetComparisonOperators()
		{
			return new List<ComparisonOperator>();
		}

		internal override ParameterFormatter GetParameterFormatter()
		{
			return new ByteArrayParameterFormatter();
		}

		internal override Object ParseString( String s, IFormatProvider provider, ComparisonOperator @operator )
		{
			return null;
		}

		internal override bool TryParseString( string s, IFormatProvider provider, out Object result )
		{
			result = null;
			return false;
		}

		public override bool SupportsNullable
		{
			get { return true; }
		}

		public override bool AlwaysNullable
		{
			get { return true; }
		}
	}
}
