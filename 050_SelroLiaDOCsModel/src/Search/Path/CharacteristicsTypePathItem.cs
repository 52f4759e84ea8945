/*
 * A path step for one characteristic class, placed under a CharacteristicsTypesPathItem. The
 * class's data type chooses the operators offered and which typed value property of a
 * CharacteristicReferenceObject Match compares. Term values pass through unchecked and unconverted
 * here. They are converted only at match time, by the ParameterInfo of the chosen parameter. In a
 * server search the step targets characteristics, with the class's Id as the parameter id.
 */
using System;
using System.Collections.Generic;
using SelroLia.DOCs.Data.Search;
using SelroLia.DOCs.Model.Configuration;
using SelroLia.DOCs.Model.Parameters;
using SelroLia.DOCs.Model.References;
using SelroLia.DOCs.Model.References.Characteristics;
using SelroLia.DOCs.Model.References.ObjectsInstances;
using SelroLia.DOCs.Model.Structure;
using SelroLia.DOCs.Resources.Strings;

namespace SelroLia.DOCs.Model.Search.Path
{
	public class CharacteristicsTypePathItem : PathItem
	{
		#region Константы

		internal static readonly IconImage ItemIcon = IconImage.Get( "Categories_small" );

		#endregion

		#region Конструкторы

		internal CharacteristicsTypePathItem( CharacteristicsTypesPathItem parent, CharacteristicClassReferenceObject type )
			: base( parent )
		{
			if ( parent == null )
				throw new ArgumentNullException( nameof( parent ) );
			CharacteristicsType = type ?? throw new ArgumentNullException( nameof( type ) );
		}

		#endregion

		#region Свойства

		public override IconImage Icon => ItemIcon;

		public CharacteristicClassReferenceObject CharacteristicsType { get; }

		/// <summary>
		/// The cast goes through int, so the two enums must share numeric values.
		/// </summary>
		public CharacteristicsDataType CharacteristicsDataType => (CharacteristicsDataType)(int)CharacteristicsType.DataType;

		public override string Name => CharacteristicsType.Name;

		public override PathItemType Type => PathItemType.CharacteristicsType;

		#endregion

		#region Общие методы

		protected override PathItem Clone( PathItem parent )
		{
			return new CharacteristicsTypePathItem( (CharacteristicsTypesPathItem)parent, CharacteristicsType );
		}

		protected override List<PathItem> GetItems()
		{
			return new List<PathItem>();
		}

		protected override List<ComparisonOperator> GetOperators()
		{
			// String maps to the VarChar operators and Date to the DateTime operators. A range of
			// values throws, and any unknown type gets no operators.
			switch ( CharacteristicsDataType )
			{
				case CharacteristicsDataType.Int: return ParameterType.Int.GetComparisonOperators();
				case CharacteristicsDataType.Float: return ParameterType.Float.GetComparisonOperators();
				case CharacteristicsDataType.String: return ParameterType.VarChar.GetComparisonOperators();
				case CharacteristicsDataType.Boolean: return ParameterType.Boolean.GetComparisonOperators();
				case CharacteristicsDataType.Date: return ParameterType.DateTime.GetComparisonOperators();
				case CharacteristicsDataType.RangeOfValues: throw new NotImplementedException();
				default: return new List<ComparisonOperator>();
			}
		}

		/// <summary>
		/// Every value is accepted, and nothing throws even when throwOnError is set.
		/// </summary>
		internal override bool IsValidTermValue( object value, ReferenceObjectTerm term, bool throwOnError )
		{
			return true;
		}

		/// <summary>
		/// Name mode gives the class name; other modes give the class Guid as text.
		/// </summary>
		internal override string Serialize( ObjectSerializationMode mode )
		{
			return mode == ObjectSerializationMode.Name
				? Name
				: CharacteristicsType.Guid.ToString();
		}

		internal override string SerializeTermValue( object value, ObjectSerializationMode mode )
		{
			return value?.ToString();
		}

		internal override object GetServerTermValue( object value )
		{
			return value;
		}

		internal override object ParseTermValue( string value )
		{
			return value;
		}

		internal override void AddToSearchField( SearchField searchField )
		{
			// The base AddToSearchField is not called, so only these two fields are set here.
			searchField.ParameterId = CharacteristicsType.Id;
			searchField.SearchTarget = SearchTargets.Characteristics;
		}

		internal override PathItem FindCopyInParent( PathItem parent )
		{
			if ( parent == null )
				throw new ArgumentNullException( nameof( parent ) );

			// If the class is not found, this throws with the class name as the message.
			var item = parent.FindChildItem<CharacteristicsTypePathItem>( CharacteristicsType );
			if ( item == null )
				throw new InvalidOperationException( CharacteristicsType.Name );

			return item;
		}

		/// <summary>
		/// Objects that are not characteristics never match. Range-of-values and unknown types also
		/// return false, although GetOperators throws for a range. Example: for an Int class,
		/// ValueInteger.Value is compared with the term value converted by ValueInteger's
		/// ParameterInfo.
		/// </summary>
		internal override bool Match( int index, ReferenceObject @object, ComplexHierarchyLink link, ReferenceObjectInstance objectInstance, ComparisonOperator @operator, object value )
		{
			if ( !( @object is CharacteristicReferenceObject characteristic ) )
				return false;
			Parameter characteristicValue;
			switch ( CharacteristicsDataType )
			{
				case CharacteristicsDataType.Int: characteristicValue = characteristic.ValueInteger; break;
				case CharacteristicsDataType.Float: characteristicValue = characteristic.ValueReal; break;
				case CharacteristicsDataType.String: characteristicValue = characteristic.ValueString; break;
				case CharacteristicsDataType.Boolean: characteristicValue = characteristic.ValueYesNo; break;
				case CharacteristicsDataType.Date: characteristicValue = characteristic.ValueDate; break;
				case CharacteristicsDataType.RangeOfValues: return false;
				default: return false;
			}
			return @operator.Compare( characteristicValue.Value, characteristicValue.ParameterInfo.ConvertTermValue( value ) );
		}

		protected override bool EqualsCore( PathItem other )
		{
			// Equality uses == on the class object, and the hash comes from that same object, so
			// the two stay consistent.
			return other is CharacteristicsTypePathItem item
				&& CharacteristicsType == item.CharacteristicsType;
		}

		protected override int GetHashCodeCore()
		{
			return CharacteristicsType.GetHashCode();
		}

		#endregion
	}
}
