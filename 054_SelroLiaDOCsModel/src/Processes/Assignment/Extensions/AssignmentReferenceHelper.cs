/*
 * Works in the opposite direction from AssignmentInternalReferenceHelper.Create: it maps a
 * reference-object type to the matching assignment class in the reference's Classes table.
 * GetClass is internal and static, so it needs no helper instance. The class also exposes
 * DisableUserCreateObject, which starts as true and can be changed only inside this assembly.
 */
using System;

using SelroLia.DOCs.Common.Extensions;
using SelroLia.DOCs.Model.References.Assignments;
using SelroLia.DOCs.Model.Plugins.Processes;

namespace SelroLia.DOCs.Model.Processes.Assignment.Extensions
{
	/// <summary>
	/// Класс, содержащий методы для управления пользовательскими объектами ссылочного типа <see cref="AssignmentReferenceObject"/> в интерфейсе пользователя.
	/// </summary>
	public sealed class AssignmentReferenceHelper : IAssignmentReferenceHelper
	{
		/// <summary>
		/// The generic argument is tested against each reference-object kind, most specific first,
		/// and the first match picks the class. For example, TAssignment =
		/// MacroProcessAssignmentReferenceObject returns reference.Classes.MacroProcessAssignment.
		/// The ProcessAssignment check comes last, so it applies only when no specialised check
		/// matches.
		/// </summary>
		internal static AssignmentType GetClass<TAssignment>(AssignmentReference reference)
			where TAssignment : ProcessAssignmentReferenceObject
		{
			Type assignmentType = typeof(TAssignment);

			if (assignmentType.IsInherit<AgreementProcessAssignmentReferenceObject>())
				return reference.Classes.AgreementProcessAssignment;

			if (assignmentType.IsInherit<WorkProcessAssignmentReferenceObject>())
				return reference.Classes.WorkProcessAssignment;

			if (assignmentType.IsInherit<DurationExceptionProcessAssignmentReferenceObject>())
				return reference.Classes.DurationExceptionProcessAssignment;

			if (assignmentType.IsInherit<NativeExceptionProcessAssignmentReferenceObject>())
				return reference.Classes.NativeExceptionProcessAssignment;

			if (assignmentType.IsInherit<NoExecutorExceptionProcessAssignmentReferenceObject>())
				return reference.Classes.NoExecutorExceptionProcessAssignment;

			if (assignmentType.IsInherit<NoSolutionExceptionProcessAssignmentReferenceObject>())
				return reference.Classes.NoSolutionExceptionProcessAssignment;

			if (assignmentType.IsInherit<MacroProcessAssignmentReferenceObject>())
				return reference.Classes.MacroProcessAssignment;

			if (assignmentType.IsInherit<RunSubprocessProcessAssignmentReferenceObject>())
				return reference.Classes.RunSubprocessProcessAssignment;

			if (assignmentType.IsInherit<ExceptionProcessAssignmentReferenceObject>())
				return reference.Classes.ExceptionProcessAssignment;

			if (assignmentType.IsInherit<ProcessAssignmentReferenceObject>())
				return reference.Classes.ProcessAssignment;

			// The caller gets null when no IsInherit check succeeds for TAssignment.
			return null;
		}

		/// <summary>
		/// Запрет создания объектов пользователем.
		/// </summary>
		public bool DisableUserCreateObject { get; internal set; } = true;
	}
}
