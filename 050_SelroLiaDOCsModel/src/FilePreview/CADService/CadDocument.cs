namespace SelroLia.DOCs.Model.FilePreview.CADService
{
	using System;
	using System.Collections.Generic;

	using SelroLia.DOCs.Model.FilePreview.Contract;
	using SelroLia.DOCs.Model.FilePreview.Contract.Models;
	using SelroLia.DOCs.Model.FilePreview.Service;

	/// <summary>
	/// Represents a SelroLiaCAD document opened by <see cref="CadDocumentProvider"/> in the CAD
	/// service; every call goes to the service with the document's data.
	/// </summary>
	public class CadDocument
	{
		#region constructor

		internal CadDocument(CadDocumentData cadDocumentData)
		{
			CadDocumentData = cadDocumentData ?? throw new ArgumentNullException(nameof(cadDocumentData));
		}

		#endregion

		#region properties

		internal CadDocumentData CadDocumentData { get; }

		internal CADServiceProxy Service { get; set; }

		/// <summary>
		/// The path to the document's file.
		/// </summary>
		public string Path => CadDocumentData.Path;

		/// <summary>
		/// Indicates whether the document is opened for reading only.
		/// </summary>
		public bool ReadOnly => CadDocumentData.ReadOnly;

		public bool IsActive => Service != null;

		#endregion

		#region public methods

		/// <summary>
		/// Closes the document, saving it first when save is set.
		/// </summary>
		public void Close(bool save = false)
		{
			Service?.Close(CadDocumentData, save);
		}

		/// <summary>
		/// Exports the document.
		/// </summary>
		/// <returns>Path to the exported file.</returns>
		public string Export(ExportContext context)
		{
			return IsActive ? Service.Export(CadDocumentData, context) : null;
		}

		/// <summary>
		/// Information on the document's pages, of the given types (all pages when null).
		/// </summary>
		public PageInfo[] GetPagesInfo(int[] types = null)
		{
			return IsActive ? Service.GetPagesInfo(CadDocumentData, types) : null;
		}

		public void Regenerate()
		{
			Service?.Regenerate(CadDocumentData);
		}

		public void Regenerate(RegenerateOption regenerateOption)
		{
			Service?.Regenerate(CadDocumentData, regenerateOption);
		}

		/// <summary>
		/// Analyzes the quality of the 3D model with the script given and writes the report.
		/// </summary>
		public QualityAnalysisResult[] Analyze3DModelQuality(string reportFilePath, string analysisScript)
		{
			return IsActive ? Service.Analyze3DModelQuality(CadDocumentData, reportFilePath, analysisScript) : null;
		}

		/// <summary>
		/// The document's variables.
		/// </summary>
		public VariableCollection GetVariables()
		{
			if (!IsActive)
			{
				return null;
			}

			var variables = Service.GetVariables(CadDocumentData, null);
			if (variables == null)
			{
				return null;
			}
			variables.Service = Service;
			variables.Document = this;
			// Loaded variables start unmodified, so a later Save sends only edits made afterwards.
			variables.ForEach(v => v.SetModify(false));

			return variables;
		}

		public FragmentCollection GetFragments2D()
		{
			return Attach(IsActive ? Service.GetFragments2D(CadDocumentData) : null);
		}

		public FragmentCollection GetFragments3D()
		{
			return Attach(IsActive ? Service.GetFragments3D(CadDocumentData) : null);
		}

		public ConnectorCollection GetConnectors2D()
		{
			return Attach(IsActive ? Service.GetConnectors2D(CadDocumentData, null) : null);
		}

		public ConnectorCollection GetConnectors3D()
		{
			return Attach(IsActive ? Service.GetConnectors3D(CadDocumentData, null) : null);
		}

		public LCSCollection GetLCSs()
		{
			return IsActive ? Service.GetLCSs(CadDocumentData, null) : null;
		}

		/// <summary>
		/// Inserts the 3D fragment of the file given, placing its LCS on the document's LCS.
		/// </summary>
		public Fragment3D InsertFragment3D(string targetLCSName, string fragmentPath, string fragmentLCSName, bool byConnector, bool embedded)
		{
			if (!IsActive)
			{
				return null;
			}

			var fragment = Service.InsertFragment3D(CadDocumentData, targetLCSName, fragmentPath, fragmentLCSName, byConnector, embedded);
			if (fragment != null)
			{
				fragment.Service = Service;
				fragment.Document = this;
			}

			return fragment;
		}

		/// <summary>
		/// Saves the document's structure in the nomenclature.
		/// </summary>
		public void SaveInNomenclature(bool recursive, bool autoCheckIn)
		{
			Service?.SaveInNomenclature(CadDocumentData, recursive, autoCheckIn);
		}

		public void SaveInNomenclature(bool recursive, bool autoCheckIn, ICollection<ProductStructure> productStructures)
		{
			Service?.SaveInNomenclature(CadDocumentData, recursive, autoCheckIn, productStructures);
		}

		public ICollection<ProductStructure> GetProductStructures()
		{
			return IsActive ? Service.GetProductStructures(CadDocumentData) : null;
		}

		#endregion

		#region internal methods

		/// <summary>
		/// Opens the model or drawing from which the fragment is created.
		/// </summary>
		internal CadDocument OpenPart(Fragment fragment)
		{
			return Open(IsActive ? Service.OpenPart(CadDocumentData, fragment.UniqueId) : null);
		}

		/// <summary>
		/// Opens the model from which the fragment is built, or the drawing used to build it.
		/// </summary>
		internal CadDocument OpenLink(Fragment fragment)
		{
			return Open(IsActive ? Service.OpenLink(CadDocumentData, fragment.UniqueId) : null);
		}

		private CadDocument Open(CadDocumentData data)
		{
			return data == null ? null : new CadDocument(data) { Service = Service };
		}

		private FragmentCollection Attach(FragmentCollection fragments)
		{
			fragments?.ForEach(f =>
			{
				f.Service = Service;
				f.Document = this;
			});

			return fragments;
		}

		private ConnectorCollection Attach(ConnectorCollection connectors)
		{
			connectors?.ForEach(c =>
			{
				c.Service = Service;
				c.Document = this;
			});

			return connectors;
		}

		#endregion
	}
}
