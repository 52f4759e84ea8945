using System;
using System.ComponentModel;
using System.Runtime.Serialization;
using System.Xml.Serialization;

namespace SelroLia.DOCs.Data
{
	/// <summary>
	/// Класс, описывающий информацию о диапазоне параметров
	/// </summary>
	[DataContract]
	[XmlType("RangeInfo")]
	public class RangeInfo : ICloneable
	{
		/// <summary>
		/// Конструктор
		/// </summary>
		public RangeInfo()
		{
			// Name starts empty to match DefaultValue(""); Key stays null until set.
			this.Name = String.Empty;
		}

		/// <summary>
		/// Идентифкатор записи
		/// </summary>
		[DataMember( Order = 1, EmitDefaultValue = false )]
		public virtual GuidKey Key { get; set; }

		/// <summary>
		/// Название диапазона
		/// </summary>
		[DataMember( Order = 2, EmitDefaultValue = false )]
		[DefaultValue("")]
		[XmlAttribute]
		public virtual string Name { get; set; }

		/// <summary>
		/// Идентифкатор минимального параметра диапазона
		/// </summary>
		[DataMember( Order = 3, EmitDefaultValue = false )]
		[DefaultValue(0)]
		[XmlAttribute]
		public virtual int MinParameterId { get; set; }

		/// <summary>
		/// Идентифкатор максимального параметра диапазона
		/// </summary>
		[DataMember( Order = 4, EmitDefaultValue = false )]
		[DefaultValue(0)]
		[XmlAttribute]
		public virtual int MaxParameterId { get; set; }

		/// <summary>
		/// Создает полную копию объекта
		/// </summary>
		/// <returns>Копию объекта</returns>
		public object Clone()
		{
			// Builds a new GuidKey from the current one so the copy does not share its key object.
			return new RangeInfo
				{
					Key = new GuidKey( this.Key ),
					Name = this.Name,
					MinParameterId = this.MinParameterId,
					MaxParameterId = this.MaxParameterId,
				};
		}
	}
}
