/*
 * Builds the process-assignment reference object that matches an assignment class and attaches the
 * shared process helper to it. The explicit interface property ProcessHelper holds that helper.
 * CreateReferenceObjectForClass asks Create for a concrete instance, then copies the helper into
 * it. ProcessHelper should be set before objects are created, or each new instance gets a null
 * helper.
 */
using SelroLia.DOCs.Model.References.Assignments;
using SelroLia.DOCs.Model.Plugins.Processes;

namespace SelroLia.DOCs.Model.Processes.Assignment.Extensions
{
	/// <summary>
	/// Класс, содержащий методы для управления пользовательскими объектами ссылочного типа <see cref="AssignmentReferenceObject"/> в интерфейсе пользователя.
	/// </summary>
	public sealed class AssignmentInternalReferenceHelper : IAssignmentInternalReferenceHelper
	{
		IAssignmentReferenceHelper IAssignmentInternalReferenceHelper.ProcessHelper { get; set; }

		AssignmentReferenceObject IAssignmentInternalReferenceHelper.CreateReferenceObjectForClass(
			AssignmentReference reference, AssignmentType type)
		{
			// Create returns null for a class that none of its checks accept, which is passed on
			// to the caller.
			ProcessAssignmentReferenceObject instance = Create(reference, type);

			if (instance is null)
				return null;

			// The cast needs the concrete AssignmentReferenceHelper: another implementation throws
			// InvalidCastException, while a null helper stays null.
			instance.ProcessHelper = (AssignmentReferenceHelper)((IAssignmentInternalReferenceHelper)this).ProcessHelper;

			return instance;
		}

		/// <summary>
		/// Checks run from the most specific flag to the general ones, and the first true flag
		/// wins. A class flagged both IsWorkProcessAssignment and IsProcessAssignment yields a
		/// WorkProcessAssignmentReferenceObject. Moving the IsExceptionProcessAssignment or
		/// IsProcessAssignment check earlier would return base objects for specialised classes.
		/// </summary>
		private static ProcessAssignmentReferenceObject Create(AssignmentReference reference, AssignmentType type)
		{
			if (type.IsAgreementProcessAssignment)
				return new AgreementProcessAssignmentReferenceObject(reference);

			if (type.IsWorkProcessAssignment)
				return new WorkProcessAssignmentReferenceObject(reference);

			if (type.IsDurationExceptionProcessAssignment)
				return new DurationExceptionProcessAssignmentReferenceObject(reference);

			if (type.IsNativeExceptionProcessAssignment)
				return new NativeExceptionProcessAssignmentReferenceObject(reference);

			if (type.IsNoExecutorExceptionProcessAssignment)
				return new NoExecutorExceptionProcessAssignmentReferenceObject(reference);

			if (type.IsNoSolutionExceptionProcessAssignment)
				return new NoSolutionExceptionProcessAssignmentReferenceObject(reference);

			if (type.IsMacroProcessAssignment)
				return new MacroProcessAssignmentReferenceObject(reference);

			if (type.IsRunSubprocessProcessAssignment)
				return new RunSubprocessProcessAssignmentReferenceObject(reference);

			if (type.IsExceptionProcessAssignment)
				return new ExceptionProcessAssignmentReferenceObject(reference);

			if (type.IsProcessAssignment)
				return new ProcessAssignmentReferenceObject(reference);

			return null;
		}
	}
}
