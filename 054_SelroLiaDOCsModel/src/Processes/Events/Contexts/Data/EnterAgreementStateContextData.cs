/*
 * Event data for entering an agreement state. It copies the state data and carries the executors,
 * which are set only inside the assembly, for macro proxies.
 */
using System;
using System.Collections.Generic;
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
	public class EnterAgreementStateContextData : StateContextData
	{
		public EnterAgreementStateContextData()
		{
		}

		internal EnterAgreementStateContextData(StateContextData data)
			: base(data)
		{
		}

		[XmlIgnore]
		public IEnumerable<User> Executors { get; internal set; }

		/// <summary>
		/// Returns default while Executors is unset; otherwise it passes the users to the creator
		/// as reference objects.
		/// </summary>
		internal T CreateProxyExecutors<T>(Func<IEnumerable<ReferenceObject>, MacroContext, T> creator, MacroContext context)
		{
			return Executors != null ? creator(Executors, context) : default;
		}
	}
}
