/*
 * Plain record of one signature on an object. It holds the signature type, when and by whom it was
 * set, the object id, guid and version it belongs to, its state and resolution, the actual flag
 * and the on-behalf-of user. It has no logic of its own; every field is set by its caller.
 */
using System;

using SelroLia.DOCs.Data;

namespace SelroLia.DOCs.DatabaseObjects.Logging.Objects.Database
{
	[System.Diagnostics.DebuggerDisplay("SignatureDescription: Id: {Id}; TypeName: {TypeName}; ")]
	public sealed class SignatureDescription
	{
		public int Id { get; set; }

		public Guid TypeGuid { get; set; }

		public string TypeName { get; set; }

		public string TypeDescription { get; set; }

		public DateTime Date { get; set; }

		public int UserId { get; set; }

		public Guid UserGuid { get; set; }

		public string UserName { get; set; }

		public int ReferenceId { get; set; }

		public int ObjectId { get; set; }

		public Guid ObjectGuid { get; set; }

		public int ObjectVersion { get; set; }

		public SignatureState State { get; set; }

		public int WorkflowId { get; set; }

		public string Resolution { get; set; }

		public bool Actual { get; set; }

		public int OnBehalfOf { get; set; }

		public string OnBehalfOfName { get; set; }

		public int CredentialId { get; set; }
	}
}
