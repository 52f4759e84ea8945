using SelroLia.DOCs.Model.Classes;
using SelroLia.DOCs.Model.Parameters;
using SelroLia.DOCs.Model.Structure;
using SelroLia.DOCs.Model;

// ReSharper disable once CheckNamespace
namespace SelroLia.DOCs.References.Labels
{
	/// <summary>
	/// Класс "LabelsType". Отражает класс специального справочника "LabelsReference".
	/// </summary>
	/// <seealso cref="ClassObject"/>
	/// <seealso cref="LabelsReference"/>
	/// <seealso cref="LabelsTypes"/>
	public class LabelsType : ClassObject
	{
		/// <summary>
		/// Создает класс "LabelsType".
		/// </summary>
		internal LabelsType(LabelsTypes owner) : base(owner)
		{
		}

		/// <summary>
		/// Возвращает владельца класса.
		/// </summary>
		/// <returns>Владелец класса.</returns>
		public new LabelsTypes Classes => (LabelsTypes)base.Classes;

		/// <summary>
		/// Наследуется ли объект типа <see cref="LabelsType"/> от класса LabelObject.
		/// </summary>
		public bool IsLabelObject => IsInherit(LabelsTypes.Keys.LabelObject);
	}
}
