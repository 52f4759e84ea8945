/*
 * Lists the three views of the process monitor: by processes, by objects and by executors.
 * Processes is the first member with value zero, so it is what an unset field of this type holds.
 */
using SelroLia.DOCs.Common;
using SelroLia.DOCs.Model;
using SelroLia.DOCs.Model.References;
using SelroLia.DOCs.Model.References.ActiveAction;
using SelroLia.DOCs.Model.References.ActiveReport;
using SelroLia.DOCs.Model.References.Artifacts;
using SelroLia.DOCs.Model.References.Documents;
using SelroLia.DOCs.Model.References.Procedures;
using SelroLia.DOCs.Model.References.Procedures.Codes;
using SelroLia.DOCs.Model.References.Procedures.Codes.Events;
using SelroLia.DOCs.Model.References.Users;
using SelroLia.DOCs.Model.Search;
using SelroLia.DOCs.Model.Structure;
using SelroLia.DOCs.Model.File;
using SelroLia.DOCs.Model.References.Reports;


namespace SelroLia.DOCs.Model.Processes.Objects
{
	public enum ProcessMonitorView
	{
		Processes,
		Objects,
		Executors,
	}
}
