/*
 * Holds the selectable values of one parameter as a list that callers can read but not change
 * through the standard IList members, which throw NotSupportedException. Changes go through
 * AddValue, UpdateValue, UpdateListValue, DeleteValue and SetValues instead. Each of these first
 * checks the rights implied by the list-type flags in _type or the reference access rights, then
 * sends the change to the server with SaveParameterListValues, and only after that updates the
 * local Values. The internal UpdateFrom and CreateNewValues work on the local items without
 * calling the server.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

using SelroLia.DOCs.Model.Access;
using SelroLia.DOCs.Resources.Strings;

namespace SelroLia.DOCs.Model.Structure
{
	public class ParameterValueList : IList<ListValue>, ICloneable
	{
		#region Fields

		private ParameterInfo _parameterInfo;
		internal Data.ParameterValueListType _type;

		#endregion

		#region Protected

		protected List<ListValue> Values { get; set; }

		#endregion

		#region Constructors

		internal ParameterValueList()
		{
		}

		/// <summary>
		/// A null ListValues from the data object gives an empty list, and each incoming value is
		/// wrapped with this list as its owner.
		/// </summary>
		internal ParameterValueList(ParameterInfo owner, Data.ParameterInfo parameterInfo)
		{
			_parameterInfo = owner;
			_type = parameterInfo.ListType;
			if (parameterInfo.ListValues == null)
			{
				Values = new List<ListValue>();
			}
			else
			{
				Values = parameterInfo.ListValues.Select(source => new ListValue(this, source)).ToList();
			}
		}

		/// <summary>
		/// Keeps the same owning ParameterInfo but clones every value with the new list as its
		/// owner, so the two lists share no ListValue objects.
		/// </summary>
		protected ParameterValueList(ParameterValueList source)
		{
			_type = source._type;
			_parameterInfo = source.ParameterInfo;
			Values = source.Values.Select(v => v.Clone(this)).ToList();
		}

		#endregion

		#region Properties

		public virtual ParameterInfo ParameterInfo
		{
			get
			{
				return _parameterInfo;
			}
		}

		public virtual ParameterType Type
		{
			get
			{
				return ParameterInfo.Type;
			}
		}

		public virtual bool Nullable
		{
			get
			{
				return ParameterInfo.Nullable;
			}
		}

		public bool IsFixed
		{
			get
			{
				// This is an exact equality test, unlike the bit tests below, so IsFixed is true
				// only when no other flag is combined with Fixed.
				return _type == Data.ParameterValueListType.Fixed;
			}
		}

		public virtual bool IsEditable
		{
			get
			{
				// Bit test: a type combining Editable and Expandable makes both IsEditable and
				// IsExpandable true.
				return (_type & Data.ParameterValueListType.Editable) == Data.ParameterValueListType.Editable;
			}

			set
			{
				throw new NotSupportedException();
			}
		}

		public virtual bool IsExpandable
		{
			get
			{
				return (_type & Data.ParameterValueListType.Expandable) == Data.ParameterValueListType.Expandable;
			}

			set
			{
				throw new NotSupportedException();
			}
		}

		public virtual bool IsEditableList
		{
			get
			{
				return (_type & Data.ParameterValueListType.EditableList) == Data.ParameterValueListType.EditableList;
			}

			set
			{
				throw new NotSupportedException();
			}
		}

		public virtual bool CanAdd
		{
			get
			{
				return IsExpandable || IsEditableList;
			}
		}

		public virtual bool CanEditList
		{
			get
			{
				return IsEditableList;
			}
		}

		public bool CanChangeReferenceStructure
		{
			get
			{
				// The answer depends on the rights for the group's ReferenceInfo. SetValues uses
				// it to allow changes that the list-type flags alone would refuse.
				return AccessRights.IsCommandAllowed(AccessType.Reference.ChangeStructure, ParameterInfo.Group.ReferenceInfo);
			}
		}

		#endregion

		#region IList<ListValue> Members

		public int IndexOf(ListValue item)
		{
			return Values.IndexOf(item);
		}

		/// <summary>
		/// The standard mutators are disabled so that every change passes through the methods
		/// below, which save to the server.
		/// </summary>
		public virtual void Insert(int index, ListValue item)
		{
			throw new NotSupportedException();
		}

		public virtual void RemoveAt(int index)
		{
			throw new NotSupportedException();
		}

		public virtual ListValue this[int index]
		{
			get
			{
				return Values[index];
			}
			set
			{
				throw new NotSupportedException();
			}
		}

		#endregion

		#region ICollection<ListValue> Members

		public virtual void Add(ListValue item)
		{
			throw new NotSupportedException();
		}

		public virtual void Clear()
		{
			throw new NotSupportedException();
		}

		public bool Contains(ListValue item)
		{
			return Values.Contains(item);
		}

		public void CopyTo(ListValue[] array, int arrayIndex)
		{
			Values.CopyTo(array, arrayIndex);
		}

		public int Count
		{
			get
			{
				return Values.Count;
			}
		}

		public virtual bool IsReadOnly
		{
			get
			{
				return true;
			}
		}

		public virtual bool Remove(ListValue item)
		{
			throw new NotSupportedException();
		}

		#endregion

		#region IEnumerable<ListValue> Members

		public IEnumerator<ListValue> GetEnumerator()
		{
			return Values.GetEnumerator();
		}

		#endregion

		#region IEnumerable Members

		IEnumerator IEnumerable.GetEnumerator()
		{
			return GetEnumerator();
		}

		#endregion

		#region CanEdit, CanEditList

		public virtual bool CanEdit => IsEditable;

		#endregion

		public virtual bool CanDelete => IsEditableList;

		public ListValue AddValue(object value)
		{
			return AddValue(value, null, null);
		}

		/// <summary>
		/// Saves with a position argument of -1 before adding locally, so a failing save leaves
		/// Values unchanged.
		/// </summary>
		public ListValue AddValue(object value, IconImage icon, string name)
		{
			if (!CanAdd)
			{
				throw new NotSupportedException(Messages.ValueListAddingValuesForbidden);
			}

			var newValue = new ListValue(this)
			{
				Value = value,
				Icon = icon,
				Name = name
			};

			SaveValue(newValue.ToServerValue(-1));

			Values.Add(newValue);

			return newValue;
		}

		public void UpdateValue(int index, object value)
		{
			if (!CanEdit && !CanEditList)
			{
				throw new NotSupportedException(Messages.ValueListEditingForbidden);
			}

			// The new value is applied to a clone first, so a save that throws leaves the stored
			// item untouched. An index out of range throws here, before anything is sent.
			var copy = Values[index].Clone();
			copy.Value = value;

			var serverValue = copy.ToServerValue(-1);

			SaveValue(serverValue);
			// Only Value is copied back; other fields of the stored item keep their current
			// contents.
			Values[index].Value = copy.Value;
		}

		public void UpdateListValue(int index, ListValue value)
		{
			if (!CanEdit && !CanEditList)
			{
				throw new NotSupportedException(Messages.ValueListEditingForbidden);
			}

			var copy = Values[index].Clone();
			copy.Value = value.Value;
			copy.Name = value.Name;

			var serverValue = copy.ToServerValue(-1);

			SaveValue(serverValue);
			// Only Value and Name are taken from the argument; its other fields are ignored.
			Values[index].Value = copy.Value;
			Values[index].Name = copy.Name;
		}

		public void DeleteValue(int index)
		{
			if (!CanDelete)
			{
				throw new NotSupportedException(Messages.ValueListEditingForbidden);
			}

			// The item is sent as a deletion and dropped locally only after that save returns.
			var serverValue = Values[index].ToDeletedServerValue();
			SaveValue(serverValue);

			Values.RemoveAt(index);
		}

		public virtual void SetValues(IEnumerable<ListValue> values)
		{
			// Matching is by Key, and two current items with the same Key make ToDictionary throw.
			var old = Values.ToDictionary(v => v.Key);
			var newListValues = new Data.ParameterListValueCollection();
			var newValues = new List<ListValue>();
			var pendingCopies = new List<Tuple<ListValue, ListValue>>();

			int index = 0;

			foreach (var value in values)
			{
				// Null entries and values from a list of another parameter type are skipped
				// without counting towards index.
				if (value == null || value.List.Type != Type)
				{
					continue;
				}

				ListValue newValue;
				ListValue serverSource;
				// A Key seen twice in the input matches only once, because it is removed from old;
				// the second occurrence takes the new-value path and needs add rights.
				if (old.TryGetValue(value.Key, out newValue))
				{
					if (!CanEdit && !CanEditList && !CanChangeReferenceStructure)
					{
						throw new NotSupportedException(Messages.ValueListEditingForbidden);
					}

					// The server gets a clone carrying the incoming data, while the local item is
					// changed later through pendingCopies.
					serverSource = newValue.Clone();
					value.CopyTo(serverSource);
					pendingCopies.Add(Tuple.Create(value, newValue));
					old.Remove(value.Key);
				}
				else
				{
					if (!CanAdd && !CanChangeReferenceStructure)
					{
						throw new NotSupportedException(Messages.ValueListAddingValuesForbidden);
					}

					newValue = value.Clone(this);
					serverSource = newValue;
				}

				newValues.Add(newValue);
				// Positions count accepted values only. For the input [A existing, null, B new], A
				// is sent with 0 and B with 1.
				newListValues.Add(serverSource.ToServerValue(index++));
			}

			if (old.Count > 0)
			{
				if (!CanDelete && !CanChangeReferenceStructure)
				{
					throw new NotSupportedException(Messages.ValueListEditingForbidden);
				}

				// Current items absent from the input are appended as deletions after all kept and
				// added values, and need delete rights.
				newListValues.AddRange(old.Select(item => item.Value.ToDeletedServerValue()));
			}

			_parameterInfo.Group.Connection.Server.SaveParameterListValues(this.ParameterInfo.Id, newListValues, null);

			// Values is replaced only after the save succeeds; rights checks throw before anything
			// is sent, and matched values are overwritten by CopyTo only after the save.
			foreach (var pending in pendingCopies)
			{
				pending.Item1.CopyTo(pending.Item2);
			}

			// Matched items keep their object identity and new ones are clones. The caller's
			// objects never enter the list.
			Values = newValues;
		}

		public object GetValue(string name)
		{
			// Returns the first match by name. A missing name and a stored null value both give
			// null.
			var item = Values.FirstOrDefault(v => v.Name == name);
			if (item != null)
			{
				return item.Value;
			}

			return null;
		}

		public string GetName(object value)
		{
			var item = Values.Find(v => Equals(value, v.Value));
			if (item == null)
			{
				// With no matching item the value's own text is shown, or an empty string for
				// null.
				return value != null ? value.ToString() : string.Empty;
			}

			return item.Name;
		}

		private void SaveValue(Data.ParameterListValue serverValue)
		{
			// Wraps one value in a collection because the server call takes a batch.
			var values = new Data.ParameterListValueCollection { serverValue };
			_parameterInfo.Group.Connection.Server.SaveParameterListValues(this.ParameterInfo.Id, values, null);
		}

		/// <summary>
		/// Обновление значений по ссылочному представлению.
		/// А так же структуры данных(Удаление из списка, добавление в список).
		/// </summary>
		/// <param name="sourceList">Коллекция с возможным набором изменённых значений списка</param>
		internal void UpdateFrom(ICollection<ListValue> sourceList)
		{
			// No rights check and no server call happen here. Items missing from sourceList are
			// dropped, and the new order follows sourceList.
			var oldList = Values.ToDictionary(v => v.Key);
			var newList = new List<ListValue>(sourceList.Count);

			foreach (var newValue in sourceList)
			{
				ListValue oldValue;
				if (oldList.TryGetValue(newValue.Key, out oldValue))
				{
					newValue.CopyTo(oldValue);
				}
				else
				{
					oldValue = newValue.Clone(this);
				}

				newList.Add(oldValue);
			}
			Values = newList;
		}

		/// <summary>
		/// Обновление значений на закешированных объектах
		/// </summary>
		/// <returns>Список закешированных значений</returns>
		internal List<ListValue> CreateNewValues()
		{
			// Values itself is not changed. The result holds fresh objects owned by this list and
			// filled from the current items.
			var newList = new List<ListValue>(Values.Count);

			foreach (var value in Values)
			{
				var newValue = new ListValue(this);
				value.CopyTo(newValue);
				newList.Add(newValue);
			}
			return newList;
		}

		public virtual ParameterValueList Clone()
		{
			return new ParameterValueList(this);
		}

		object ICloneable.Clone()
		{
			return Clone();
		}
	}
}
