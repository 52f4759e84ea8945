namespace SelroLia.DOCs.Model.FilePreview.CADService
{
	using System;

	using SelroLia.DOCs.Model.FilePreview.Service;

	/// <summary>
	/// Represents a fragment.
	/// </summary>
	public abstract class Fragment : ModelObject
	{
		#region constructor

		protected Fragment(string name) : base(name)
		{
		}
		protected Fragment(string name, string uniqueId) : base(name, uniqueId)
		{
		}

		#endregion

		#region properties

		internal CADServiceProxy Service { get; set; }
		public CadDocument Document { get; internal set; }
		/// <summary>
		/// Both the service and the document are required here. Document is read by the calls below.
		/// </summary>
		public bool IsActive => Service != null && Document != null;

		#endregion

		#region public methods

		public VariableCollection GetVariables()
		{
			// Returns null without a service or for a fragment with an empty UniqueId.
			if (!IsActive || String.IsNullOrEmpty(UniqueId))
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
			// Loaded variables start unmodified, so a later Save sends only edits made afterwards.
			variables.ForEach(v => v.SetModify(false));

			return variables; 
		}

		/// <summary>
		/// Returns the value of the specified property of Real type.
		/// </summary>
		/// <param name="propertyName">Name of the property.</param>
		/// <returns>Property value.</returns>
		public double? GetRealProperty(string propertyName)
		{
			// Returns null without a service or for an empty UniqueId. Otherwise the lookup is
			// left to the service.
			if (!IsActive || String.IsNullOrEmpty(UniqueId))
			{
				return null;
			}

			return Service.GetRealProperty(Document.CadDocumentData, UniqueId, propertyName);
		}
		/// <summary>
		/// Returns the value of the specified property of String type.
		/// </summary>
		/// <param name="propertyName">Name of the property.</param>
		/// <returns>Property value.</returns>
		public string GetTextProperty(string propertyName)
		{
			if (!IsActive || String.IsNullOrEmpty(UniqueId))
			{
				return null;
			}

			return Service.GetTextProperty(Document.CadDocumentData, UniqueId, propertyName);
		}

		/// <summary>
		/// Retrieves all properties of the fragment.
		/// </summary>
		/// <returns>Collection of properties.</returns>
		public PropertyCollection GetProperties()
		{
			// Returns null under the same conditions as the single-property getters.
			if (!IsActive || String.IsNullOrEmpty(UniqueId))
			{
				return null;
			}

			return Service.GetProperties(Document.CadDocumentData, UniqueId);
		}

		/// <summary>
		/// Opens the model or drawing from which the fragment is created.
		/// </summary>
		/// <returns></returns>
		public CadDocument OpenPart()
		{
			if (Document == null)
			{
				return null;
			}

			return Document.OpenPart(this);
		}

		/// <summary>
		/// Opens the model from which the fragment is built (for the Drawing type) or the drawing used to build the fragment (for the Model type).
		/// </summary>
		/// <returns></returns>
		public CadDocument OpenLink()
		{
			if (Document == null)
			{
				return null;
			}

			return Document.OpenLink(this);
		}
		#endregion
	}
}
