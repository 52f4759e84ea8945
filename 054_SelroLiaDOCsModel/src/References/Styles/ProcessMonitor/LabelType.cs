/*
 * Two label kinds for the process monitor style: begin and end.
 */
namespace SelroLia.DOCs.Model.References.Styles.ProcessMonitor
{
	public enum LabelType
	{
		Begin,
		End,
	}
}
