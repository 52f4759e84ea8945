using SelroLia.DOCs.Model.Macros.ObjectModel.Types;

namespace SelroLia.DOCs.Model.Macros.ObjectModel
{
	#region MailTaskObj: Mail Task
	/// <summary>
	/// Mail Task macro object
	/// </summary>
	[TypeInfo(Language.EN, "Mail Task")]
	public class MailTaskObj : MailTaskAccessor
	{
		/// <summary>
		/// Internal, so outside code obtains instances only via CreateInstance.
		/// </summary>
		internal MailTaskObj(SelroLia.DOCs.Model.Mail.MailTask mailTask, MacroContext macroContext)
			: base(mailTask, macroContext)
		{
			// Конструктор закрываем, экземпляры объектов создаются на лету в методе CreateInstance
		}

		/// <summary>
		/// Return task macro object
		/// </summary>
		public static MailTaskObj CreateInstance(SelroLia.DOCs.Model.Mail.MailTask mailTask, MacroContext context)
		{
			// A null task gives null, not a wrapper; the context is not checked here.
			if (mailTask == null)
				return null;

			return new MailTaskObj(mailTask, context);
		}
	}
	#endregion MailTaskObj: Mail Task
	#region Задание: Задание
	/// <summary>
	/// Mail Task macro object
	/// </summary>
	[TypeInfo(Language.RU, Key = "MailTaskObj")]
	public class Задание : MailTaskAccessor
	{
		/// <summary>
		/// Mirrors MailTaskObj with the same null rule; change both together so scripts get the
		/// same result under either naming.
		/// </summary>
		internal Задание(SelroLia.DOCs.Model.Mail.MailTask mailTask, MacroContext macroContext)
			: base(mailTask, macroContext)
		{
			// Конструктор закрываем, экземпляры объектов создаются на лету в методе CreateInstance
		}

		/// <summary>
		/// Return task macro object
		/// </summary>
		public static Задание CreateInstance(SelroLia.DOCs.Model.Mail.MailTask mailTask, MacroContext context)
		{
			if (mailTask == null)
				return null;

			return new Задание(mailTask, context);
		}
	}
	#endregion Задание: Задание
}
