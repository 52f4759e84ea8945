/*
 * Save-file dialog that adds name validation, a create prompt and an overwrite prompt flag.
 */
namespace SelroLia.DOCs.Model.Macros.ObjectModel
{
	public interface ISaveFileDialog : ICommonFileDialog
	{
		#region Свойства
		bool ValidateNames { get; set; }

		bool CreatePrompt { get; set; }

		bool OverwritePrompt { get; set; }


		#endregion Свойства
	}
}
