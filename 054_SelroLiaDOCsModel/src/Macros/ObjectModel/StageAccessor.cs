using System;

using SelroLia.DOCs.Model.Access;
using SelroLia.DOCs.Model.Macros;
using SelroLia.DOCs.Model.Stages;

namespace SelroLia.DOCs.Model.Macros.ObjectModel
{
	/// <summary>
	/// Предоставляет в макросах доступ к свойствам этапа.
	/// </summary>
	/// <seealso cref="System.MarshalByRefObject" />
	/// <seealso cref="IProxyValue" />
	public class StageAccessor : MarshalByRefObject, IProxyValue
	{
		/// <summary>
		/// Registers with the macro context; the stage is not checked for null.
		/// </summary>
		internal StageAccessor(Stage stage, MacroContext context)
		{
			Stage = stage;
			Context = context;

			Context.Register(this);
		}

		internal Stage Stage { get; }

		internal MacroContext Context { get; }

		/// <summary>
		/// Отключает срок службы для объекта.
		/// </summary>
		/// <returns>Значение <c>null</c>, указывающего, что срок действия этого экземпляра никогда не истекает.</returns>
		/// <remarks>Данный метод переопределяет метод LifetimeServices.InitializeLifetimeService класса <see cref="MarshalByRefObject" />.</remarks>
		public override object InitializeLifetimeService()
		{
			// Null lease lifetime keeps the remoting proxy alive for the whole macro session.
			return null;
		}

		object IProxyValue.GetRealValue()
		{
			// Gives the underlying stage back when a macro passes this proxy into model code.
			return Stage;
		}

		/// <summary>
		/// Наименование этапа.
		/// </summary>
		public string Name => Stage.Name;

		/// <summary>
		/// Комментарий к этапу.
		/// </summary>
		public string Comment => Stage.Comment;

		/// <summary>
		/// Идентификатор этапа.
		/// </summary>
		public int Id => Stage.Id;

		/// <summary>
		/// Уникальный идентификатор этапа.
		/// </summary>
		public Guid Guid => Stage.Guid;

		/// <summary>
		/// Наименование этапа.
		/// </summary>
		public string Наименование => Name;

		/// <summary>
		/// Комментарий к этапу.
		/// </summary>
		public string Комментарий => Comment;

		/// <summary>
		/// Идентификатор этапа.
		/// </summary>
		public int Идентификатор => Id;

		/// <summary>
		/// Уникальный идентификатор этапа.
		/// </summary>
		public Guid УникальныйИдентификатор => Guid;
	}
}
