/*
 * Represents one assignment type in the class tree and reports, by inheritance from fixed keys,
 * which predefined kind it is. It also restricts who may create objects of process assignment
 * types.
 */
using SelroLia.DOCs.Model.Classes;

namespace SelroLia.DOCs.Model.References.Assignments
{
	public class AssignmentType : ClassObject
	{
		/// <summary>
		/// Adds one rule to the base: a non-system connection cannot create objects of
		/// ProcessAssignment or of any type inheriting it. Example: on a user connection, a type
		/// whose IsProcessAssignment is true reports false, while on a system connection the same
		/// type reports whatever the base allows.
		/// </summary>
		public override bool CanCreateObjects
		{
			get
			{
				if( !base.CanCreateObjects )
					return false;

				return Classes.Owner.Connection.IsSystem || !this.IsProcessAssignment;
			}
		}

		internal AssignmentType(AssignmentTypes owner) : base(owner)
		{
		}

		public new AssignmentTypes Classes => (AssignmentTypes)base.Classes;

		/// <summary>
		/// Предопределенный тип <see cref="AssignmentReferenceObject"/>
		/// </summary>
		public bool IsAssignmentReferenceObject => IsInherit( AssignmentTypes.Keys.AssignmentReferenceObject );

		/// <summary>
		/// Предопределенный тип <see cref="MemoReferenceObject"/>
		/// </summary>
		public bool IsMemoReferenceObject => IsInherit( AssignmentTypes.Keys.MemoReferenceObject );

		/// <summary>
		/// Предопределенный тип <see cref="AssignmentWithExecutorsList"/>
		/// </summary>
		public bool IsAssignmentWithExecutorsList => IsInherit( AssignmentTypes.Keys.AssignmentWithExecutorsList );

		/// <summary>
		/// Предопределенный тип <see cref="GroupAssignment"/>
		/// </summary>
		public bool IsGroupAssignment => IsInherit( AssignmentTypes.Keys.GroupAssignment );

		/// <summary>
		/// Like the properties above, these use IsInherit rather than an equality check on the key,
		/// so derived types answer true as well.
		/// </summary>
		public bool IsProcessAssignment => IsInherit( AssignmentTypes.Keys.ProcessAssignment );

		public bool IsAgreementProcessAssignment => IsInherit( AssignmentTypes.Keys.AgreementProcessAssignment );

		public bool IsWorkProcessAssignment => IsInherit( AssignmentTypes.Keys.WorkProcessAssignment );

		public bool IsExceptionProcessAssignment => IsInherit( AssignmentTypes.Keys.ExceptionProcessAssignment );

		public bool IsDurationExceptionProcessAssignment => IsInherit( AssignmentTypes.Keys.DurationExceptionProcessAssignment );

		public bool IsNoExecutorExceptionProcessAssignment => IsInherit( AssignmentTypes.Keys.NoExecutorExceptionProcessAssignment );

		public bool IsNoSolutionExceptionProcessAssignment => IsInherit( AssignmentTypes.Keys.NoSolutionExceptionProcessAssignment );

		public bool IsNativeExceptionProcessAssignment => IsInherit( AssignmentTypes.Keys.NativeExceptionProcessAssignment );

		public bool IsMacroProcessAssignment => IsInherit( AssignmentTypes.Keys.MacroProcessAssignment );

		public bool IsRunSubprocessProcessAssignment => IsInherit( AssignmentTypes.Keys.RunSubprocessProcessAssignment );

		/// <summary>
		/// ProjectAssignment is tested here but is not in the factory's reserved key set.
		/// </summary>
		public bool IsProjectAssignment => IsInherit( AssignmentTypes.Keys.ProjectAssignment );
	}
}
