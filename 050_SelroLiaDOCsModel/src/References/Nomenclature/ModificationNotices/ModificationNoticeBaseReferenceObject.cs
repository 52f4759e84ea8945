using System;

using SelroLia.DOCs.Model.Parameters;

namespace SelroLia.DOCs.Model.References.Nomenclature.ModificationNotices
{
	/// <summary>
	/// Извещение: изменяемые объекты номенклатуры и состояние изменения (<see cref="ModificationNoticeState"/>).
	/// </summary>
	public class ModificationNoticeBaseReferenceObject : ModificationNoticAbstractReferenceObject
	{
		public static class Fields
		{
			/// <summary>
			/// Связь с изменяемыми объектами; со стороны номенклатуры это её связь "Извещения".
			/// </summary>
			public static readonly Guid LinkedObjects = NomenclatureReferenceObject.RelationKeys.ChangeNotices;

			/// <summary>
			/// Состояние изменения; код поля свой для этой сборки (UUID версии 5 от имени поля).
			/// </summary>
			public static readonly Guid ChangingState = new Guid("e3910811-68bd-5f9e-8f1d-85495224c027");
		}

		internal ModificationNoticeBaseReferenceObject(ModificationNoticesReference reference)
			: base(reference)
		{
		}

		/// <summary>
		/// Состояние изменения (значение <see cref="ModificationNoticeState"/>).
		/// </summary>
		public Int32Parameter ChangingState => (Int32Parameter)this[Fields.ChangingState];

		/// <summary>
		/// Изменяемые объекты.
		/// </summary>
		public ReferenceObjectCollection LinkedObjects => Links.ToMany[Fields.LinkedObjects].Objects;

		/// <summary>
		/// Переводит извещение в состояние "Готово к проведению".
		/// </summary>
		public virtual void SetReadyToApplyState()
		{
			SetGlobalValue(ChangingState, (int)ModificationNoticeState.ReadyToApply);
		}
	}
}
