using System;
using System.Collections.Generic;

using SelroLia.DOCs.Model.References.Links;
using SelroLia.DOCs.Model.Parameters;

namespace SelroLia.DOCs.Model.References.Procedures
{
	/// <summary>
	/// Представляет собой состояние "Объект отслеживания"
	/// </summary>
	public sealed class TrackingObject : StateObject
	{
		#region Классы

		/// <sumary>
		/// Перечисление системных групп
		/// </sumary>
		public static class Groups
		{
			/// <summary>
			/// Параметры отслеживания
			/// </summary>
			public static readonly Guid TrackingParameters = new Guid( "f84b3692-036a-403d-bbbb-c84db1ca843e" );
		}


		/// <sumary>
		/// Перечисление системных полей
		/// </sumary>
		public static class Fields
		{
			/// <summary>
			/// Отслеживать картоки параметра с указанным именем из объекта
			/// </summary>
			public static readonly Guid TrackIndividualParameters = new Guid( "11024083-da19-4f67-957c-b0c9cc349605" );
		}

		#endregion

		#region Конструкторы

		internal TrackingObject( StateReference reference )
			: base( reference )
		{
		}

		#endregion

		#region Свойства

		/// <summary>
		/// Возвращает параметр, указывающий на необходимость отслеживать картоки параметра с указанным именем из объекта
		/// </summary>
		public BooleanParameter TrackIndividualParameters
		{
			get { return (BooleanParameter) ParameterValues[Fields.TrackIndividualParameters]; }
		}


		/// <summary>
		/// Возвращает один ко многим отношение, связывающее объект состояния с параметрами объекта отслеживания
		/// </summary>
		public OneToManyRelation TrackingParametersLink
		{
			// Throws if the TrackingParameters group is not among the object's to-many links,
			// since the indexer result is cast directly.
			get { return (OneToManyRelation) Links.ToMany[Groups.TrackingParameters]; }
		}


		/// <summary>
		/// Возвращает параметры объекта отслеживания
		/// </summary>
		public IEnumerable<TrackingParameterObject> TrackingParameters
		{
			// Assumes the link reference is a TrackingParametersReference; any other reference
			// type throws InvalidCastException.
			get { return ( (TrackingParametersReference) TrackingParametersLink.LinkReference ).Objects; }
		}

		#endregion
	}
}
