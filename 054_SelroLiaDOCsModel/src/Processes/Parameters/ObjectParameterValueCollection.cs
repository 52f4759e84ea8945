/*
 * Holds the parameter value sets recorded for one object, which is identified by its Guid and, in
 * the new XML schema, by a path of link groups leading down from its master object. The object is
 * looked up lazily through the owning handler data and the result is cached. Add, Remove and Clear
 * raise a change flag that only SetChanged(false) lowers. The collection reads and writes itself
 * as XML and skips value sets that carry no data.
 */
#nullable disable

using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;

using SelroLia.DOCs.Common;
using SelroLia.DOCs.Model.Configuration;
using SelroLia.DOCs.Model.Processes.Objects;
using SelroLia.DOCs.Model.References;
using SelroLia.DOCs.Model.Search.Path;

namespace SelroLia.DOCs.Model.Processes.Parameters
{
	[Serializable]
	internal sealed class ObjectParameterValueCollection : ICollection<ParameterValueCollection>, IXmlSerializable
	{
		/// <summary>
		/// Name of the element that WriteXml opens around the object's data when the writer uses
		/// the new schema.
		/// </summary>
		internal const string HandlerString = "Handler";

		private const string _objectString = "Object";
		private const string _pathString = "Path";
		private const string _parameterValueCollectionString = "ParameterValueCollection";

		/// <summary>
		/// Handler data that resolves ObjectGuid and Path to an object; without it ReferenceObject
		/// stays null unless it is set directly.
		/// </summary>
		private readonly ProcedureEventHandlersData _owner;

		/// <summary>
		/// Wrapped in a Tuple so that a lookup that found nothing is cached too: null means not
		/// looked up yet, while a tuple holding null means looked up and not found.
		/// </summary>
		private Tuple<ReferenceObject> _referenceObject;

		/// <summary>
		/// Created on first use through ParameterValues; Clear sets it back to null.
		/// </summary>
		private List<ParameterValueCollection> _parameterValues;
		private bool _isChanged;

		public ObjectParameterValueCollection()
		{
		}

		public ObjectParameterValueCollection(ServerConnection connection)
		{
			Connection = connection ?? throw new ArgumentNullException(nameof(connection));
		}

		public ObjectParameterValueCollection(ProcedureEventHandlersData owner)
		{
			_owner = owner ?? throw new ArgumentNullException(nameof(owner));

			Connection = owner.Connection;
		}

		/// <summary>
		/// The object is known here, so ReferenceObject never needs a lookup; no owner is kept.
		/// </summary>
		public ObjectParameterValueCollection(ReferenceObject ro)
		{
			if (ro == null)
				throw new ArgumentNullException(nameof(ro));

			Connection = ro.Reference.Connection;
			ObjectGuid = ro.Guid;
			ReferenceObject = ro;
		}

		/// <summary>
		/// Value sets are deep-copied through their own copy constructor, while the cached object
		/// tuple is shared; the flag that each Add raises is cleared at the end, so the clone
		/// itself starts unchanged.
		/// </summary>
		public ObjectParameterValueCollection(ObjectParameterValueCollection source)
		{
			if (source == null)
				throw new ArgumentNullException(nameof(source));

			Connection = source.Connection;
			ObjectGuid = source.ObjectGuid;

			_owner = source._owner;
			_referenceObject = source._referenceObject;

			foreach (ParameterValueCollection value in source)
				Add(new ParameterValueCollection(value));

			_isChanged = false;
		}

		[XmlIgnore]
		public ServerConnection Connection { get; }

		public Guid ObjectGuid
		{
			get;
			private set;
		}

		public string Path
		{
			get;
			private set;
		}

		public ReferenceObject ReferenceObject
		{
			get
			{
				// The lookup runs on the first read only; later reads return the cached result,
				// even when it is null.
				if (_referenceObject == null)
				{
					if (_owner == null)
						_referenceObject = Tuple.Create<ReferenceObject>(null);
					else
						_referenceObject = Tuple.Create(_owner.FindObject(ObjectGuid, Path));
				}

				return _referenceObject.Item1;
			}
			// Assigning null drops the cache, so the next read looks the object up again through
			// the owner.
			internal set => _referenceObject = value == null ? null : Tuple.Create(value);
		}

		private List<ParameterValueCollection> ParameterValues => _parameterValues ??= new List<ParameterValueCollection>();

		public bool IsChanged
		{
			// Also true when any contained value set reports a change of its own.
			get => _isChanged || ParameterValues.Any(v => v.IsChanged);

			// Can only raise the flag: once _isChanged is true, assigning false is ignored, so
			// only SetChanged(false) clears it.
			private set
			{
				if (_isChanged)
					return;

				_isChanged = value;
			}
		}

		public int Count => ParameterValues.Count;

		/// <summary>
		/// False for a missing or empty list and when no value set carries data; WriteXml then
		/// writes nothing.
		/// </summary>
		internal bool HaveData => _parameterValues != null && _parameterValues.Count > 0 && _parameterValues.Any(v => v.HaveData);

		public bool IsReadOnly => ((ICollection<ParameterValueCollection>)ParameterValues).IsReadOnly;

		/// <summary>
		/// true marks only this collection; false clears this flag and the flag of every value set,
		/// so IsChanged becomes false as a whole.
		/// </summary>
		internal void SetChanged(bool value)
		{
			if (value)
			{
				_isChanged = true;

				return;
			}

			_isChanged = false;

			foreach (ParameterValueCollection parameterValues in this)
				parameterValues.SetChanged(value);
		}

