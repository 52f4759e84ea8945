/*
 * Find and replace state: search and replace words, a case flag and the target editor.
 */
namespace SelroLia.DOCs.IoC.Infrastructure.Interfaces.ViewModels.Macro.Code;

public interface IFindReplaceViewModel
{
	string SearchWord { get; set; }
	string ReplaceWord { get; set; }
	bool CaseSensitive { get; set; }
	ICodeView CodeEdit { get; }
}
