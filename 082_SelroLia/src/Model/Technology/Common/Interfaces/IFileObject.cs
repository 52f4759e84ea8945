/*
 * Extends IReferenceObject with settable link info, a prototype-mode flag, the local path, and a
 * call to get the head revision.
 */
using SelroLia.DOCs.Model.References.Links;

namespace SelroLia.Model.Technology.Common.Interfaces
{
	public interface IFileObject : IReferenceObject
	{
		LinkInfo LinkInfo { get; set; }
		bool PrototypeMode { get; }
		void GetHeadRevision();
		string LocalPath { get; }
	}
}
