using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.Serialization;
using System.Xml.Serialization;

namespace SelroLia.DOCs.Data
{
	/// <summary>
	/// Клас, що описує значення параметра типу "Список"
	/// </summary>
	[DataContract]
	[KnownType(typeof(UpdatedParameterListValue))]
	[XmlType("ListValue")]
	public class ParameterListValue : ICloneable
	{
		/// <summary>
		/// Конструктор за замовчуванням
		/// </summary>
		public ParameterListValue()
		{
			// Both strings start empty so a fresh value matches the DefaultValue("") attributes
			// and is never null.
			this.Name = this.Value = string.Empty;
		}

		/// <summary>
		/// Ідентифікатор запису
		/// </summary>
		[DataMember( Order = 1, EmitDefaultValue = false )]
		[XmlAttribute]
		public virtual Guid Key { get; set; }

		/// <summary>
		/// Назва запису в списку
		/// </summary>
		[DataMember( Order = 2, EmitDefaultValue = false )]
		[DefaultValue("")]
		[XmlAttribute]
		public virtual string Name { get; set; }

		/// <summary>
		/// Значення, що зберігається в списку для даного запису
		/// </summary>
		[DataMember( Order = 3, EmitDefaultValue = false )]
		[DefaultValue("")]
		public virtual string Value { get; set; }

		/// <summary>
		/// Icon bytes are left null by default and, with EmitDefaultValue off, a null icon is not
		/// written to the data contract.
		/// </summary>
		[DataMember( Order = 4, EmitDefaultValue = false )]
		[DefaultValue(null)]
		public virtual byte[] Icon { get; set; }

		/// <summary>
		/// Створює новий об'єкт, який є копією даного
		/// </summary>
		/// <returns></returns>
		public object Clone()
		{
			// The Icon array reference is shared with the copy, not duplicated, so changing its
			// bytes affects both values.
			return new ParameterListValue()
			{
				Key = this.Key,
				Name = this.Name,
				Value = this.Value,
                Icon = this.Icon,
			};
		}

		/// <summary>
		/// Builds an update record with the given position, leaving Deleted false.
		/// </summary>
		public UpdatedParameterListValue GetUpdated(int order)
		{
			// Icon is passed by reference here as in Clone.
			return new UpdatedParameterListValue() { Key = this.Key, Name = this.Name, Value = this.Value, Icon = this.Icon, Order = order };
		}
	}

	/// <summary>
	/// Plain list of list values; element order is the order shown to users and is turned into
	/// Order by GetUpdatedValues.
	/// </summary>
	[CollectionDataContract]
	public class ParameterListValueCollection : List<ParameterListValue>, ICloneable
	{
		public ParameterListValueCollection() : base() { }
		public ParameterListValueCollection(int capacity) : base(capacity) { }

		/// <summary>
		/// Створює нову колекцію, що є копією даної
		/// </summary>
		/// <returns></returns>
		public object Clone()
		{
			// Capacity is preset to Count so the copy never grows while being filled.
			ParameterListValueCollection listValueCollection = new ParameterListValueCollection(this.Count);
			this.ForEach(listValue => { listValueCollection.Add((ParameterListValue)listValue.Clone()); });
			return listValueCollection;
		}

		/// <summary>
		/// Numbers the values by position, starting at 0: three values get Order 0, 1 and 2. The
		/// counter is captured by the lambda, so each enumeration must run once, as ToList does
		/// here.
		/// </summary>
		public List<UpdatedParameterListValue> GetUpdatedValues()
		{
			int order = 0;
			return this.Select( listValue => listValue.GetUpdated(order++) ).ToList();
		}
	}

	/// <summary>
	/// An update record for a list value; it is a KnownType of ParameterListValue so it can travel
	/// where the base type is declared.
	/// </summary>
	[DataContract]
	public class UpdatedParameterListValue : ParameterListValue
	{
		public UpdatedParameterListValue() : base()
		{
			// -1 marks a value with no position; GetUpdated always sets 0 or more.
			this.Order = -1;
		}

		/// <summary>
		/// Data member orders start at 100 to stay after the base members 1 to 4 and leave room for
		/// new base members.
		/// </summary>
		[DataMember(Order = 100, EmitDefaultValue = false)]
		public virtual bool Deleted { get; set; }

		[DataMember(Order = 101, EmitDefaultValue = false)]
		public virtual int Order { get; set; }
	}
}
