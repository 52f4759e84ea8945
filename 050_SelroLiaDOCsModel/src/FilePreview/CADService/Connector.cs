/// <summary>
/// Contains data structures that represent SelroLiaCAD objects.
/// </summary>
namespace SelroLia.DOCs.Model.FilePreview.CADService
{
	using SelroLia.DOCs.Model.FilePreview.Service;

	/// <summary>
	/// Represents a connector.
	/// </summary>
	public abstract class Connector : ModelObject
	{
		#region constructor

		protected Connector(string name) : base(name)
		{
		}
		protected Connector(string name, string uniqueId) : base(name, uniqueId)
		{
		}

		#endregion

		#region property

		internal CADServiceProxy Service { get; set; }
		internal CadDocument Document { get; set; }
		/// <summary>
		/// Both links are needed: the service does the work, and the document supplies the
		/// CadDocumentData passed along with every call.
		/// </summary>
		public bool IsActive => (Service != null && Document != null);

		#endregion

		#region public methods

		public VariableCollection GetVariables()
		{
			if (!IsActive || string.IsNullOrEmpty(UniqueId))
			{
				return null;
			}

			var variables = Service.GetVariables(Document.CadDocumentData, UniqueId);
			if (variables == null)
			{
				return null;
			}
			variables.Service = Service;
			variables.Document = Document;
			variables.OwnerId = UniqueId;
			// Flags are cleared after the collection is wired to this connector's service,
			// document and id, so a later VariableCollection.Save sends only variables changed
			// after this read.
			variables.ForEach(v => v.SetModify(false));

			return variables;
		}

		#endregion
	}
}
