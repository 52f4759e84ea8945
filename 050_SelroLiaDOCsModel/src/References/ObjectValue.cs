using System.Diagnostics;

namespace SelroLia.DOCs.Model.References
{
	/// <summary>
	/// Предоставляет механизмы для хранения типизированных значений свойств.
	/// Этот класс позволяет использовать свойства исключительно для чтения и
	/// делает их доступными в качестве источника данных двусторонней привязки.
	/// В случае, если значение свойства является объектом системы, например <see cref="ReferenceObject" />
	/// или <see cref="Signatures.Signature" />, нужно использовать классы <see cref="ReferenceObjectValue" />
	/// или <see cref="SignatureObjectValue" />.
	/// </summary>
	public class ObjectValue<T> : ObjectValue
	{
		/// <summary>
		/// Readonly, so the value never changes after construction and the wrapper stays read-only
		/// for binding.
		/// </summary>
		private readonly T _value;

		/// <param name="value">Значение, которое будет возвращать данный экземпляр</param>
		public ObjectValue( T value = default(T) )
		{
			// With no argument this holds default(T), for example null or zero.
			_value = value;
		}

		/// <summary>Значение, хранящееся в данном экземпляре</summary>
		public T Value
		{
			[DebuggerStepThrough]
			get { return _value; }
		}

		/// <summary>Получить значение, хранящееся в данном экземпляре</summary>
		protected override object GetValue()
		{
			return _value;
		}
	}
}
