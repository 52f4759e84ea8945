/*
 * Describes mail item fields that can be read, shown and used in search terms, plus the comparison
 * operators for category fields. A MailField reads its value through the delegate passed at
 * construction. Its ParameterType supplies the comparison operators, string conversion and
 * parsing, and virtual members let subclasses change these. CategoryMailField turns MailCategory
 * values into Guid strings and back through the connection's CategoryManager. The contains and
 * equal operators compare an item's MailCategoryCollection with one or more categories locally and
 * build the server search term.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;

using SelroLia.DOCs.Common;
using SelroLia.DOCs.Common.Helpers;
using SelroLia.DOCs.Data.Search;
using SelroLia.DOCs.Model.Macros;
using SelroLia.DOCs.Model.References.Users;
using SelroLia.DOCs.Model.Search;
using SelroLia.DOCs.Model.Structure;
using SelroLia.DOCs.Resources.Strings;
using Strings = SelroLia.DOCs.Resources.Strings;

namespace SelroLia.DOCs.Model.Mail
{
	public class MailField
	{
		#region Constructors

		internal MailField( string name, string title, ParameterType type, bool nullable, GetMailFieldValueDelegate getValueDelegate )
			: this( name, title, type, nullable, getValueDelegate, null )
		{
		}

		internal MailField( string name, string title, ParameterType type, bool nullable, GetMailFieldValueDelegate getValueDelegate, GetMailFieldStringValueDelegate getStringValueDelegate )
		{
			this.name = name;
			this.title = title;
			this.type = type;
			this.nullable = nullable;

			this.getValueDelegate = getValueDelegate;
			// Without a string delegate, the field falls back to GetStringValueDelegate, which
			// converts the value read by getValueDelegate.
			this.getStringValueDelegate = getStringValueDelegate ?? GetStringValueDelegate;
		}

		#endregion
		//-------------------------------------------------------------------------------------------------
		#region Fields

		private string name;
		private string title;
		private ParameterType type;
		private bool nullable;

		private GetMailFieldValueDelegate getValueDelegate;
		private GetMailFieldStringValueDelegate getStringValueDelegate;

		#endregion
		//-------------------------------------------------------------------------------------------------
		#region Properties

		public virtual bool IsSystem
		{
			get { return false; }
		}

		private bool fromExtendedData;
		public virtual bool FromExtendedData
		{
			get { return fromExtendedData; }
			set { fromExtendedData = value; }
		}

		private bool visibleInEditor = true;
		/// <summary>
		/// Является ли поле видимым в редакторе письма.
		/// </summary>
		public virtual bool VisibleInEditor
		{
			get { return visibleInEditor; }
			set { visibleInEditor = value; }
		}

		public virtual bool IsXmlDataType { get; set; }

		public virtual string XQuery_FieldType { get; set; }

		public virtual string XQuery_ElementPath { get; set; }

		public virtual string XQuery_AttributeName { get; set; }

		public virtual bool SupportsTasks
		{
			get { return true; }
		}

		public virtual bool SupportsMessages
		{
			get { return true; }
		}

		public string Name
		{
			get { return name; }
		}

		public string Title
		{
			get { return title; }
		}

		public bool Nullable
		{
			get { return nullable; }
		}

		public ParameterType Type
		{
			get { return type; }
		}

		#endregion
		//-------------------------------------------------------------------------------------------------
		#region Methods

		public bool TryGetValue( MailItem item, out object value )
		{
			return getValueDelegate( item, out value );
		}

		public bool TryGetStringValue( MailItem item, out string value )
		{
			return getStringValueDelegate( item, out value );
		}

		public virtual List<ComparisonOperator> GetComparisonOperators()
		{
			// For nullable fields, IsNull and IsNotNull are appended after the type's own
			// operators.
			var operators = type.GetComparisonOperators();
			if( nullable )
			{
				operators.Add( ComparisonOperator.IsNull );
				operators.Add( ComparisonOperator.IsNotNull );
			}
			return operators;
		}

		public virtual string ConvertToString( object value )
		{
			return type.ConvertToString( value );
		}

		public virtual string ConvertToServerString( object value )
		{
			// Reference objects go to the server as their Id. Any other value uses
			// ConvertToString, so overriding that method also changes the server strings.
			var rObj = value as References.ReferenceObject;
			if( rObj != null )
				return rObj.Id.ToString();

			return ConvertToString( value );
		}

		public virtual object Parse( ServerConnection connection, string str, IFormatProvider provider = null, ComparisonOperator @operator = null )
		{
			// The connection is unused here. Overrides such as CategoryMailField need it to
			// resolve values.
			return type.Parse( str, provider, @operator );
		}

		public virtual object ParseServer( ServerConnection connection, string str, IFormatProvider provider = null, ComparisonOperator @operator = null )
		{
			// Server strings are parsed like user strings unless a subclass overrides this method.
			return Parse( connection, str, provider, @operator );
		}

		public override string ToString()
		{
			return title;
		}

		#endregion
		//-------------------------------------------------------------------------------------------------
		#region Private Methods

		private bool GetStringValueDelegate( MailItem item, out string value )
		{
			// The finally block turns any null into an empty string, so callers always get a
			// non-null value. This holds even when the method returns false or ConvertTo throws.
			value = null;
			try
			{
				object obj = null;
				// Returns false for a null item, a failed read or a null value.
				if( item == null || !TryGetValue( item, out obj ) || obj == null )
					return false;

				value = obj as string;
				if( value != null )
					return true;

				// Strings pass through unchanged. Other values are converted by their
				// TypeConverter; if getting the converter throws, Convert.ToString is used
				// instead. A converter result that is not a string becomes empty.
				TypeConverter converter = null;
				try
				{
					converter = TypeDescriptor.GetConverter( obj );
				}
				catch
				{
					value = Convert.ToString( obj );
					return true;
				}

				if( converter != null )
					value = converter.ConvertTo( obj, typeof( string ) ) as string ?? string.Empty;
				else
					value = Convert.ToString( obj );
				return true;
			}
			finally
			{
				if( value == null )
					value = string.Empty;
			}
		}

		#endregion
	}

	public class CategoryMailField : MailField
	{
		#region Constructors

		public CategoryMailField( string name, string title, ParameterType type, bool nullable, GetMailFieldValueDelegate getValueDelegate )
			: base( name, title, type, nullable, getValueDelegate )
		{
		}

		#endregion
		//-------------------------------------------------------------------------------------------------
		#region Methods

		public override List<ComparisonOperator> GetComparisonOperators()
		{
			// Category fields ignore the ParameterType and the nullable flag and offer only the
			// category operators.
			var operators = new List<ComparisonOperator>
			{
				MailOperator.EqualMailCategory,
				MailOperator.NotEqualMailCategory,
				MailOperator.ContainsMailCategory,
				MailOperator.NotContainsMailCategory,
				MailOperator.IsOneOfMailCategory,
				MailOperator.IsNotOneOfMailCategory,
			};
			return operators;
		}

		public override string ConvertToString( object value )
		{
			// A category is written as its Guid, so Parse can find it again even after a rename.
			// Other values use the type's conversion.
			MailCategory category = value as MailCategory;
			if( category != null )
				return category.Guid.ToString();

			return base.ConvertToString( value );
		}

		public override object Parse( ServerConnection connection, string str, IFormatProvider provider = null, ComparisonOperator @operator = null )
		{
			Guid guid;
			// A Guid string is looked up by Guid and anything else by name, both through the
			// connection's CategoryManager. The lookup loads its list if needed and gives null
			// when nothing matches.
			if( Guid.TryParse( str, out guid ) )
				return connection.Mail.CategoryManager.Find( guid );

			return connection.Mail.CategoryManager.Find( str );
		}

		#endregion
	}

	public class ContainsMailCategoryOperator : CustomComparisonOperator
	{
		#region Properties

		internal override OperationType ServerOperationType
		{
			get { return OperationType.ContainsMailCategory; }
		}

		public override bool RequireValueList
		{
			get { return true; }
		}

		#endregion
		//-------------------------------------------------------------------------------------------------
		#region Methods

		public override string ToString()
		{
			return Strings.Texts.ContainsMailCategoryOperationText;
		}

		public override bool Compare( object firstOperand, object secondOperand )
		{
			// Only a MailCategoryCollection can match; any other first operand gives false.
			MailCategoryCollection mailCategoryCollection = firstOperand as MailCategoryCollection;
			if( mailCategoryCollection != null )
			{
				List<MailCategory> mailCategoryCollectionSecond = new List<MailCategory>( 1 );
				// The second operand becomes a list. An enumerable keeps only its MailCategory
				// elements, so a string yields none. A single category becomes a list of one, and
				// anything else becomes an empty list.
				if( secondOperand is System.Collections.IEnumerable )
					mailCategoryCollectionSecond = System.Linq.Enumerable.ToList( System.Linq.Enumerable.OfType<MailCategory>( (System.Collections.IEnumerable)secondOperand ) );
				else
				{
					MailCategory mailCategory = secondOperand as MailCategory;
					if( mailCategory != null )
						mailCategoryCollectionSecond.Add( mailCategory );
				}

				// An item without categories matches only an empty request. Otherwise every
				// requested category must be on the item by Guid, and an empty request gives true.
				// For item {A, B}, request {A} gives true and {A, C} gives false.
				if( mailCategoryCollection.Count == 0 )
					return mailCategoryCollectionSecond.Count == 0;

				foreach( var x in mailCategoryCollectionSecond )
				{
					if( !mailCategoryCollection.Any( c => c.Guid == x.Guid ) )
						return false;
				}
				return true;
			}

			return false;
		}

		internal override SelroLia.DOCs.Data.Search.TermGroupItem GetServerItem( Term source, MacroContext formulaContext )
		{
			var searchTerm = source.CreateSearchTerm();
			searchTerm.Operation = ServerOperationType;

			// Each value of a collection becomes a string through ValuesHelper.GetStringValue. A
			// value that is not a collection leaves the list empty.
			var values = source.GetValueForSearch( formulaContext ) as System.Collections.ICollection;
			List<string> strValues = new List<string>();
			var operandListValue = SelroLia.DOCs.Data.Search.ValueListOperand.Create( strValues );
			if( values != null )
			{
				foreach( object value in values )
				{
					string valueStr = ValuesHelper.GetStringValue( value );
					strValues.Add( valueStr );
				}
			}
			searchTerm.Second = operandListValue;
			return searchTerm;
		}

		#endregion
	}

	public class EqualMailCategoryOperator : CustomComparisonOperator
	{
		#region Properties

		public override ComparisonOperatorType Type
		{
			get { return ComparisonOperatorType.Equal; }
		}

		public override bool RequireValueList
		{
			get { return false; }
		}

		internal override OperationType ServerOperationType
		{
			get { return OperationType.Equal; }
		}

		#endregion
		//-------------------------------------------------------------------------------------------------
		#region Methods

		public override string ToString()
		{
			return "=";
		}

		public override bool Compare( object firstOperand, object secondOperand )
		{
			MailCategoryCollection mailCategoryCollection = firstOperand as MailCategoryCollection;
			if( mailCategoryCollection != null )
			{
				List<MailCategory> mailCategoryCollectionSecond = new List<MailCategory>( 1 );
				if( secondOperand is System.Collections.IEnumerable )
					mailCategoryCollectionSecond = System.Linq.Enumerable.ToList( System.Linq.Enumerable.OfType<MailCategory>( (System.Collections.IEnumerable)secondOperand ) );
				else
				{
					MailCategory mailCategory = secondOperand as MailCategory;
					if( mailCategory != null )
						mailCategoryCollectionSecond.Add( mailCategory );
				}

				// Equality means the same count and every requested category found by Guid, so
				// order does not matter. For example, item {A, B} equals request {B, A}.
				if( mailCategoryCollection.Count != mailCategoryCollectionSecond.Count )
					return false;
				foreach( MailCategory mailCategory in mailCategoryCollectionSecond )
				{
					if( mailCategoryCollection.Find( mailCategory.Guid ) == null )
						return false;
				}
				return true;
			}

			return false;
		}

		internal override SelroLia.DOCs.Data.Search.TermGroupItem GetServerItem( Term source, MacroContext formulaContext )
		{
			// Unlike the contains operator, this sends one value, converted by the term's
			// GetServerTermValue.
			object serverValue = source.GetServerTermValue( source.GetValueForSearch( formulaContext ) );

			var searchTerm = source.CreateSearchTerm();
			searchTerm.Operation = ServerOperationType;
			searchTerm.Second = SelroLia.DOCs.Data.Search.ValueOperand.Create( serverValue );
			return searchTerm;
		}

		#endregion
	}

	/// <summary>
	/// Reuses IsOneOfMailCategoryOperator but sends IsNotOneOf to the server and negates the local
	/// comparison result.
	/// </summary>
	public class IsNotOneOfMailCategoryOperator : IsOneOfMailCategoryOperator
	{
		#region Properties

		internal override OperationType ServerOperationType
		{
			get { return OperationType.IsNotOneOf; }
		}

		#endregion
		//-------------------------------------------------------------------------------------------------
		#region Methods

		public override string ToString()
		{
			return Strings.Texts.IsNotOneOf;
		}

		public override bool Compare( object firstOperand, object secondOperand )
		{
			return !base.Compare( firstOperand, secondOperand );
		}

		#endregion
	}
}
