using SelroLia.DOCs.Model.Parameters;

namespace SelroLia.DOCs.Model.References.Modifications
{
	/// <summary>
	/// Объект ссылки "Изменения".
	/// </summary>
	public class ModificationObject : ModificationReferenceObject
	{
		/// <summary>
		/// Создаёт объект ссылки "Изменения".
		/// </summary>
		/// <param name="reference">Ссылка "Изменения".</param>
		internal ModificationObject(ModificationReference reference) : base(reference)
		{
		}
	}
}