		public void Add(ParameterValueCollection item)
		{
			if (item == null)
				throw new ArgumentNullException(nameof(item));

			// The duplicate check is by reference or by an equal Parameter, so a second value set
			// for the same parameter is rejected even when it is a different instance.
			if (Contains(item))
				throw new InvalidOperationException("parameter exist");

			ParameterValues.Add(item);

			IsChanged = true;
		}

		public void Clear()
		{
			ParameterValues.Clear();
			// Dropping the list makes HaveData false at once; ParameterValues recreates an empty
			// list on next use.
			_parameterValues = null;

			IsChanged = true;
		}

		public bool Contains(ParameterValueCollection item)
		{
			if (item == null)
				return false;

			return ParameterValues.Contains(item) || ParameterValues.Any(o => o.Parameter == item.Parameter);
		}

		public void CopyTo(ParameterValueCollection[] array, int arrayIndex)
		{
			ParameterValues.CopyTo(array, arrayIndex);
		}

		public bool Remove(ParameterValueCollection item)
		{
			// The flag is raised only when something was actually removed.
			bool result = ParameterValues.Remove(item);
			if (result)
				IsChanged = true;

			return result;
		}

		public ObjectParameterValueCollection Clone()
		{
			return new ObjectParameterValueCollection(this);
		}

		/// <summary>
		/// Recurses up to the master object first, which starts the path from its reference's
		/// parameter group; on the way back each non-master level appends its link group. For
		/// master M, child C and grandchild G, BuildPath(G) yields M's parameter group, then C's
		/// link group, then G's.
		/// </summary>
		private static void BuildPath(ReferenceObject ro, ref ReferencePath path)
		{
			if (!ro.IsMaster)
			{
				BuildPath(ro.MasterObject, ref path);
				path?.AddGroup(ro.Reference.LinkInfo.LinkGroup);

				return;
			}

			path = new ReferencePath(ro.Reference.ParameterGroup);
		}

		public IEnumerator<ParameterValueCollection> GetEnumerator() => ParameterValues.GetEnumerator();
		IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
		XmlSchema IXmlSerializable.GetSchema() => null;

		void IXmlSerializable.ReadXml(XmlReader reader)
		{
			// An empty element has no content or end tag, so the method returns without
			// ReadEndElement.
			if (reader.IsEmptyElement)
				return;

			ObjectGuid = reader.GetGuidAttribute(_objectString);

			// The finally block consumes the end element even when the Guid is empty and the early
			// return skips the content.
			try
			{
				if (ObjectGuid == Guid.Empty)
					return;

				// Only new-schema data carries a path; older data leaves Path null.
				if (reader.IsNewSchema())
					Path = reader.GetAttribute(_pathString);

				List<ParameterValueCollection> valueList = DataAdapterXmlHelper.ReadList(reader, _parameterValueCollectionString, () => new ParameterValueCollection(Connection));
				// Value sets without data are dropped while reading, as WriteXml also skips them.
				_parameterValues = valueList.Where(p => p.HaveData).ToArray().ToList();
			}
			finally
			{
				reader.ReadEndElement();
			}
		}

		void IXmlSerializable.WriteXml(XmlWriter writer)
		{
			if (!HaveData)
				return;

			bool isNewShcema = writer.IsNewSchema();

			if (isNewShcema)
			{
				if (ReferenceObject == null)
					return; //пишем данные только, если знаем объект

				writer.WriteStartElement(HandlerString);

				ReferencePath path = null;
				// Only a non-master object gets a Path attribute; the master is identified by its
				// Guid alone.
				if (!ReferenceObject.IsMaster)
					BuildPath(ReferenceObject, ref path);

				if (path != null && !ReferenceObject.IsMaster)
					writer.WriteAttribute(_pathString, path.Serialize(ObjectSerializationMode.Guid, false));
			}
			// In the old schema the attributes go onto the element the caller opened, with no
			// Handler wrapper.
			writer.WriteAttribute(_objectString, ObjectGuid);

			// Each value set with data gets its own element, closed in finally so the element
			// nesting stays balanced if writing one value set throws.
			foreach (ParameterValueCollection parameterValueCollection in ParameterValues)
			{
				if (parameterValueCollection.HaveData)
				{
					writer.WriteStartElement(_parameterValueCollectionString);
					try
					{
						((IXmlSerializable)parameterValueCollection).WriteXml(writer);
					}
					finally
					{
						writer.WriteEndElement();
					}
				}
			}
			// Closes the Handler element opened in the new-schema branch.
			if (isNewShcema)
				writer.WriteEndElement();
		}

		/// <summary>
		/// The explicit interface members forward to the public ones, so checks and change tracking
		/// apply either way.
		/// </summary>
		void ICollection<ParameterValueCollection>.Add(ParameterValueCollection item) => Add(item);
		void ICollection<ParameterValueCollection>.Clear() => Clear();
		bool ICollection<ParameterValueCollection>.Contains(ParameterValueCollection item) => Contains(item);
		void ICollection<ParameterValueCollection>.CopyTo(ParameterValueCollection[] array, int arrayIndex) => CopyTo(array, arrayIndex);
		int ICollection<ParameterValueCollection>.Count => Count;
		bool ICollection<ParameterValueCollection>.IsReadOnly => IsReadOnly;
		bool ICollection<ParameterValueCollection>.Remove(ParameterValueCollection item) => Remove(item);
		IEnumerator<ParameterValueCollection> IEnumerable<ParameterValueCollection>.GetEnumerator() => GetEnumerator();
	}
}
