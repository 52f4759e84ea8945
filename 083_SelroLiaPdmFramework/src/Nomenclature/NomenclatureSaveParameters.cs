/*
 * Holds the settings for a nomenclature save and the fields for its outcome in one mutable object.
 * The caller sets the owner handle, repository, trees, base version, relation profile, variant and
 * flags. Result, ResultObject, ResultReferenceItems, ResultTree and ResultTrees hold what a save
 * reports back.
 */
using System;
using SelroLia.PdmFramework.Repository;
using SelroLia.PdmFramework.Structure;

namespace SelroLia.PdmFramework.Nomenclature
{
	public sealed class NomenclatureSaveParameters
	{
		#region public NomenclatureSaveParameters()

		/// <summary>
		/// Only these two settings get non-default values; Owner starts as IntPtr.Zero, every
		/// reference property as null and StructureTreeChanged as false.
		/// </summary>
		public NomenclatureSaveParameters()
		{
			this.SaveIfNoChanges = false;
			this.ShowDilog = true;
		}

		#endregion

		#region public IntPtr Owner

		/// <summary>
		/// Window handle; IntPtr.Zero when never set.
		/// </summary>
		public IntPtr Owner { get; set; }

		#endregion

		#region public INomenclatureDataRepository SavedTreeRepository

		public INomenclatureDataRepository SavedTreeRepository { get; set; }

		#endregion

		#region public NomenclatureTreeNode ResultTree

		public NomenclatureTreeNode ResultTree { get; set; }

		#endregion

		#region public NomenclatureTreeNode LastSavedTree

		public NomenclatureTreeNode LastSavedTree { get; set; }

		#endregion

		#region public bool StructureTreeChanged

		public bool StructureTreeChanged { get; set; }

		#endregion

		#region public INomenclatureItem BaseVersion

		public INomenclatureItem BaseVersion { get; set; }

		#endregion

		#region public AssemblyDictionary ResultTrees

		public AssemblyDictionary ResultTrees { get; set; }

		#endregion

		#region public PDMApplicationRelationProfile PDMApplicationRelationProfile

		public PDMApplicationRelationProfile PDMApplicationRelationProfile { get; set; }

		#endregion

		#region public bool SaveIfNoChanges

		public bool SaveIfNoChanges { get; set; }

		#endregion

		#region public string Variant

		public string Variant { get; set; }

		#endregion

		#region public ResultFlag Result

		/// <summary>
		/// Success is declared first, so it is the enum's zero value.
		/// </summary>
		public enum ResultFlag
		{
			Success,
			Canceled,
			Failed
		}

		/// <summary>
		/// Defaults to Success until something assigns it, so an object no save has touched still
		/// reads as successful.
		/// </summary>
		public ResultFlag Result { get; set; }

		#endregion

		#region public INomenclatureItem ResultObject

		public INomenclatureItem ResultObject { get; set; }

		#endregion

		#region public ICollection<IReferenceItem> ResultReferenceItems

		/// <summary>
		/// Null until assigned; no empty collection is created.
		/// </summary>
		public System.Collections.Generic.ICollection<IReferenceItem> ResultReferenceItems { get; set; }

		#endregion

		#region public bool ShowDilog

		/// <summary>
		/// True by default, set in the constructor.
		/// </summary>
		public bool ShowDilog { get; set; }

		#endregion
	}

}
