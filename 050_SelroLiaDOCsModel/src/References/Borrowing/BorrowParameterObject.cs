using System;

using SelroLia.DOCs.Model.Structure;

namespace SelroLia.DOCs.Model.References.Borrowing
{
	/// <summary>
	/// Значение параметра заимствуемого объекта, отличающееся от значения исходного объекта: замена
	/// <see cref="FromValue"/> на <see cref="ToValue"/>. Параметры сравниваются по описанию параметра.
	/// </summary>
	public class BorrowParameterObject : IEquatable<BorrowParameterObject>
	{
		public BorrowParameterObject(ParameterInfo parameter)
		{
			Parameter = parameter ?? throw new ArgumentNullException(nameof(parameter));
		}

		/// <summary>
		/// Параметр
		/// </summary>
		public ParameterInfo Parameter { get; }

		/// <summary>
		/// Заменяемое значение; <c>null</c> — заменяется любое значение.
		/// </summary>
		public object FromValue { get; set; }

		/// <summary>
		/// Значение после изменения
		/// </summary>
		public object ToValue { get; set; }

		/// <summary>
		/// Значение параметра исходного объекта
		/// </summary>
		public object OriginalValue { get; set; }

		/// <summary>
		/// Возвращает значение после замены: без заменяемого значения — <see cref="ToValue"/>; для строк заменяются
		/// вхождения <see cref="FromValue"/>; для прочих значений <see cref="ToValue"/>, если текущее значение равно <see cref="FromValue"/>.
		/// </summary>
		/// <param name="currentValue">Текущее значение параметра.</param>
		public object GetNewValue(object currentValue)
		{
			if (FromValue == null || FromValue is string from && from.Length == 0)
				return ToValue;

			if (currentValue is string current && FromValue is string fromString)
				return current.Replace(fromString, ToValue as string ?? String.Empty);

			return Equals(currentValue, FromValue) ? ToValue : currentValue;
		}

		public bool Equals(BorrowParameterObject other)
		{
			return other != null && Parameter == other.Parameter;
		}

		public override bool Equals(object obj)
		{
			return Equals(obj as BorrowParameterObject);
		}

		public override int GetHashCode()
		{
			return Parameter.GetHashCode();
		}
	}
}
