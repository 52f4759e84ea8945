using System;

using SelroLia.DOCs.Data;

namespace SelroLia.DOCs.Model.Structure
{
	/// <summary>
	/// Представляет описание одного элемента списка значений параметра.
	/// </summary>
	public class ListValue : ICloneable
	{
		/// <summary>
		/// Отображаемое имя значения.
		/// </summary>
		private string _name;

		/// <summary>
		/// Значение.
		/// </summary>
		private object _value;

		/// <summary>
		/// Внутренний образ пиктограммы.
		/// </summary>
		private byte[] _iconSource;

		/// <summary>
		/// Пиктограмма.
		/// </summary>
		private IconImage _icon;

		/// <summary>
		/// Конструктор.
		/// </summary>
		/// <param name="owner">Владеющий списком объект.</param>
		/// <param name="source">Внутренний образ описания значения из db.</param>
		internal ListValue(ParameterValueList owner, ParameterListValue source)
		{
			List = owner;
			Key = source.Key;
			_name = source.Name;
			// If the stored text does not parse as the list's type, the out parameter leaves the
			// value at its default, and no error is raised.
			owner.Type.TryParse(source.Value, out _value);
			_iconSource = source.Icon;
		}

		private ListValue(ParameterValueList owner, ListValue source)
		{
			List = owner;
			Key = source.Key;

			// CopyTo also copies Key, so a clone keeps the source's identity rather than getting a
			// new Guid.
			source.CopyTo(this);
		}

		/// <summary>
		/// Конструктор.
		/// </summary>
		/// <param name="owner">Владеющий списком объект.</param>
		public ListValue(ParameterValueList owner)
		{
			// A new entry gets a fresh key so that it differs from every entry already stored.
			Key = Guid.NewGuid();
			List = owner;
		}

		/// <summary>
		/// Список значений, к которому принадлежит данное значение.
		/// </summary>
		public ParameterValueList List { get; private set; }

		public Guid Key { get; protected set; }

		/// <summary>
		/// Значение.
		/// </summary>
		public virtual object Value
		{
			get
			{
				return _value;
			}
			set
			{
				// Values of another runtime type are converted to the list's type. For example, an
				// int 5 becomes a double 5.0 in a double list. Convert.ChangeType throws if no
				// conversion exists.
				if (value != null
					&& value.GetType() != List.Type.LanguageType)
				{
					value = Convert.ChangeType(value, List.Type.LanguageType);
				}

				_value = value;
			}
		}

		/// <summary>
		/// Отображаемое имя значения.
		/// </summary>
		public virtual string Name
		{
			get
			{
				return _name;
			}
			set
			{
				_name = value;
			}
		}

		/// <summary>
		/// Пиктограмма.
		/// </summary>
		public virtual IconImage Icon
		{
			get
			{
				// The icon is decoded once, on first read. The raw bytes are cleared in finally
				// even when decoding fails, so a bad image is not retried and the getter keeps
				// returning null.
				if (_icon == null && _iconSource != null && _iconSource.Length > 0)
				{
					try
					{
						return _icon = IconImage.GetIconImage(_iconSource);
					}
					catch (ArgumentException)
					{
					}
					finally
					{
						_iconSource = null;
					}
				}

				return _icon;
			}
			set
			{
				// Reading Icon here may trigger the lazy decode before the comparison.
				if (Icon == value)
				{
					return;
				}

				// Clearing the icon stores an empty array rather than null.
				_iconSource = value == null ? Array.Empty<byte>() : value.GetServerValue();
				_icon = value;
			}
		}

		/// <summary>
		/// Получить текстовое представление значения.
		/// </summary>
		/// <returns>Имя значения или текстовое представление <see cref="Value">значения</see>,
		/// если имени нет или список не может содержать имен.</returns>
		public override string ToString()
		{
			// Editable lists always show the value, because their names are not displayed. A
			// missing name also falls back to the value, and a null value gives an empty string.
			if (string.IsNullOrEmpty(_name) || List.IsEditable)
			{
				return (_value ?? string.Empty).ToString();
			}

			return _name;
		}

		/// <summary>
		/// A deletion sends only the key and the Deleted flag.
		/// </summary>
		internal ParameterListValue ToDeletedServerValue()
		{
			return new UpdatedParameterListValue
			{
				Key = Key,
				Deleted = true,
			};
		}

		/// <summary>
		/// The order value comes from the caller, so the list decides the position. A null name is
		/// sent as an empty string.
		/// </summary>
		internal ParameterListValue ToServerValue(int order)
		{
			return new UpdatedParameterListValue
			{
				Key = Key,
				Name = _name ?? String.Empty,
				Value = List.Type.ConvertToString(_value),
				Order = order,
				Icon = _iconSource,
			};
		}

		internal void CopyTo(ListValue value)
		{
			value._name = _name;
			value._value = _value;
			value._iconSource = _iconSource;
			value._icon = _icon;
			value.Key = Key;
		}

		internal ListValue Clone(ParameterValueList owner)
		{
			return new ListValue(owner, this);
		}

		/// <summary>
		/// Создает копию данного элемента списка. Владелец нового элемента - текущий список.
		/// </summary>
		/// <returns>Копия данного элемента списка.</returns>
		public ListValue Clone()
		{
			return new ListValue(List, this);
		}

		object ICloneable.Clone()
		{
			return Clone();
		}
	}
}
