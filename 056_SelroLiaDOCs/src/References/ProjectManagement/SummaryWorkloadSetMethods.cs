namespace SelroLia.DOCs.References.ProjectManagement
{
	/// <summary>
	/// Which elements must have non-zero durations when summary workload is set.
	/// </summary>
	public enum SummaryWorkloadSetMethods
	{
		/// <summary>
		/// Всех продолжительности не нулевые
		/// </summary>
		All = 0,
		/// <summary>
		/// Конечные задачи не нулевые (рекуррентные)
		/// </summary>
		Leaves = 1,
	}

	/// <summary>
	/// Internal only; kept apart from the public enumerations.
	/// </summary>
	internal enum WorkloadType
	{
		SummaryPlannedResources = 0,
		SummaryActualResources = 1
	}
}
