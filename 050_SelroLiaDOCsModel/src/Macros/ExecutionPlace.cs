/*
 * Places where a macro runs. NotSet is 0, which is the default value.
 */
namespace SelroLia.DOCs.Model.Macros
{
	public enum ExecutionPlace
	{
		NotSet,
		Server,
		WinFormsClient,
		WpfClient,
		WebService,
		AvaloniaClient,
	}
}
