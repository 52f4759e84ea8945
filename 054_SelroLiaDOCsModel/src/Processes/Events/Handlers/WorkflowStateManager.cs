/*
 * Pauses or resumes the business processes whose objects link holds the object of the firing
 * event; the entry point name picks which. Run finds the linked processes with a search filter,
 * keeps only those in a status that fits the request, and calls Pause or Resume on each. The
 * result is true when no kept process returned false, so an object with no matching process also
 * yields true.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using SelroLia.DOCs.Model.Macros;
using SelroLia.DOCs.Model.References;
using SelroLia.DOCs.Model.References.Events;
using SelroLia.DOCs.Model.References.Processes;
using SelroLia.DOCs.Model.Search;

namespace SelroLia.DOCs.Model.Processes.Events.Handlers
{
	/// <summary>
	/// System event handler that pauses or resumes the business processes of the object whose
	/// event fires (the processes that hold it among their objects).
	/// </summary>
	internal sealed class WorkflowStateManager : ISystemEventHandlerProvider
	{
		/// <summary>
		/// These names are offered by GetEntryPoints and matched by the switch in Run, so both
		/// places must keep the same strings.
		/// </summary>
		private const string _pauseEntryPoint = "Pause";
		private const string _resumeEntryPoint = "Resume";

		private static readonly Guid _id = new Guid("5E2A7C19-3B84-4D6F-A1E0-8C9D2B47F365");

		public Guid Guid => _id;

		public string HandlerName => Resources.Strings.Texts.WorkflowStateManagerName;

		/// <summary>
		/// True when every process concerned took the request (see
		/// <see cref="ProcessReferenceObject.Pause()"/>, <see cref="ProcessReferenceObject.Resume"/>).
		/// </summary>
		public object Run(MacroContext context, string entryPoint, params object[] args)
		{
			if (context == null)
				throw new ArgumentNullException(nameof(context));

			ReferenceObject referenceObject = context.ReferenceObject;
			// Without an object there is nothing to search by, so false is returned and no process
			// is touched.
			if (referenceObject == null)
				return false;

			switch (entryPoint)
			{
				// Both Run and Running count as active here. ToArray fixes the list before any
				// Pause call, and All stops at the first process whose Pause returns false,
				// leaving later ones untouched.
				case _pauseEntryPoint:
					return FindProcesses(context.Connection, referenceObject)
						.Where(p => p.StatusType == ProcessReferenceObject.StatusTypes.Run || p.StatusType == ProcessReferenceObject.StatusTypes.Running)
						.ToArray()
						.All(p => p.Pause());

				// All on an empty list is true: with no paused processes, resuming reports
				// success.
				case _resumeEntryPoint:
					return FindProcesses(context.Connection, referenceObject)
						.Where(p => p.StatusType == ProcessReferenceObject.StatusTypes.Paused)
						.ToArray()
						.All(p => p.Resume());

				default:
					// An unknown entry point name throws instead of returning false.
					throw new InvalidOperationException(string.Format(Resources.Strings.Texts.EventsHandlerProvider_NoEntryPointExceptionFormat, entryPoint, HandlerName));
			}
		}

		public bool SupportsParameterGroup(Guid parameterGroupGuid) => true;

		public IEnumerable<IEntryPoint> GetEntryPoints() => new IEntryPoint[]
		{
			new EntryPoint(_pauseEntryPoint, Resources.Strings.Texts.SuspensionOfBusinessProcessText, typeof(bool)),
			new EntryPoint(_resumeEntryPoint, Resources.Strings.Texts.ResumptionOfBusinessProcessText, typeof(bool)),
		};

		/// <summary>
		/// The processes linked to the object through their objects link.
		/// </summary>
		private static IEnumerable<ProcessReferenceObject> FindProcesses(ServerConnection connection, ReferenceObject referenceObject)
		{
			var processesReference = new ProcessesReference(connection);
			// The results are copied with ToArray inside the using block, so the list is complete
			// before the filter is disposed.
			using (var filter = new Filter(processesReference.ParameterGroup))
			{
				var objectCondition = new ReferenceObjectTerm(filter.Terms)
				{
					Operator = ComparisonOperator.IsOneOf,
					Value = new[] { referenceObject },
				};
				// The path leads the IsOneOf term through the processes' objects link, so a
				// process matches when that link contains the given object.
				objectCondition.Path.AddGroup(processesReference.ParameterGroup.AnyReferenceLinks.Find(ProcessReferenceObject.Relations.Objects));

				return processesReference.Find(filter).OfType<ProcessReferenceObject>().ToArray();
			}
		}

		public override string ToString() => HandlerName;
	}
}
