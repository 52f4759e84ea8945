/*
 * Read-only view of a schedulable task: its name, number, identity, class, owning project,
 * work-time calendar, start and end dates with duration, and whether each end is fixed. The
 * interface itself exposes changes only through SetStartAt and SetEndAt.
 */
using System;

using SelroLia.DOCs.Model.Classes;
using SelroLia.DOCs.Model.ProjectManagement.WorkTime;
using SelroLia.DOCs.Model.References;
using SelroLia.DOCs.References.ProjectManagement;
using SelroLia.DOCs.References.WorkTime;
using SelroLia.DOCs.Utils;

namespace SelroLia.DOCs.Model.Types
{
	public interface ITask
	{
		string Name { get; }

		string Number { get; }

		ProjectManagementType Class { get; }

		WorkTimeManager WorkTimeManager { get; }

		IProject Project { get; }

		Guid Guid { get; }

		DateTime StartDate { get; }

		DateTime EndDate { get; }

		TimeSpan Duration { get; }

		int DurationInDays { get; }

		bool StartFixed { get; }

		bool EndFixed { get; }

		void SetStartAt(DateTime dateTime);

		void SetEndAt(DateTime dateTime);
	}
}
