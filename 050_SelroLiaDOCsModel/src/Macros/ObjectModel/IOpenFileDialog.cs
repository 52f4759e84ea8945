/*
 * Open-file dialog that adds multiple selection and multi-dotted extension options.
 */
namespace SelroLia.DOCs.Model.Macros.ObjectModel
{
	public interface IOpenFileDialog : ICommonFileDialog
	{
		#region Свойства
		bool MultipleSelect { get; set; }

		bool SupportMultiDottedExtensions { get; set; }
		#endregion
	}
}
