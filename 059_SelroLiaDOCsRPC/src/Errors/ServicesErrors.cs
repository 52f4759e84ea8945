using System.Security.Permissions;
using System.Runtime.Serialization;
using SelroLia.DOCs.Common;
using SelroLia.DOCs.Common.Errors;

namespace SelroLia.DOCs.RPC.Errors
{
	/// <summary>
	/// Объект ошибки сервиса.
	/// </summary>
	[DataContract]
	public class ServiceError
	{
		#region Конструкторы

		/// <summary>
		/// Инициализирует новый экземпляр <see cref="ServiceError"/>.
		/// </summary>
		/// <param name="type">Тип ошибки.</param>
		public ServiceError(string type)
		{
			// Code and Error stay null here; with EmitDefaultValue false, null members are left
			// out of the serialized contract.
			Type = type;
		}

		/// <summary>
		/// Инициализирует новый экземпляр <see cref="ServiceError"/>.
		/// </summary>
		/// <param name="type">Тип ошибки.</param>
		/// <param name="error">Объект, содержащий подробную информацию об сбое на сервере.</param>
		public ServiceError(string type, ErrorData error)
			: this(type)
		{
			Error = error;
		}

		/// <summary>
		/// Инициализирует новый экземпляр <see cref="ServiceError"/>.
		/// </summary>
		/// <param name="type">Тип ошибки.</param>
		/// <param name="code">Код ошибки.</param>
		/// <param name="error">Объект, содержащий подробную информацию об сбое на сервере.</param>
		public ServiceError(string type, string code, ErrorData error)
			: this(type, error)
		{
			Code = code;
		}

		/// <summary>
		/// Инициализирует новый экземпляр <see cref="ServiceError"/>.
		/// </summary>
		/// <param name="error">Объект, содержащий подробную информацию об сбое на сервере.</param>
		public ServiceError(ErrorData error)
		{
			// This constructor leaves Type null, so an exception built from this object has a null
			// message.
			Error = error;
		}

		#endregion

		#region Параметры

		/// <summary>
		/// Возвращает тип ошибки.
		/// </summary>
		[DataMember(Order = 1, EmitDefaultValue = false)]
		public virtual string Type { get; set; }

		/// <summary>
		/// Возвращает код ошибки.
		/// </summary>
		[DataMember(Order = 2, EmitDefaultValue = false)]
		public virtual string Code { get; set; }

		/// <summary>
		/// Возвращает объект, содержащий подробную информацию об сбое на сервере.
		/// </summary>
		[DataMember(Order = 3, EmitDefaultValue = false)]
		public virtual ErrorData Error { get; set; }

		#endregion
	}

	/// <summary>
	/// Объект ошибки сервиса.
	/// </summary>
	[DataContract]
	public class ServiceErrorLegacy
	{
		#region Конструкторы

		/// <summary>
		/// Инициализирует новый экземпляр <see cref="ServiceErrorLegacy"/>.
		/// </summary>
		/// <param name="type">Тип ошибки.</param>
		public ServiceErrorLegacy(string type)
		{
			Type = type;
		}

		/// <summary>
		/// Инициализирует новый экземпляр <see cref="ServiceErrorLegacy"/>.
		/// </summary>
		/// <param name="type">Тип ошибки.</param>
		/// <param name="error">Объект, содержащий подробную информацию об сбое на сервере.</param>
		public ServiceErrorLegacy(string type, ErrorDataLegacy error)
			: this(type)
		{
			Error = error;
		}

		/// <summary>
		/// Инициализирует новый экземпляр <see cref="ServiceErrorLegacy"/>.
		/// </summary>
		/// <param name="type">Тип ошибки.</param>
		/// <param name="code">Код ошибки.</param>
		/// <param name="error">Объект, содержащий подробную информацию об сбое на сервере.</param>
		public ServiceErrorLegacy(string type, string code, ErrorDataLegacy error)
			: this(type, error)
		{
			Code = code;
		}

		/// <summary>
		/// Инициализирует новый экземпляр <see cref="ServiceErrorLegacy"/>.
		/// </summary>
		/// <param name="error">Объект, содержащий подробную информацию об сбое на сервере.</param>
		public ServiceErrorLegacy(ErrorDataLegacy error)
		{
			// Type stays null here, so a ServiceDetailException built from this object gets a null
			// message.
			Error = error;
		}

		#endregion

		#region Параметры

		/// <summary>
		/// Возвращает тип ошибки.
		/// </summary>
		[DataMember(Order = 1, EmitDefaultValue = false)]
		public virtual string Type { get; set; }

		/// <summary>
		/// Возвращает код ошибки.
		/// </summary>
		[DataMember(Order = 2, EmitDefaultValue = false)]
		public virtual string Code { get; set; }

		/// <summary>
		/// Возвращает объект, содержащий подробную информацию об сбое на сервере.
		/// </summary>
		[DataMember(Order = 3, EmitDefaultValue = false)]
		public virtual ErrorDataLegacy Error { get; set; }

		#endregion
	}
}
