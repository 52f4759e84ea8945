using SelroLia.DOCs.Model.Diagnostics;

namespace SelroLia.DOCs.Model
{
	/// <summary>
	/// Возникает, когда справочник, на который ссылаются настройки, не найден в каталоге справочников.
	/// </summary>
	public class ReferenceNotFoundException : ModelException
	{
		public ReferenceNotFoundException(string message)
			: base(message)
		{
		}
	}
}
