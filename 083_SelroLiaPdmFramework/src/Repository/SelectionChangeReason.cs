/*
 * Lists why a selection changed; Unknown is the zero default.
 */
namespace SelroLia.PdmFramework.Repository
{
	public enum SelectionChangeReason
	{
		Unknown = 0,
		UserAction = 1,
		DataInitialized = 2,
		ControlGotFocus = 3,
	}
}
