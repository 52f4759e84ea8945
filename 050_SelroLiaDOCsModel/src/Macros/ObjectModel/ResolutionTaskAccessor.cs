/*
 * Exposes a MailResolution, held as the MailTask of the MailTaskAccessor base, to macro code. Its
 * responsible user and comment appear under both English and Russian property names, which read
 * and write the same fields. ResolutionTaskObj and ЗаданиеКанцелярии are the concrete English and
 * Russian types. Each has a factory that returns null for a null resolution, and an implicit
 * conversion to the matching general task wrapper.
 */
using SelroLia.DOCs.Model.Macros.ObjectModel.Types;
using SelroLia.DOCs.Model.References;
using SelroLia.DOCs.Model.References.RecordControlCards.Mail;
using SelroLia.DOCs.Model.References.Users;

namespace SelroLia.DOCs.Model.Macros.ObjectModel
{
	#region CLASS ResolutionTaskAccessor : MailTaskAccessor

	/// <summary>
	/// Задание канцелярии
	/// </summary>
	public class ResolutionTaskAccessor : MailTaskAccessor
	{
		#region Constructor

		internal ResolutionTaskAccessor(MailResolution mailResolution, MacroContext macroContext) : base(mailResolution, macroContext)
			{}

		#endregion Constructor

		#region Properties

		/// <summary>
		/// Downcasts the base MailTask; this holds because every constructor here takes a
		/// MailResolution.
		/// </summary>
		internal MailResolution MailResolution => (MailResolution)MailTask;

		#region Responsible

		/// <summary>
		/// Ответственный
		/// </summary>
		[Info(Language.EN)]
		public UserRefObj Responsible
		{
			get
			{
				// Passes the responsible straight to UserRefObj.CreateInstance without a null
				// check, unlike the Russian getter, which tests for null itself.
				return UserRefObj.CreateInstance(MailResolution.Responsible, Context);
			}
			set
			{
				// The accessor is turned into its ReferenceObject and assigned only when that
				// object is a User; anything else leaves the current responsible unchanged.
				if ((ReferenceObject)(ObjectAccessor)value is User user)
					MailResolution.Responsible = user;
			}
		}

		#endregion Responsible

		#region Comment

		/// <summary>
		/// Комментарий
		/// </summary>
		[Info(Language.EN)]
		public string Comment
		{
			get
			{
				return MailResolution.Comment;
			}
			set
			{
				MailResolution.Comment = value;
			}
		}
		#endregion Comment

		#region Ru

		[Info(Language.RU, Key = "Responsible")]
		public Пользователь Ответственный
		{
			get
			{
				return MailResolution.Responsible == null ? null : Пользователь.CreateInstance(MailResolution.Responsible, Context);
			}
			set
			{
				// The explicit null check skips the conversion for null, so assigning null leaves
				// the responsible as it was.
				if (value != null && (ReferenceObject)(ObjectAccessor)value is User user)
					MailResolution.Responsible = user;
			}
		}

		#region Комментарий

		[Info(Language.RU, Key = "Comment")]
		public string Комментарий
		{
			get
			{
				return MailResolution.Comment;
			}
			set
			{
				MailResolution.Comment = value;
			}
		}
		#endregion Комментарий
		#endregion Ru
		#endregion Properties
	}
	#endregion CLASS ResolutionTaskAccessor : MailTaskAccessor
	#region CLASS ResolutionTaskObj : ResolutionTaskAccessor

	/// <summary>
	/// Задание канцелярии
	/// </summary>
	[TypeInfo(Language.EN, "Resolution task object")]
	public class ResolutionTaskObj : ResolutionTaskAccessor
	{
		#region Constructor

		internal ResolutionTaskObj(MailResolution resolutionTask, MacroContext macroContext) : base(resolutionTask, macroContext)
			{ }
		#endregion Constructor

		public static ResolutionTaskObj CreateInstance(MailResolution mailTask, MacroContext context)
		{
			// A null resolution gives null; the context is not checked.
			if (mailTask == null)
				return null;

			return new ResolutionTaskObj(mailTask, context);
		}

		/// <summary>
		/// Re-wraps the same resolution as a general MailTaskObj through CastFrom and MailTaskObj's
		/// factory; a null source gives null.
		/// </summary>
		public static implicit operator MailTaskObj(ResolutionTaskObj resolutionTask)
		{
			return resolutionTask?.CastFrom<MailTaskObj>(MailTaskObj.CreateInstance);
		}
	}
	#endregion CLASS ResolutionTaskObj : ResolutionTaskAccessor
	#region CLASS ЗаданиеКанцелярии : ResolutionTaskAccessor

	/// <summary>
	/// Задание канцелярии
	/// </summary>
	[TypeInfo(Language.RU, "Задание канцелярии", Key = "ResolutionTaskObj")]
	public class ЗаданиеКанцелярии : ResolutionTaskAccessor
	{
		#region Constructor

		internal ЗаданиеКанцелярии(MailResolution resolutionTask, MacroContext macroContext) : base(resolutionTask, macroContext)
			{ }
		#endregion Constructor

		public static ЗаданиеКанцелярии CreateInstance(MailResolution mailTask, MacroContext context)
		{
			if (mailTask == null)
				return null;

			return new ЗаданиеКанцелярии(mailTask, context);
		}

		public static implicit operator Задание(ЗаданиеКанцелярии задание)
		{
			// This is the Russian counterpart, which builds a Задание through its factory, or
			// returns null for a null source.
			return задание?.CastFrom<Задание>(Задание.CreateInstance);
		}
	}
	#endregion CLASS ЗаданиеКанцелярии : ResolutionTaskAccessor
}
