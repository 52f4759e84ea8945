/*
 * Holds the type-level attributes of nomenclature types. For object types there is one attribute
 * per eligible parameter of the hierarchy group, and its value is the default that
 * FillComplexLinkDefaultParameters writes into new hierarchy links. A value assigned to an
 * attribute is converted to the parameter's language type, and XML output is written only when the
 * value differs from the parameter default.
 */
using System;
using System.Xml;

#pragma warning disable 612, 618

namespace SelroLia.DOCs.Model.References.Nomenclature
{
	using Classes;
	using Data;
	using Parameters;
	using Structure;
	using Model.Structure.Builders;
	using ParameterInfo = SelroLia.DOCs.Model.Structure.ParameterInfo;

	public class NomenclatureTypeAttributes : ClassObjectAttributes
	{
		[Obsolete]
		public const string DefaultNewObjectFolderAttributeName = "DefaultNewObjectFolder";

		/// <summary>
		/// Skips system and blob parameters, names rejected by IsValid, and any field named
		/// DefaultNewObjectFolder in any letter case, since that name is kept for its own
		/// attribute. Each attribute is keyed by the field name.
		/// </summary>
		internal NomenclatureTypeAttributes( NomenclatureType type ) : base( type )
		{
			// Дополнительные атрибуты
			if ( type.IsObject )
			{
				foreach (var parameter in type.Classes.Owner.HierarchyGroup.Parameters)
				{
					if (
						!parameter.IsSystem &&
						!parameter.Type.IsBlob &&
						IsValid( parameter.FieldName ) &&
						String.Compare(parameter.FieldName, DefaultNewObjectFolderAttributeName, true) != 0 )
					{
						AddAttribute( parameter.FieldName, new NomenclatureTypeAttribute( parameter ) );
					}
				}
			}
		}

		internal NomenclatureTypeAttributes( ClassObjectBuilder builder ) : base( builder ) { }

		[Obsolete]
		public DefaultNewObjectFolderAttribute DefaultNewObjectFolder
		{
			get
			{
				// Gives null when the attribute is absent. The cast throws if a different
				// attribute type is stored under that name.
				if ( !TryGetAttribute( DefaultNewObjectFolderAttributeName, out ClassObjectAttribute value ) )
				{
					return null;
				}
				return (DefaultNewObjectFolderAttribute)value;
			}
		}
	}

	public class NomenclatureTypeAttribute : SelroLia.DOCs.Model.Classes.ClassObjectAttribute
	{
		private object _value;

		private NomenclatureTypeAttribute()
		{
		}

		internal NomenclatureTypeAttribute( ParameterInfo hierarchyParameter )
		{
			HierarchyParameter = hierarchyParameter;

			_value = HierarchyParameter.DefaultValue;
		}

		public ParameterInfo HierarchyParameter { get; private set; }

		public override bool IsSystem => true;
		public override bool CanChangeCaption => false;
		public override string Caption
		{
			get => HierarchyParameter.Name;
			set => throw new NotSupportedException();
		}
		
		/// <summary>
		/// Read-only attributes reject assignment. A non-null value of another type is passed
		/// through Convert.ChangeType, so an int 5 on a double parameter is stored as 5.0, and that
		/// conversion can throw. A DateTimeParameterOffset on a date-time parameter is kept as it
		/// is, so the offset is resolved only when a link is created. Assigning an equal value does
		/// not call SetModified.
		/// </summary>
		public override object Value
		{
			get => _value;
			set
			{
				if ( IsReadOnly )
				{
					throw new NotSupportedException();
				}

				if ( value != null )
				{
					var type = value.GetType();

					if ( type != HierarchyParameter.Type.LanguageType )
					{
						if ( !HierarchyParameter.Type.IsDateTime || !( value is DateTimeParameterOffset ) )
						{
							value = Convert.ChangeType( value, HierarchyParameter.Type.LanguageType );
						}
					}
				}

				if ( Equals( _value, value ) )
				{
					return;
				}

				_value = value;
				SetModified();
			}
		}

		public override bool CanRemove => false;

		/// <summary>
		/// The default is restored first, so an empty element leaves the parameter default in
		/// place.
		/// </summary>
		protected override void ReadXml( XmlReader reader )
		{
			_value = HierarchyParameter.DefaultValue;

			bool isEmpty = reader.IsEmptyElement;

			reader.ReadStartElement();

			if ( isEmpty )
			{
				return;
			}

			HierarchyParameter.Type.TryParseDefaultValueString( reader.ReadContentAsString(), HierarchyParameter, out _value );

			reader.ReadEndElement();
		}

		/// <summary>
		/// Nothing is written when the value equals the default. ReadXml turns an empty element
		/// back into that default.
		/// </summary>
		protected override void WriteXml( XmlWriter writer )
		{
			if ( Equals( _value, HierarchyParameter.DefaultValue ) )
			{
				return;
			}

			writer.WriteValue( HierarchyParameter.Type.ConvertToString( _value ) );
		}

		/// <summary>
		/// The clone refers to the same hierarchy parameter and value, and is built through the
		/// private constructor.
		/// </summary>
		public override ClassObjectAttribute Clone()
		{
			return new NomenclatureTypeAttribute
			{
				HierarchyParameter = this.HierarchyParameter,
				_value = this._value
			};
		}
	}
}
