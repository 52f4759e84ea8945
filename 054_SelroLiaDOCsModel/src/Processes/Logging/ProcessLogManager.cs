using System;

using SelroLia.DOCs.Model.References.Procedures;
using SelroLia.DOCs.Model.References.Processes;

namespace SelroLia.DOCs.Model.Processes.Logging
{
	/// <summary>
	/// Reader of the process log of a connection: the references in which the identifiers of its
	/// rows (<see cref="ProcessLog"/>) are found.
	/// </summary>
	public sealed class ProcessLogManager
	{
		internal ProcessLogManager(ServerConnection connection)
		{
			if (connection == null)
				throw new ArgumentNullException(nameof(connection));

			ProcessesReference = new ProcessesReference(connection);
			ProceduresReference = new ProceduresReference(connection);
		}

		public ProcessesReference ProcessesReference { get; }

		public ProceduresReference ProceduresReference { get; }
	}
}
