using System;

using SelroLia.DOCs.Model.Parameters;

namespace SelroLia.DOCs.Model.References.Procedures
{
	/// <summary>
	/// Представляет собой объект 
	/// </summary>
	public sealed class TrackingParameterObject : SpecialReferenceObject<TrackingParametersReference>
	{
		#region Классы

		/// <summary>
		/// Перечисление системных полей.
		/// </summary>
		public class FieldKeys
		{
			/// <summary>
			///  GUID карточки справочника параметров
			/// </summary>
			public static readonly Guid ReferenceGuid = new Guid( "4dcc9205-2cea-45c6-b417-525436d03511" );

			/// <summary>
			/// Параметр из карточки
			/// </summary>
			public static readonly Guid Parameter = new Guid( "898f6b0d-d808-4d4c-b625-5a8ec335539b" );
		}

		#endregion

		#region Конструкторы

		internal TrackingParameterObject( TrackingParametersReference reference )
			: base( reference )
		{
		}

		#endregion

		#region Свойства

		/// <summary>
		/// Throws InvalidCastException if the base class object is not a TrackingParametersType.
		/// </summary>
		public new TrackingParametersType Class => (TrackingParametersType) base.Class;


		/// <summary>
		/// Возвращает или задает параметр GUID карточки справочника параметров.
		/// </summary>
		public GuidParameter ReferenceGuid => (GuidParameter) this[ TrackingParameterObject.FieldKeys.ReferenceGuid ];


		/// <summary>
		/// Возвращает или задает параметр, указывающий на поле в карточке
		/// </summary>
		public StringParameter Parameter => (StringParameter) this[ TrackingParameterObject.FieldKeys.Parameter ];

		#endregion
	}
}
