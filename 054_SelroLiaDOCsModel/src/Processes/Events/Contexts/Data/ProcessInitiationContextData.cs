using System;

using SelroLia.DOCs.Model.References.ActiveAction;
using SelroLia.DOCs.Model.References.Procedures;

namespace SelroLia.DOCs.Model.Processes.Events.Contexts.Data
{
	/// <summary>
	/// Данные контекста события инициализации процесса.
	/// </summary>
	[Serializable]
	public class ProcessInitiationContextData : StateContextData
	{
		#region ProcessInitiationContextData()

		/// <summary>
		/// Создает новый контекст данных с параметрами по умолчанию.
		/// </summary>
		public ProcessInitiationContextData()
		{
		}

		#endregion
		#region ProcessInitiationContextData(StateContextData data)

		/// <summary>
		/// Создает объект и инициализирует его параметры на основе указанного контекста данных.
		/// </summary>
		/// <param name="data">
		/// Контекст данных, используемый для инициализации параметров.
		/// </param>
		internal ProcessInitiationContextData(StateContextData data) : base(data)
		{
		}

		#endregion
		#region ProcessInitiationContextData(StateObject)

		/// <summary>
		/// Создает объект и инициализирует его параметры на основе указанного переходного состояния.
		/// </summary>
		/// <param name="transitionState">
		/// Переходное состояние.
		/// </param>
		/// <exception cref="ArgumentNullException">
		/// <paramref name="transitionState"/> - <see langword="null"/>.
		/// </exception>
		public ProcessInitiationContextData(StateObject transitionState)
		{
			if (transitionState == null)
			{
				throw new ArgumentNullException("transitionState");
			}

			// This constructor does not call a base constructor that sets Connection, so it is
			// taken from the transition state's reference.
			Connection = transitionState.Reference.Connection;

			TransitionStateGuid = transitionState.Guid;
		}

		#endregion
		#region ProcessInitiationContextData(StateObject, StateObject, ActiveActionReferenceObject)

		/// <summary>
		/// Создает объект и инициализирует его параметры на основе указанных переходного состояния, состояния и активного действия.
		/// </summary>
		/// <param name="transitionState">
		/// Переходное состояние.
		/// </param>
		/// <param name="state">
		/// Состояние.
		/// </param>
		/// <param name="action">
		/// Активное действие.
		/// </param>
		/// <exception cref="ArgumentNullException">
		/// <paramref name="transitionState"/> - <see langword="null"/>;<br/>
		/// <paramref name="state"/> - <see langword="null"/>;<br/>
		/// <paramref name="action"/> - <see langword="null"/>.
		/// </exception>
		public ProcessInitiationContextData(StateObject transitionState, StateObject state, ActiveActionReferenceObject action) : base(state, action)
		{
			// The base constructor runs before this check, so state and action are processed
			// first, and a null transitionState is only reported after that.
			if (transitionState == null)
			{
				throw new ArgumentNullException("transitionState");
			}

			TransitionStateGuid = transitionState.Guid;
		}

		#endregion
		#region ProcessInitiationContextData(StateObject, StateObject, ProcessActionContextData)

		/// <summary>
		/// Создает объект и инициализирует его параметры на основе указанных переходного состояния, состояния и данных действия процесса.
		/// </summary>
		/// <param name="transitionState">
		/// Переходное состояние.
		/// </param>
		/// <param name="state">
		/// Состояние.
		/// </param>
		/// <param name="data">
		/// Данные действия процесса.
		/// </param>
		/// <exception cref="ArgumentNullException">
		/// <paramref name="transitionState"/> - <see langword="null"/>;<br/>
		/// <paramref name="state"/> - <see langword="null"/>;<br/>
		/// <paramref name="data"/> - <see langword="null"/>.
		/// </exception>
		public ProcessInitiationContextData(StateObject transitionState, StateObject state, ProcessActionContextData data) : base(state, data)
		{
			if (transitionState == null)
			{
				throw new ArgumentNullException("transitionState");
			}

			TransitionStateGuid = transitionState.Guid;
		}

		#endregion
		#region ProcessInitiationContextData(StateObject, ActiveActionReferenceObject)

		/// <summary>
		/// Создает объект и инициализирует его параметры на основе указанных состояния и активного действия.
		/// </summary>
		/// <param name="state">
		/// Состояние.
		/// </param>
		/// <param name="action">
		/// Активное действие.
		/// </param>
		/// <exception cref="ArgumentNullException">
		/// <paramref name="state"/> - <see langword="null"/>;<br/>
		/// <paramref name="action"/> - <see langword="null"/>.
		/// </exception>
		internal ProcessInitiationContextData(StateObject state, ActiveActionReferenceObject action) : base(state, action)
		{
		}
		#endregion

		/// <summary>
		/// Получает или задает идентификатор переходного состояния в виде GUID.
		/// </summary>
		[System.Xml.Serialization.XmlAttribute]
		public Guid TransitionStateGuid
		{
			// Written as an XML attribute. It stays Guid.Empty when the default constructor or the
			// internal state/action constructors are used.
			get;
			set;
		}

		/// <summary>
		/// Получает или задает данные переменных дочернего процесса.
		/// </summary>
		[System.Xml.Serialization.XmlIgnore]
		public Variables.ProcessVariableCollection ChildVariables
		{
			// Marked XmlIgnore, so child variables are lost when the object is saved to XML and
			// read back.
			get;
			set;
		}

		/// <summary>
		/// Returns default(T) when ChildVariables is null, so callers with a reference type T must
		/// handle null. The creator is never called in that case.
		/// </summary>
		internal T CreateProxyChildVariables<T>(Func<Variables.ProcessVariableCollection, EventContext, T> creator, EventContext context)
		{
			if (ChildVariables != null)
			{
				return creator(ChildVariables, context);
			}

			return default(T);
		}

		#region Copy(EventContextData)

		/// <summary>
		/// Копирует контекст данных в текущий объект.
		/// </summary>
		/// <param name="data">
		/// Контекст данных для копирования.
		/// </param>
		protected override void Copy(EventContextData data)
		{
			// Only another ProcessInitiationContextData carries a transition state identifier. For
			// any other source the current TransitionStateGuid is kept, and base.Copy still runs.
			if (data is ProcessInitiationContextData d)
			{
				TransitionStateGuid = d.TransitionStateGuid;
			}

			base.Copy(data);
		}

		#endregion
	}
}
