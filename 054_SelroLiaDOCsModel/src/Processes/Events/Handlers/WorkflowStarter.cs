using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

using SelroLia.DOCs.Common;
using SelroLia.DOCs.Model.Macros;
using SelroLia.DOCs.Model.Processes.Events.Contexts;
using SelroLia.DOCs.Model.References;
using SelroLia.DOCs.Model.References.Events;
using SelroLia.DOCs.Model.References.Procedures;

namespace SelroLia.DOCs.Model.Processes.Events.Handlers
{
	/// <summary>
	/// System event handler that starts a business process by a procedure when an object's event
	/// fires: each business procedure is an entry point (named by its Guid), and the object of the
	/// event becomes the object of the process.
	/// </summary>
	internal sealed class WorkflowStarter : ISystemEventHandlerProvider, IEntryPointWithConnectionProvider
	{
		private static readonly Guid _id = new Guid("0D9B2C4E-6F1A-4B8E-9C57-3A2E1F64B7D1");

		public Guid Guid => _id;

		public string HandlerName => Resources.Strings.Texts.WorkflowStarterName;

		/// <summary>
		/// The process is created as <see cref="ProcedureReferenceObject.CreateProcess"/> creates
		/// it (start rules, create-process event, generation and start); false when the procedure
		/// is not found or the process was not created.
		/// </summary>
		public object Run(MacroContext context, string entryPoint, params object[] args)
		{
			if (context == null)
				throw new ArgumentNullException(nameof(context));

			if (!Guid.TryParse(entryPoint, out Guid procedureGuid))
				return false;

			if (!(FindProcedure(context.Connection, procedureGuid) is BusinessProcedureReferenceObject procedure))
				return false;

			ReferenceObject[] objects = context.ReferenceObject == null
				? Array.Empty<ReferenceObject>()
				: new[] { context.ReferenceObject };

			return procedure.CreateProcess(new CreateWorkflowContext(procedure, objects));
		}

		/// <summary>
		/// An object's event of any reference may start a process.
		/// </summary>
		public bool SupportsParameterGroup(Guid parameterGroupGuid) => true;

		/// <summary>
		/// Without a connection no procedure can be listed.
		/// </summary>
		public IEnumerable<IEntryPoint> GetEntryPoints() => Array.Empty<IEntryPoint>();

		public IEnumerable<IEntryPoint> GetEntryPoints(ServerConnection connection)
		{
			if (connection == null)
				throw new ArgumentNullException(nameof(connection));

			Reference procedures = connection.ReferenceCatalog.Find(SystemParameterGroups.Procedures)?.CreateReference(true);
			if (procedures == null)
				return Array.Empty<IEntryPoint>();

			procedures.Objects.Load();
			return CreateEntryPoints(procedures);
		}

		public async Task<IEnumerable<IEntryPoint>> GetEntryPointsAsync(ServerConnection connection, CancellationToken token = default)
		{
			if (connection == null)
				throw new ArgumentNullException(nameof(connection));

			ReferenceInfo info = connection.ReferenceCatalog.Find(SystemParameterGroups.Procedures);
			if (info == null)
				return Array.Empty<IEntryPoint>();

			Reference procedures = await info.CreateReferenceAsync(true, token).ConfigureAwait(false);
			await procedures.Objects.LoadAsync(token).ConfigureAwait(false);
			return CreateEntryPoints(procedures);
		}

		/// <summary>
		/// Prototypes are left out: a process is generated from a procedure, not from a template.
		/// </summary>
		private static IEntryPoint[] CreateEntryPoints(Reference procedures)
		{
			return procedures.Objects
				.OfType<BusinessProcedureReferenceObject>()
				.Where(p => !p.IsPrototype)
				.Select(p => (IEntryPoint)new EntryPoint(p.Guid.ToString(), p.ToString(), typeof(bool)))
				.ToArray();
		}

		private static ProcedureReferenceObject FindProcedure(ServerConnection connection, Guid procedureGuid)
		{
			return connection.ReferenceCatalog.Find(SystemParameterGroups.Procedures)?.CreateReference(true).Find(procedureGuid) as ProcedureReferenceObject;
		}

		public override string ToString() => HandlerName;
	}
}
