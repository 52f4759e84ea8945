/*
 * Describes one uniqueness conflict: the checked object, the existing object it clashes with,
 * whether that object is in the same batch or deleted, and the client view that added it. The
 * unique index is found by id in the object's reference on every access. GetErrorDetails builds a
 * localized message from the index's non-parent parameter values, then adds a recycle-bin or
 * added-by note. It caches the text after the first call.
 */
using System;
using System.Linq;
using System.Text;
using SelroLia.DOCs.Model.Structure;
using SelroLia.DOCs.Resources.Strings;
using Strings = SelroLia.DOCs.Resources.Strings;

namespace SelroLia.DOCs.Model.References
{
	public sealed class UniqueObjectCheckResult
	{
		private readonly int _uniqueIndexId;
		private string _errorDetails;

		internal UniqueObjectCheckResult(
			ReferenceObject @object,
			ReferenceObject existingObject,
			bool isExistingInBatch,
			bool deleted,
			int clientViewId,
			int uniqueIndexId)
		{
			Object = @object ?? throw new ArgumentNullException(nameof(@object));
			ExistingObject = existingObject;
			IsExistingInBatch = isExistingInBatch;
			IsObjectDeleted = deleted;
			_uniqueIndexId = uniqueIndexId;
			// Ids of zero or less mean no client view, so AddedClientView stays null.
			if (clientViewId > 0)
			{
				AddedClientView = @object.Reference.Connection.Data.GetClientView(clientViewId);
			}
		}

		public ReferenceObject Object { get; }

		public ReferenceObject ExistingObject { get; }

		public bool IsExistingInBatch { get; }

		public bool IsObjectDeleted { get; }

		public ClientView AddedClientView { get; }

		/// <summary>
		/// Null when no index in the reference's parameter group has the stored id.
		/// </summary>
		public UniqueIndex Index => Object.Reference.ParameterGroup.Indexes.FirstOrDefault(i => i.Id == _uniqueIndexId);

		public override string ToString()
		{
			var s = new StringBuilder().Append(Object).Append(" / ").Append(ExistingObject);
			
			if (IsExistingInBatch)
				s.Append(" / IsExistingInBatch");

			return s.ToString();
		}

		public string GetErrorDetails()
		{
			if (_errorDetails != null)
			{
				return _errorDetails;
			}

			// Set to empty before the index check so that a missing index also caches an empty
			// result.
			_errorDetails = string.Empty;
			var index = Index;
			if (index == null)
			{
				return _errorDetails;
			}
			
			var sb = new StringBuilder();
			// Each non-parent parameter becomes name = 'value', read from the checked object, for
			// example Code = 'A1'; these are joined with commas.
			var (pSys, pNotSys) = (
				index.Parameters.FirstOrDefault(p => p.Info.SystemType == SystemParameterType.Parent),
				index.Parameters.Where(p => p.Info.SystemType != SystemParameterType.Parent).Select(p => $"{p} = '{Object.ParameterValues.GetParameter(p.Info.Id)}'"));
			sb.AppendLine(string.Format(Strings.Messages.ObjectNotUniqueDetails, string.Join(", ", pNotSys)));
			
			// Deletion takes precedence, so at most one note follows the first line.
			if (IsObjectDeleted)
			{
				sb.AppendLine(Strings.Messages.UniqueObjectObjectInRecycleBinMessage);
			}
			else if (AddedClientView != null)
			{
				sb.AppendLine(string.Format(Strings.Messages.UniqueObjectAddedMessage, AddedClientView));
			}
			return _errorDetails = sb.ToString();
		}
	}
}
