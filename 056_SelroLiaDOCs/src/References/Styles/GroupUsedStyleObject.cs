using SelroLia.DOCs.Model.Parameters;

namespace SelroLia.DOCs.References.Styles
{
	/// <summary>
	/// Класс объекта "Настройка отображения группы задач"
	/// </summary>
	public class GroupUsedStyleObject : StyleReferenceObject
	{
		internal GroupUsedStyleObject( StylesReference reference ) : base( reference )
		{
		}

		public Int32Parameter BackgroundColor
		{
			get { return (Int32Parameter)this[FieldKeys.BackgroundColor]; }
		}
	}
}
