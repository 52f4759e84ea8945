using SelroLia.DOCs.Model.References;

namespace SelroLia.DOCs.IoC.Infrastructure.Interfaces.Controls.RepositoryManager
{
	/// <summary>
	/// Popup editor for parameter input that also exposes the object it was opened from.
	/// </summary>
	public interface IParameterAutoCompleteEdit : IPopupContentEditor
	{
		/// <summary>
		/// Ссылка на объект, из которого был вызван PopupContent
		/// </summary>
		ReferenceObject LinkedObject { get; }
	}
}
