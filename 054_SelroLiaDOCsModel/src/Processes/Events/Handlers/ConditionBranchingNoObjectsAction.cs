namespace SelroLia.DOCs.Model.Processes.Events.Handlers
{
	/// <summary>
	/// What a condition branching state does when it has no objects to check (its
	/// "NoObjectsAction" parameter): take the "yes" branch, the "no" branch, or none (the state is
	/// left without a branch).
	/// </summary>
	internal enum ConditionBranchingNoObjectsAction
	{
		None,
		YesBranch,
		NoBranch,
	}
}
