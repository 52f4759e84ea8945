/*
 * Context data for leaving a process initiation state, carrying a finish flag and, optionally, the
 * child process variables.
 */
using System;
using System.Xml.Serialization;
using SelroLia.DOCs.Model.Processes.Variables;
using SelroLia.DOCs.Model.References;
using SelroLia.DOCs.Model.References.ActiveAction;
using SelroLia.DOCs.Model.References.Procedures;

namespace SelroLia.DOCs.Model.Processes.Events.Contexts.Data
{
	public class ExitProcessInitiationContextData : ExitStateContextData
	{
		public ExitProcessInitiationContextData()
		{
			// Both constructors set IsFinish to true, and XML deserialization may then overwrite
			// it.
			IsFinish = true;
		}

		public ExitProcessInitiationContextData(ProcessInitiationObject state, ActiveActionReferenceObject activeAction) :
			base(state, activeAction)
		{
			IsFinish = true;
		}

		[XmlAttribute]
		public bool IsFinish { get; set; }

		public ProcessVariableCollection ChildVariables { get; set; }

		internal T CreateProxyChildVariables<T>(Func<ProcessVariableCollection, EventContext, T> creator, EventContext context)
		{
			// With no child variables, the creator is not called and default(T) is returned.
			if (ChildVariables != null)
				return creator(ChildVariables, context);

			return default;
		}
	}
}
