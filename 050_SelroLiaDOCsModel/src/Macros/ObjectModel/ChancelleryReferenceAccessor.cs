/*
 * Exposes to macros one operation that creates a chancellery resolution task, under an English and
 * a Russian name. Both pass the macro context a factory that wraps the created mail task in the
 * matching wrapper type.
 */
using System;
using SelroLia.DOCs.Model.Mail;
using SelroLia.DOCs.Model.Macros.ObjectModel.Types;
using SelroLia.DOCs.Model.References;
using SelroLia.DOCs.Model.References.Files;
using SelroLia.DOCs.Model.References.Users;
using SelroLia.DOCs.Model.References.RecordControlCards.Mail;

namespace SelroLia.DOCs.Model.Macros.ObjectModel
{
	public class ChancelleryReferenceAccessor : MarshalByRefObject
	{
		internal ChancelleryReferenceAccessor(MacroContext macroContext)
		{
			Context = macroContext;
			Context.Register(this);
		}

		internal MacroContext Context { get; }

		#region Кросс-доменный вызов

		/// <summary>
		/// Returning null gives this remoting object a lease that never expires, so a macro's proxy
		/// to it stays valid.
		/// </summary>
		public override Object InitializeLifetimeService()
		{
			return null;
		}

		#endregion

		#region Макрообертки (англ)

		#region Методы (англ)

		[Info(Language.EN, "Create resolution task")]
		public ResolutionTaskObj CreateResolutionTask()
		{
			// The cast throws InvalidCastException if the context supplies a task that is not a
			// MailResolution.
			return Context.CreateResolutionTask<ResolutionTaskObj>((MailTask task, MacroContext context) => ResolutionTaskObj.CreateInstance((MailResolution)task, context));
		}

		#endregion

		#endregion

		#region Макрообертки (рус)

		#region Методы (рус)

		[Info(Language.RU, "Создать задание", Key = "CreateResolutionTask")]
		public ЗаданиеКанцелярии СоздатьЗадание()
		{
			// Same call as CreateResolutionTask, except the factory wraps the task in
			// ЗаданиеКанцелярии; the Key ties this Russian entry to that English method.
			return Context.CreateResolutionTask<ЗаданиеКанцелярии>((MailTask task, MacroContext context) => ЗаданиеКанцелярии.CreateInstance((MailResolution)task, context));
		}

		#endregion

		#endregion
	}
}
