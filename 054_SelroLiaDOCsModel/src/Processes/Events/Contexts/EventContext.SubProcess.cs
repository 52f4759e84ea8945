namespace SelroLia.DOCs.Model.Processes.Events.Contexts
{
	using SelroLia.DOCs.Model.Processes;
	using SelroLia.DOCs.Model.Processes.Dispatching;
	using SelroLia.DOCs.Model.Processes.Events.Contexts.Data;
	using SelroLia.DOCs.Model.Processes.Notification.ServerTasks.Internal;
	using SelroLia.DOCs.Model.Processes.Resources;
	using SelroLia.DOCs.Model.References;
	using SelroLia.DOCs.Model.References.ActiveAction;
	using SelroLia.DOCs.Model.References.Procedures;
	using SelroLia.DOCs.Model.References.Processes;
	using SelroLia.DOCs.Model.References.Users;
	using SelroLia.DOCs.Model.Processes.Objects.Rules;

	partial class EventContext
	{
	}
}
