using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Resources;
using System.Runtime.Serialization;
using System.Xml.Serialization;
using SelroLia.DOCs.Common;
using SelroLia.DOCs.Common.Extensions;
using SelroLia.DOCs.Resources;

namespace SelroLia.DOCs.Data
{
	/// <summary>
	/// Коллекция, содержащая описания параметров и их значений
	/// </summary>
	[CollectionDataContract]
	[XmlInclude(typeof(ParameterInfo))]
	[XmlInclude(typeof(ExtendedParameterInfo))]
	public class ParameterInfoCollection : List<ParameterInfo>, ICloneable
	{
		/// <summary>
		/// Конструктор коллекции
		/// </summary>
		public ParameterInfoCollection() : base() { }

		/// <summary>
		/// Конструктор коллекции
		/// </summary>
		/// <param name="capacity">Начальная ёмкость - количество элементов, которое может содержать создаваемая коллекция до реального использования</param>
		public ParameterInfoCollection(int capacity) : base(capacity) { }

		/// <summary>
		/// Конструктор коллекции
		/// </summary>
		/// <param name="collection">
		/// Коллекция, каждый элемент которой будет использоваться для инициализации элемента создаваемой коллекции.
		/// Элементы сохраняются в новой коллекции в том же порядке, в котором они содержатся в переданной коллекции.
		/// </param>
		public ParameterInfoCollection(IEnumerable<ParameterInfo> collection) : base(collection) { }

		/// <summary>
		/// Field names are compared ignoring case, as in Find(string).
		/// </summary>
		public bool Contains(string field)
		{
			return this.Find(field) != null;
		}

		public bool Contains(SystemFields field)
		{
			return this.Find(field) != null;
		}
		
		public bool Contains(int id)
		{
			return this.Find(id) != null;
		}

		public bool Contains(Guid guid)
		{
			return this.Find(guid) != null;
		}

		/// <summary>
		/// Id 0 is treated as no key and never matches, even if an element has Id 0.
		/// </summary>
		public ParameterInfo Find(int id)
		{
			return id == 0 ? null : this.FirstOrDefault(info => info.Key.Id == id);
		}

		public ParameterInfo Find(Guid guid)
		{
			// Guid.Empty is treated as no key and never matches.
			return guid == Guid.Empty ? null : this.FirstOrDefault(info => info.Key.Guid == guid);
		}

		/// <summary>
		/// The enum value is turned into its field name and matched like a string field.
		/// </summary>
		public ParameterInfo Find<TEnum>( TEnum field )
			where TEnum : struct, Enum
		{
			return Find(field.EnumToString());
		}

		public ParameterInfo Find( string field )
		{
			// Returns the first match only; duplicate field names after the first are never found.
			return this.FirstOrDefault(info => string.Compare(info.FieldName, field, true) == 0);
		}

		public IEnumerable<int> GetIDs()
		{
			// Deferred: the ids are read from the collection each time the result is enumerated.
			return this.Select(p => p.Key.Id);
		}

		public IEnumerable<int> GetGroupIDs()
		{
			// Each group id appears once, in order of first appearance.
			return this.Select(p => p.GroupId).Distinct();
		}

		/// <summary>
		/// Создает и возвращает новую коллекцию, являющуюся копией даной
		/// </summary>
		/// <returns></returns>
		public object Clone()
		{
			ParameterInfoCollection result = new ParameterInfoCollection(Count);

			// Each parameter is cloned, so the copy shares no ParameterInfo objects with this
			// collection.
			this.ForEach(parameter => result.Add((ParameterInfo)parameter.Clone()));

			return result;
		}

	}
}
