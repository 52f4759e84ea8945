using SelroLia.DOCs.Model.Macros.ObjectModel.Types;

namespace SelroLia.DOCs.Model.Macros.ObjectModel
{
	#region MailMessageObj: Mail Message
	/// <summary>
	/// Mail Message macro object
	/// </summary>
	[TypeInfo(Language.EN, "Mail Message")]
	public class MailMessageObj : MailMessageAccessor
	{
		/// <summary>
		/// Internal, so code outside this assembly gets instances only through CreateInstance.
		/// </summary>
		internal MailMessageObj(SelroLia.DOCs.Model.Mail.MailMessage mailMessage, MacroContext macroContext)
			: base(mailMessage, macroContext)
		{
			// Конструктор закрываем, экземпляры объектов создаются на лету в методе CreateInstance
		}

		/// <summary>
		/// Return mail message macro object
		/// </summary>
		public static MailMessageObj CreateInstance(SelroLia.DOCs.Model.Mail.MailMessage mailMessage, MacroContext context)
		{
			// A missing message yields null rather than a wrapper around nothing; the context is
			// passed on unchecked.
			if (mailMessage == null)
				return null;

			return new MailMessageObj(mailMessage, context);
		}
	}
	#endregion MailMessageObj: Mail Message
	#region Сообщение: Сообщение
	/// <summary>
	/// Mail Message macro object
	/// </summary>
	[TypeInfo(Language.RU, Key = "MailMessageObj")]
	public class Сообщение : MailMessageAccessor
	{
		/// <summary>
		/// Same contract as MailMessageObj; change both classes together so either naming gives the
		/// same result.
		/// </summary>
		internal Сообщение(SelroLia.DOCs.Model.Mail.MailMessage mailMessage, MacroContext macroContext)
			: base(mailMessage, macroContext)
		{
			// Конструктор закрываем, экземпляры объектов создаются на лету в методе CreateInstance
		}

		/// <summary>
		/// Return mail message macro object
		/// </summary>
		public static Сообщение CreateInstance(SelroLia.DOCs.Model.Mail.MailMessage mailMessage, MacroContext context)
		{
			if (mailMessage == null)
				return null;

			return new Сообщение(mailMessage, context);
		}
	}
	#endregion Сообщение: Сообщение
}
