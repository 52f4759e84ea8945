using System;
using SelroLia.DOCs.Model.References;
using SelroLia.DOCs.Model.References.ActiveAction;
using SelroLia.DOCs.Model.References.Files;
using SelroLia.DOCs.Model.References.Users;
using SelroLia.DOCs.Model.Expressions;
using SelroLia.DOCs.Model.Expressions.Template;
using SelroLia.DOCs.Model.Processes.Mail;
using SelroLia.DOCs.Model.Processes.Mail.Data;
using SelroLia.DOCs.Model.Processes.Criteria;
using SelroLia.DOCs.Model.Processes.Events;


namespace SelroLia.DOCs.Model.Processes.Objects.Exceptions
{
	/// <summary>
	/// Kinds of exception a process can raise; the cases are listed in the summaries below.
	/// </summary>
	public enum ExceptionHandlerType
	{
		/// <summary>
		/// Истекла продолжительность процесса
		/// </summary>
		Duration,

		/// <summary>
		/// Нет исполнителя
		/// </summary>
		NoExecutor,

		/// <summary>
		/// Не найден маршрут
		/// </summary>
		NoSolution,

		/// <summary>
		/// Прочие системные ошибки
		/// </summary>
		Native
	}

	/// <summary>
	/// Marks an exception that only informs (a missed deadline): the wrapper records it as info, not as a failure.
	/// </summary>
	public interface ISupportInfoException
	{
	}

	/// <summary>
	/// Lets an exception carry extra data; the return type is object, so callers must cast it.
	/// </summary>
	public interface ISupportExtendedData
	{
		object GetExtendedData();
	}

	/// <summary>
	/// Lets one exception report other exceptions tied to it.
	/// </summary>
	public interface ISupportLinkedExceptions
	{
		System.Exception[] LinkedExceptions { get; }
	}

	/// <summary>
	/// Tells exception resolution whether to take the context into account or skip it.
	/// </summary>
	internal enum ResolveExceptionContextMode
	{
		Include,
		Ignore
	}
}
