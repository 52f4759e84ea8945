/*
 * Represents a dynamic CAD assembly as an object that satisfies both the file and reference-object
 * interfaces without a backing database record. Its identity is fixed: no class, Id of -1, an
 * empty Guid and a display name taken from resource text. ToString returns that name, and
 * GetCoreObject returns null.
 */
using System;
using System.Collections.Generic;

using SelroLia.DOCs.Model.References;
using SelroLia.DOCs.Model.References.Files;
using SelroLia.DOCs.Model.References.Links;
using SelroLia.DOCs.Resources.Strings;
using SelroLia.Model.Technology.Common.Interfaces;

namespace SelroLia.Model.Technology.Common
{
	public class DynamicCadAssemblyFile : IFileObject, IReferenceObject
	{
		public IReferenceObject Parent { get; }

		public IClassObject Class => null;

		public int Id => -1;
		
		public Guid Guid => Guid.Empty;

		public string Name => Texts.DynamicAssembly;

		public LinkInfo LinkInfo
		{
			get => throw new NotImplementedException();
			set => throw new NotImplementedException();
		}

		public bool PrototypeMode => false;

		public void GetHeadRevision()
		{
			throw new NotImplementedException();
		}

		public string LocalPath { get; }

		/// <summary>
		/// Looking up a parameter by Guid is not supported and always throws NotSupportedException.
		/// </summary>
		public IParameter this[Guid parameterGuid] => throw new NotSupportedException();

		public void AddObject(IReferenceObject referenceObject, Guid relationGuid)
		{
			throw new NotImplementedException();
		}

		public void SetObject(IParameterGroup pg, IReferenceObject referenceObject)
		{
			throw new NotImplementedException();
		}

		public IReferenceObject GetObject(IParameterGroup pg)
		{
			throw new NotImplementedException();
		}

		public IEnumerable<IReferenceObject> GetObjects(IParameterGroup pg)
		{
			throw new NotImplementedException();
		}

		public void SetParent(IReferenceObject parent)
		{
			throw new NotImplementedException();
		}

		/// <summary>
		/// Returns null, so callers get no underlying ReferenceObject and must handle null.
		/// </summary>
		public ReferenceObject GetCoreObject()
		{
			return null;
		}

		/// <summary>
		/// Returns the same resource text as Name, so displays show the localized label.
		/// </summary>
		public override string ToString()
		{
			return Name;
		}
	}
}
