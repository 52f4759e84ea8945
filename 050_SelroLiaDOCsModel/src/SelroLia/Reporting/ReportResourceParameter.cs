namespace SelroLia.Reporting
{
	/// <summary>
	/// The columns of a report's resource table, one row per time interval. The load values are
	/// the resource manager's entities by number (plan, actual, work time fund, planned and
	/// actual overtime, planned and actual downtime); the upper-case names are the ones the report
	/// designers write.
	/// </summary>
	public enum ReportResourceParameter
	{
		DirectAllowance = 0,
		RESOURCE_WORK_PLAIN = DirectAllowance,

		DirectBusy = 1,
		RESOURCE_WORK_FACT = DirectBusy,

		Total = 2,
		WORKTIME_FOND = Total,

		OrgStructureAllowance = 3,
		RESOURCE_OVERTIME_WORK_PLAIN = OrgStructureAllowance,

		OrgStructureBusy = 4,
		RESOURCE_OVERTIME_WORK_FACT = OrgStructureBusy,

		ResourcesGroupAllowance = 5,
		RESOURCE_EXPECT_PLAIN = ResourcesGroupAllowance,

		ResourcesGroupBusy = 6,
		RESOURCE_EXPECT_FACT = ResourcesGroupBusy,

		/// <summary>
		/// The start of the row's interval.
		/// </summary>
		ResourceStart = 7,
		RESOURCE_START = ResourceStart,

		/// <summary>
		/// The end of the row's interval.
		/// </summary>
		ResourceEnd = 8,
		RESOURCE_FINISH = ResourceEnd,
	}
}
