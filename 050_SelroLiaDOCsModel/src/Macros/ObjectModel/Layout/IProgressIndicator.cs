/*
 * Progress display with settable text and explicit Show and Hide.
 */
namespace SelroLia.DOCs.Model.Macros.ObjectModel.Layout
{
	public interface IProgressIndicator
	{
		string Text { get; set; }

		void Hide();

		void Show();
	}
}
