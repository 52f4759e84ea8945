/*
 * Final chain link that writes nothing and instead collects the user ids each object refers to
 * into a shared set. Author, editor and owner ids are added for every object. Signature user ids
 * are added only when the gateway sends signatures.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using SelroLia.DOCs.Data;

namespace SelroLia.DOCs.DatabaseObjects.Export
{
	internal sealed class ExportExternalAuthorsWriteAction : ExportObjectWriteAction
	{
		private readonly HashSet<int> _externalAuthors;
		/// <summary>
		/// Set once in the constructor from SendSignatures: true for the Signatures and Both modes.
		/// </summary>
		private readonly bool _checkSignatures;

		public ExportExternalAuthorsWriteAction(ExportGateway gateway, HashSet<int> externalAuthors)
			: base(null)
		{
			_externalAuthors = externalAuthors;
			var sendSignatures = gateway.SendSignatures;
			_checkSignatures = sendSignatures == SendSignatureMode.Signatures || sendSignatures == SendSignatureMode.Both;
		}

		public override ValueTask ProcessAsync(ReferenceDataObject dataObject)
		{
			_externalAuthors.Add(dataObject.AuthorId);
			_externalAuthors.Add(dataObject.EditorId);
			_externalAuthors.Add(dataObject.OwnerId);

			if (_checkSignatures && dataObject.Signatures != null)
			{
				foreach (Signature signature in dataObject.Signatures)
				{
					_externalAuthors.Add(signature.UserId);
					_externalAuthors.Add(signature.OnBehalfOf);
				}
			}

			// Finishes synchronously; this link has no next link to call.
			return default;
		}
	}
}
