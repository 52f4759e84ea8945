/*
 * Event data for leaving an agreement state. It adds the executors and solution branches, which
 * are set internally and excluded from XML, and a solution condition, which is serialised as an
 * attribute. Two proxy methods give the arrays to caller-supplied creators.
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
using SelroLia.DOCs.Resources;

namespace SelroLia.DOCs.Model.Processes.Events.Contexts.Data
{
	[Serializable]
	public class ExitAgreementStateContextDataEx : ExitUserStateContextData
	{
		public ExitAgreementStateContextDataEx()
		{
		}

		internal ExitAgreementStateContextDataEx(ExitUserStateContextData data)
			: base(data)
		{
		}

		/// <summary>
		/// Согласующие.
		/// </summary>
		[XmlIgnore]
		public User[] Executors { get; internal set; }

		/// <summary>
		/// Варианты решения, использованные во время согласования.
		/// </summary>
		[XmlIgnore]
		public BranchObject[] Solutions { get; internal set; }

		/// <summary>
		/// Условия окончания согласования.
		/// </summary>
		[XmlAttribute]
		public int SolutionCondition { get; set; }

		internal T CreateProxyExecutors<T>(Func<IEnumerable<ReferenceObject>, MacroContext, T> creator, MacroContext context)
		{
			return Executors != null ? creator(Executors, context) : default;
		}

		/// <summary>
		/// Returns default while Solutions is unset; otherwise it passes the branch objects to the
		/// creator as reference objects.
		/// </summary>
		internal T CreateProxySolutions<T>(Func<IEnumerable<ReferenceObject>, MacroContext, T> creator, MacroContext context)
		{
			return Solutions != null ? creator(Solutions, context) : default;
		}
	}
}
