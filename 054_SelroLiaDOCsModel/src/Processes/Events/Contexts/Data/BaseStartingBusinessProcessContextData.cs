/*
 * Holds the data for a context that starts a business process. It can be built from a
 * create-process context, or from a procedure, a variable collection and two optional object
 * arrays. Initialize records the procedure's connection, the procedure itself, a cloned variable
 * collection bound to that procedure, and the attached and appendant objects. The proxy methods
 * hand these values to delegates that the caller supplies, and return default when the source is
 * null. Copy and the protected copy constructor carry the object arrays across alongside the base
 * state.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;
using SelroLia.DOCs.Common;
using SelroLia.DOCs.Model.Macros;
using SelroLia.DOCs.Model.Processes.Variables;
using SelroLia.DOCs.Model.References;
using SelroLia.DOCs.Model.References.Procedures;
using SelroLia.DOCs.Model.References.Users;

namespace SelroLia.DOCs.Model.Processes.Events.Contexts.Data
{
	[Serializable]
	public class BaseStartingBusinessProcessContextData : BusinessProcessContextData
	{
		#region Конструкторы

		public BaseStartingBusinessProcessContextData()
		{
		}

		public BaseStartingBusinessProcessContextData(CreateProcessContext context)
		{
			if (context == null)
				throw new ArgumentNullException(nameof(context));

			// Only a CreateWorkflowContext supplies variables. For any other context this is null,
			// and Initialize then throws ArgumentNullException.
			var variables = (context as CreateWorkflowContext)?.Variables;
			Initialize(context.Procedure, variables, context.GetObjects(), context.GetAppendantObjects());
		}

		public BaseStartingBusinessProcessContextData(ProcedureReferenceObject procedure, ProcessVariableCollection variables, ReferenceObject[] objects = null, ReferenceObject[] appendantObjects = null)
		{
			Initialize(procedure, variables, objects, appendantObjects);
		}

		/// <summary>
		/// When data is null, the base constructor still runs, and Objects and AppendantObjects
		/// stay null.
		/// </summary>
		protected BaseStartingBusinessProcessContextData(StartingBusinessProcessContextData data)
			: base(data)
		{
			if (data == null)
				return;

			Objects = data.Objects;
			AppendantObjects = data.AppendantObjects;
		}

		/// <summary>
		/// All public non-default constructors pass through here, so the procedure and variables
		/// are required.
		/// </summary>
		private void Initialize(ProcedureReferenceObject procedure, ProcessVariableCollection variables, ReferenceObject[] objects, ReferenceObject[] appendantObjects)
		{
			if (procedure == null)
				throw new ArgumentNullException(nameof(procedure));
			if (variables == null)
				throw new ArgumentNullException(nameof(variables));

			Connection = procedure.Reference.Connection;
			Procedure = procedure;
			// Stores the result of Clone rather than the collection passed in, so later edits do
			// not act on the caller's instance.
			UserVariables = variables.Clone();
			// Creates a context if the clone has none, so SetOwnerProcedure always has a target.
			if (UserVariables.Context == null)
				UserVariables.Context = new ProcessVariableCollectionContext();
			UserVariables.Context.SetOwnerProcedure(procedure);
			// Null arrays become empty arrays. Only the parameterless and copy constructors can
			// leave these properties null.
			Objects = objects ?? Array.Empty<ReferenceObject>();
			AppendantObjects = appendantObjects ?? Array.Empty<ReferenceObject>();
		}
		#endregion

		#region Свойства

		/// <summary>
		/// Объекты, присоединённые к процессу при запуске.
		/// Присоединённый объект является основой, вокруг которой разворачивается вся логика процесса на всех участвующих клиентских приложениях.
		/// </summary>
		[XmlIgnore]
		public ReferenceObject[] Objects { get; private set; }

		/// <summary>
		/// Вспомогательные объекты, на которые можно сослаться в процессе.
		/// </summary>
		[XmlIgnore]
		public ReferenceObject[] AppendantObjects { get; private set; }

		/// <summary>
		/// Объект, с которым можно связать данные контекст.
		/// </summary>
		[XmlIgnore]
		public override ReferenceObject ReferenceObject => Procedure;
		#endregion

		#region Методы

		/// <summary>
		/// The author is the user of the connection's client view, not anything stored in this
		/// object.
		/// </summary>
		internal override User GetWorkflowAuthor()
		{
			return Connection.ClientView.GetUser();
		}

		/// <summary>
		/// Uses UserVariables directly instead of the derived Variables collection that the base
		/// class uses.
		/// </summary>
		internal sealed override T CreateProxyVariables<T>(Func<ProcessVariableCollection, EventContext, T> creator, EventContext context)
		{
			return UserVariables != null ? creator(UserVariables, context) : default;
		}

		/// <summary>
		/// Passes only the first attached object; an empty array gives the creator null.
		/// </summary>
		internal T CreateProxyAttachedObject<T>(Func<ReferenceObject, MacroContext, T> creator, MacroContext context)
		{
			return Objects != null ? creator(Objects.FirstOrDefault(), context) : default;
		}

		internal T CreateProxyAttachedObjects<T>(Func<IEnumerable<ReferenceObject>, MacroContext, T> creator, MacroContext context)
		{
			return Objects != null ? creator(Objects, context) : default;
		}

		internal T CreateProxyAppendantObjects<T>(Func<IEnumerable<ReferenceObject>, MacroContext, T> creator, MacroContext context)
		{
			return AppendantObjects != null ? creator(AppendantObjects, context) : default;
		}

		/// <summary>
		/// Takes the source's object arrays only when it is also starting-process data; the base
		/// copy runs afterwards in either case.
		/// </summary>
		protected override void Copy(EventContextData data)
		{
			if (data is BaseStartingBusinessProcessContextData context)
			{
				Objects = context.Objects;
				AppendantObjects = context.AppendantObjects;
			}
			base.Copy(data);
		}
		#endregion
	}
}
