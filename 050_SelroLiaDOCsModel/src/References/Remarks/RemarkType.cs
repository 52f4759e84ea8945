using SelroLia.DOCs.Model.Classes;

namespace SelroLia.DOCs.Model.References.Remarks
{
	#region RemarkType class
	/// <summary>
	/// Тип замечания.
	/// </summary>
	public class RemarkType : ClassObject
	{
		/// <summary>
		/// Created only by RemarkTypes.CreateClassObject.
		/// </summary>
		internal RemarkType(RemarkTypes owner) : base(owner)
		{
		}

		/// <summary>
		/// Коллекция типов замечаний.
		/// </summary>
		public new RemarkTypes Classes => (RemarkTypes)base.Classes;

		/// <summary>
		/// Текстовое замечание.
		/// </summary>
		public bool IsTextRemark => IsInherit(RemarkTypes.Keys.TextRemark);

		/// <summary>
		/// PDF-замечание.
		/// </summary>
		public bool IsPdfRemark => IsInherit(RemarkTypes.Keys.PdfRemark);

		/// <summary>
		/// Графическое замечание.
		/// </summary>
		public bool IsCadRemark => IsInherit(RemarkTypes.Keys.CadRemark);

		/// <summary>
		/// Замечание из задачи.
		/// </summary>
		public bool IsRequestRemark => IsInherit(RemarkTypes.Keys.RequestRemark);

		/// <summary>
		/// Графическое замечание (статичное).
		/// </summary>
		public bool IsImageRemark => IsInherit(RemarkTypes.Keys.ImageRemark);
	}
	#endregion
}
