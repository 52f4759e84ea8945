/*
 * A 3D fragment that adds local coordinate system lookup, comparison against another document and
 * a correctness check, each forwarded to the CAD service with the owning document's data and this
 * fragment's UniqueId.
 */
namespace SelroLia.DOCs.Model.FilePreview.CADService
{
	/// <summary>
	/// Represents a 3D fragment.
	/// </summary>
	public sealed class Fragment3D : Fragment
	{
		#region constructor

		public Fragment3D(string name) : base(name)
		{
		}
		public Fragment3D(string name, string uniqueId) : base(name, uniqueId)
		{
		}

		#endregion

		#region public methods

		public LCSCollection GetLCSs()
		{
			if (!IsActive || Document == null)
			{
				return null;
			}

			return Service.GetLCSs(Document.CadDocumentData, UniqueId);
		}

		/// <summary>
		/// Comparison and IsCorrect refuse read-only documents, returning null and false
		/// respectively without calling the service.
		/// </summary>
		public double? CompareTo(string compareToDocument, LCS sourceLCS, string compareToDocumentLCS)
		{
			if (!IsActive || Document == null || Document.ReadOnly)
			{
				return null;
			}

			return Service.Compare(Document.CadDocumentData, UniqueId, sourceLCS.Name, compareToDocument, compareToDocumentLCS);
		}

		public bool IsCorrect()
		{
			if (!IsActive || Document == null || Document.ReadOnly)
			{
				return false;
			}

			return Service.IsCorrect(Document.CadDocumentData, UniqueId);
		}

		#endregion
	}
}
