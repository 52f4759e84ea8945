using System;
using System.ComponentModel;
using System.Xml.Serialization;
using SelroLia.DOCs.Model.References;

namespace SelroLia.Reporting.Bom
{
	/// <summary>
	/// A report-wide parameter kept as XML attributes; the type is stored by assembly-qualified
	/// name.
	/// </summary>
	public class ReportGlobalParameter
	{
		#region private fields

		private Type _dataType;
		private GlobalParameterType _parameterType;
		private string _dataTypeName;

		#endregion

		public ReportGlobalParameter()
		{
			Tag = string.Empty;
			ParameterName = string.Empty;
			DataType = typeof(string);
			Format = string.Empty;
		}

		#region public properties

		/// <summary>
		/// Возвращает или задает Tag глобального параметра
		/// </summary>
		[XmlAttribute]
		[DefaultValue("")]
		public string Tag { get; set; }

		/// <summary>
		/// Возвращает или задает отображаемое имя глобального параметра
		/// </summary>
		[XmlAttribute]
		[DefaultValue("")]
		public string ParameterName { get; set; }

		/// <summary>
		/// Возвращает или задает тип глобального параметра
		/// </summary>
		[XmlAttribute]
		[DefaultValue(GlobalParameterType.Constant)]
		public GlobalParameterType ParameterType
		{
			get
			{
				return _parameterType;
			}
			// TypeReference is never stored; it is replaced by
			// CurrentOrPreviousPurchasingCooperationOrder.
			set
			{
				if (value == GlobalParameterType.TypeReference)
				{
					_parameterType = GlobalParameterType.CurrentOrPreviousPurchasingCooperationOrder;
				}
				else
				{
					_parameterType = value;
				}
			}
		}

		/// <summary>
		/// Возвращает или задает специальный тип параметра
		/// </summary>
		[XmlAttribute]
		[DefaultValue(BomSpecialParameterType.NotSpecial)]
		public BomSpecialParameterType SpecialType { get; set; }

		/// <summary>
		/// Возвращает или задает тип данных глобального параметра
		/// </summary>
		[XmlIgnore]
		public Type DataType
		{
			// The Type is resolved lazily from its name and cached; Type.GetType returns null when
			// the name cannot be resolved, so this may be null.
			get
			{
				if (_dataType == null && !string.IsNullOrEmpty(DataTypeName))
				{
					_dataType = Type.GetType(DataTypeName);
				}

				return _dataType;
			}
			set
			{
				string newTypeName = value == null ? string.Empty : value.AssemblyQualifiedName;

				// Setting the same type keeps the cached Type; null stores an empty name.
				if (string.Compare(newTypeName, DataTypeName) == 0)
				{
					return;
				}

				_dataType = value;
				_dataTypeName = newTypeName;
			}
		}

		/// <summary>
		/// Возвращает или задает имя типа данных глобального параметра
		/// </summary>
		[XmlAttribute]
		[DefaultValue("")]
		public string DataTypeName
		{
			get
			{
				return _dataTypeName;
			}
			set
			{
				_dataTypeName = value == null ? string.Empty : value;
				// A new name clears the cached Type so the next read resolves it again.
				_dataType = null;
			}
		}

		/// <summary>
		/// Возвращает или задает формат отображения глобального параметра
		/// </summary>
		[XmlAttribute]
		[DefaultValue("")]
		public string Format { get; set; }

		/// <summary>
		/// Возвращает или задает специальный тип параметра
		/// </summary>
		/// <value>Тип спец. параметра</value>
		[XmlAttribute]
		[DefaultValue(BomSpecialParameterType.NotSpecial)]
		public BomSpecialParameterType Special
		{
			get
			{
				return SpecialType;
			}
			// Setting Special also sets ParameterType: NotSpecial gives Constant, anything else
			// TablePart. SpecialType alone does not.
			set
			{
				SpecialType = value;
				if (value == BomSpecialParameterType.NotSpecial)
				{
					ParameterType = GlobalParameterType.Constant;
				}
				else
				{
					ParameterType = GlobalParameterType.TablePart;
				}
			}
		}

		#endregion
	}
}
