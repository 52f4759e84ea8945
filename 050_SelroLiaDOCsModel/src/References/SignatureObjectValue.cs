using System;
using System.Diagnostics;
using SelroLia.DOCs.Model.Signatures;

namespace SelroLia.DOCs.Model.References
{
	/// <summary>
	/// Предоставляет механизмы для хранения значения свойства типа <see cref="Signature" />.
	/// Этот класс позволяет использовать свойства исключительно для чтения и
	/// делает их доступными в качестве источника данных двусторонней привязки.
	/// Значения сохраняются на сервер при выполнении метода <see cref="ReferenceObject.TrySave" /> для объекта,
	/// свойство которого содержит это значение.
	/// </summary>
	public class SignatureObjectValue : ObjectValue
	{
		private readonly Signature _signature;
		private readonly SignatureParameter _parameter;

		/// <param name="signature">Объект ЭП</param>
		/// <param name="parameter">Дополнительный параметр записи ЭП</param>
		public SignatureObjectValue( Signature signature, SignatureParameter parameter )
		{
			// Signature is required because GetValue indexes it, but the parameter may be null.
			_signature = signature ?? throw new ArgumentNullException( nameof( signature ) );
			_parameter = parameter;
		}

		/// <summary>Объект ЭП</summary>
		public Signature Signature
		{
			[DebuggerStepThrough]
			get { return _signature; }
		}

		/// <summary>Дополнительный параметр записи ЭП</summary>
		public SignatureParameter SignatureParameter
		{
			[DebuggerStepThrough]
			get { return _parameter; }
		}

		/// <summary>Получить значение, хранящееся в данном экземпляре</summary>
		protected override object GetValue()
		{
			// The shown value depends on the parameter, so one signature can back several bound
			// properties.
			return _signature[ _parameter ];
		}
	}
}
