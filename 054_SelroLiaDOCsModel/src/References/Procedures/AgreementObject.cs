/*
 * Exposes an agreement step's settings as typed views over its stored parameter values and links.
 * Each property looks up a field Guid in ParameterValues, or a group Guid in the one-to-many
 * links, and casts the result. The Guid tables name the fields, relations and group, but only some
 * fields have a typed property here. The overrides report that this step type takes user
 * decisions, supports durations and has solutions.
 */
using System;
using System.Linq;

using SelroLia.DOCs.Model.Parameters;
using SelroLia.DOCs.Model.References.Links;

namespace SelroLia.DOCs.Model.References.Procedures
{
	/// <summary>
	/// Шаг "Согласование": задание группе исполнителей, итог которого дают решения (Groups.Solutions).
	/// </summary>
	public class AgreementObject : StateObject
	{
		/// <summary>
		/// Guids of the step's parameters, used as keys into ParameterValues by the properties
		/// below.
		/// </summary>
		public static class Fields
		{
			public static readonly Guid Text = new Guid( "5db5c021-05df-5740-974e-190865bdf854" );
			public static readonly Guid TextMethod = new Guid( "6d39ba16-9445-596b-82d3-ce56dcbf9fd9" );
			public static readonly Guid ThemeMethod = new Guid( "acbb38c4-86db-5bff-a683-de57954dcb6e" );
			public static readonly Guid UsingRoles = new Guid( "3e010295-1df7-5ce4-8e68-dd3ed1542ee5" );
			public static readonly Guid NoExecutorException = new Guid( "f1c05764-ecd7-581a-88d1-e4bf8ba3e95d" );
			public static readonly Guid BranchException = new Guid( "54b31f23-2dbc-5c52-af6b-84c39543e4ef" );
			public static readonly Guid WaitingAllExecutors = new Guid( "12910dc0-8a6a-5ef5-9ae1-2a7b7f7216cc" );
			public static readonly Guid Duration = new Guid( "0798eb86-c7ed-55f9-b9e4-1f5b4d321813" );
			public static readonly Guid DurationException = new Guid( "120f9339-2a85-5df8-b12d-976d1869c411" );
			public static readonly Guid GlobalDuration = new Guid( "053a2590-9131-581e-a220-16afff93aec5" );
			public static readonly Guid GlobalDurationException = new Guid( "93df0d7e-3667-5fd4-a97f-f8f6d89c3758" );
		}

		/// <summary>
		/// Guids of the step's relations; no member of this class reads them.
		/// </summary>
		public static class Relations
		{
			public static readonly Guid Sender = new Guid( "94664b1a-ea21-5d57-8ab4-d3d4e8ef2763" );
			public static readonly Guid Executors = new Guid( "71853dc8-8934-5537-844d-4934d98e06b6" );
			public static readonly Guid Calendar = new Guid( "a61e8e4c-5a62-5005-bd65-deb88f30c4e6" );
			public static readonly Guid Documents = new Guid( "fbc52f5c-ccbb-5ee3-b693-45e86d387f58" );
			public static readonly Guid Macro = new Guid( "2931dd9d-0d01-51fe-a5d1-32ec5bd1ecdc" );
		}

		/// <summary>
		/// Guid of the link group that holds the step's solutions, read by SolutionsLink.
		/// </summary>
		public static class Groups
		{
			public static readonly Guid Solutions = new Guid( "3c02606c-e1a0-52ea-9d1a-0cbe950bba84" );
		}

		/// <summary>
		/// Internal, so steps of this kind are created only from within this assembly, for the
		/// state reference given.
		/// </summary>
		internal AgreementObject( StateReference reference )
			: base( reference )
		{
		}

		/// <summary>
		/// Each typed accessor casts the stored value. A value of another parameter type makes the
		/// cast throw InvalidCastException, while a null value comes back as null.
		/// </summary>
		public StringParameter Text => (StringParameter)ParameterValues[ Fields.Text ];

		public BooleanParameter UsingRoles => (BooleanParameter)ParameterValues[ Fields.UsingRoles ];

		/// <summary>
		/// Итог подводится только когда ответили все исполнители.
		/// </summary>
		public BooleanParameter WaitingAllExecutors => (BooleanParameter)ParameterValues[ Fields.WaitingAllExecutors ];

		/// <summary>
		/// Guid шага-исключения на случай, когда исполнитель не найден.
		/// </summary>
		public GuidParameter NoExecutorException => (GuidParameter)ParameterValues[ Fields.NoExecutorException ];

		/// <summary>
		/// Guid шага-исключения на случай, когда решения не ведут ни к одному переходу.
		/// </summary>
		public GuidParameter BranchException => (GuidParameter)ParameterValues[ Fields.BranchException ];

		/// <summary>
		/// Guid of the exception step for a duration overrun, in the same way as
		/// NoExecutorException and BranchException above.
		/// </summary>
		public GuidParameter DurationException => (GuidParameter)ParameterValues[ Fields.DurationException ];

		public GuidParameter GlobalDurationException => (GuidParameter)ParameterValues[ Fields.GlobalDurationException ];

		/// <summary>
		/// Solutions reads this link. Each read of Solutions copies the linked objects into a new
		/// array, so editing that array does not change the link.
		/// </summary>
		public OneToManyRelation SolutionsLink => Links.ToMany[ Groups.Solutions ];

		/// <summary>
		/// Решения согласования: каждое указывает переход и условие итога.
		/// </summary>
		public AgreementSolutionReferenceObject[] Solutions => SolutionsLink.GetLinkedObjects<AgreementSolutionReferenceObject>().ToArray();

		/// <summary>
		/// These three flags are constant for this step type, whatever its parameter values are.
		/// </summary>
		public override Boolean IsUserDecides => true;

		public override Boolean SupportDuration => true;

		public override Boolean SupportSolutions => true;
	}
}
