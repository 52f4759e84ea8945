using SelroLia.DOCs.Resources.ProjectManagement;

namespace SelroLia.DOCs.References.ProjectManagement
{
	/// <summary>
	/// Provides methods of <see cref="ProjectElementState"/> extension.
	/// </summary>
	public static class ProjectElementStateExt
	{
		/// <summary>
		/// Returns string representation of <see cref="ProjectElementState"/> value.
		/// </summary>
		/// <param name="state"></param>
		/// <returns></returns>
		public static string GetString(this ProjectElementState state)
		{
			// Every value without its own case, including values added to the enum later, falls
			// through to Texts.Undefined, so this method never returns null.
			switch(state)
			{
				case ProjectElementState.Plan:
					return Texts.Plan;
				case ProjectElementState.Planning:
					return Texts.Planning;
				case ProjectElementState.Executing:
					return Texts.Executing;
				case ProjectElementState.Completed:
					return Texts.Completed;
				case ProjectElementState.Suspended:
					return Texts.Suspended;
				case ProjectElementState.Aborted:
					return Texts.Aborted;
				default:
					return Texts.Undefined;
			}
		}
	}
}
