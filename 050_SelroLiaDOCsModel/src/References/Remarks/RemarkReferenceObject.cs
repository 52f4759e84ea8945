namespace SelroLia.DOCs.Model.References.Remarks
{
	#region RemarkReferenceObject class
	/// <summary>
	/// Объект справочника Замечания; каждый тип замечания — свой класс-наследник.
	/// </summary>
	public abstract class RemarkReferenceObject : SpecialReferenceObject<RemarksReference>
	{
		/// <summary>
		/// Ключи типизированных описателей полей классификации справочника Замечания; типы
		/// замечаний добавляют свои ключи в наследниках.
		/// </summary>
		public abstract class FieldKeys
		{
			protected FieldKeys()
			{
			}
		}

		/// <summary>
		/// Ключи типизированных описателей конечных полей связей классификации справочника
		/// Замечания; типы замечаний добавляют свои ключи в наследниках.
		/// </summary>
		public abstract class RelationKeys
		{
			protected RelationKeys()
			{
			}
		}

		/// <summary>
		/// Created by the remarks reference for objects of its remark classes.
		/// </summary>
		internal RemarkReferenceObject(RemarksReference reference) : base(reference)
		{
		}

		/// <summary>
		/// Тип замечания.
		/// </summary>
		public new RemarkType Class => (RemarkType)base.Class;
	}
	#endregion
}
