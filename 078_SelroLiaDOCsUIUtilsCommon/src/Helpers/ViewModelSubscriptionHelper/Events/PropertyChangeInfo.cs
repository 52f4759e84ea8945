/*
 * Holds the old and new value of a changed property, with flags telling whether each value exists,
 * and converts to another value type by casting both values through object. The public constructor
 * works the flags out itself; the private one takes them as given, so ConvertTo can carry them
 * across unchanged.
 */
using System;
using SelroLia.DOCs.Common.Extensions;
using SelroLia.DOCs.UI.Utils.Common.Helpers.ViewModelSubscriptionHelper.Path;

namespace SelroLia.DOCs.UI.Utils.Common.Helpers.ViewModelSubscriptionHelper.Events
{
	public class PropertyChangeInfo<TProperty> : ChangeInfoBase
	{
		public readonly TProperty OldValue;
		public readonly TProperty NewValue;
		public readonly bool OldValueExist;
		public readonly bool NewValueExist;

		/// <summary>
		/// Инициализирует новый объект класса <see cref="T:SelroLia.DOCs.UI.Utils.Common.Helpers.ViewModelSubscriptionHelper.Events.PropertyChangeInfo`1"/>.
		/// </summary>
		private PropertyChangeInfo(PropertyPath path, TProperty oldValue, TProperty newValue, Type sourceItemType, bool oldValueExist, bool newValueExist, ChangeInfoBase sourceEvent)
			: base(sourceEvent, path, sourceItemType)
		{
			OldValue = oldValue;
			NewValue = newValue;
			OldValueExist = oldValueExist;
			NewValueExist = newValueExist;
		}

		/// <summary>
		/// Инициализирует новый объект класса <see cref="T:SelroLia.DOCs.UI.Utils.Common.Helpers.ViewModelSubscriptionHelper.Events.PropertyChangeInfo`1"/>.
		/// </summary>
		public PropertyChangeInfo(PropertyPath path, TProperty oldValue, TProperty newValue, Type sourceItemType, ChangeInfoBase sourceEvent) : base(sourceEvent, path, sourceItemType)
		{
			OldValue = oldValue;
			NewValue = newValue;
			// Existence depends on sourceItemType, not on TProperty: for a reference source type
			// both flags stay true even when a value is null, while for a value type a null value
			// counts as absent. Example: sourceItemType int, TProperty object, oldValue null and
			// newValue 5 give OldValueExist false and NewValueExist true.
			bool isValueType = sourceItemType.IsValueType;
			bool oldValueExist = !isValueType;
			bool newValueExist = !isValueType;

			if (isValueType)
			{
				oldValueExist = oldValue != null;
				newValueExist = newValue != null;
			}

			OldValueExist = oldValueExist;
			NewValueExist = newValueExist;
		}

		/// <summary>
		/// Конвертирует данные объект в другой тип. В случае неудачи возвращает null.
		/// </summary>
		/// <returns><see cref="PropertyChangeInfo{TProperty}"/> или null.</returns>
		public PropertyChangeInfo<T> ConvertTo<T>()
		{
			if (SourceItemType.IsInherit<T>() == false)
			{
				return null;
			}

			var oldVal = default(T);
			var newVal = default(T);

			// An absent value is left as default(T) rather than cast.
			if (OldValueExist)
			{
				oldVal = (T)(object)OldValue;
			}

			if (NewValueExist)
			{
				newVal = (T)(object)NewValue;
			}

			// Unlike the collection variant, the converted event records typeof(T) as its source
			// item type.
			return new PropertyChangeInfo<T>(Path, oldVal, newVal, typeof(T), OldValueExist, NewValueExist, SourceEvent);
		}

		/// <inheritdoc />
		public override string ToString()
		{
			// Absent values print as empty, so a change on path Person.Age from nothing to 4 reads
			// "Person.Age  -> 4".
			string oldVal = OldValueExist ? OldValue?.ToString() : string.Empty;
			string newVal = NewValueExist ? NewValue?.ToString() : string.Empty;
			return $"{Path} {oldVal} -> {newVal}";
		}
	}
}
