using System;
using SelroLia.DOCs.Model.Classes;

namespace SelroLia.DOCs.Model.References.Nomenclature
{
	[Obsolete("Not used")]
	public class InheritNomenclatureType : NomenclatureType
	{
		internal InheritNomenclatureType(NomenclatureTypes owner, ClassObject linkedClass, NomenclatureType baseClass) : base(owner)
		{
		}
	}

	public class MaterialObject : NomenclatureObject
	{
		internal MaterialObject(NomenclatureReference reference) : base(reference)
		{
		}
	}

	public class FolderObject : NomenclatureReferenceObject
	{
		internal FolderObject(NomenclatureReference reference) : base(reference)
		{
		}
	}

	/// <summary>
	/// Turns off both change events of the reference for the lifetime of a using block and turns
	/// them on again on Dispose.
	/// </summary>
	public class LockEventRaising : IDisposable
	{
		private readonly NomenclatureReference _nomenclatureReference;

		public LockEventRaising(NomenclatureReference nomenclatureReference)
		{
			_nomenclatureReference = nomenclatureReference;
			nomenclatureReference.DisableEventNomenclatureHierarchyLinkChanged = true;
			nomenclatureReference.DisableEventNomenclatureObjectChanged = true;
		}

		private bool _disposed;
		public void Dispose()
		{
			// Repeated Dispose calls do nothing, so the flags are reset only once.
			if (_disposed)
				return;

			// Sets the flags to false rather than restoring earlier values, so nested instances
			// turn events back on when the inner one is disposed.
			_nomenclatureReference.DisableEventNomenclatureHierarchyLinkChanged = false;
			_nomenclatureReference.DisableEventNomenclatureObjectChanged = false;

			_disposed = true;

			GC.SuppressFinalize(this);
		}
	}
}
