/*
 * Wraps a file reference object so other code can read its prototype mode and local path and fetch
 * its head revision. GetHeadRevision and LocalPath cast the stored object to FileObject, so they
 * work only when a file object was passed in. LinkInfo is only stored here.
 */
using SelroLia.DOCs.Model.References;
using SelroLia.DOCs.Model.References.Files;
using SelroLia.DOCs.Model.References.Links;
using SelroLia.Model.Technology.Common.Interfaces;

namespace SelroLia.Model.Technology.Common.Adapters
{
    class FileObjectAdapter : ReferenceObjectAdapter, IFileObject
    {
        readonly ReferenceObject _file;

        public FileObjectAdapter(ReferenceObject referenceObject)
            : base(referenceObject)
        {
            _file = referenceObject;
        }

        public LinkInfo LinkInfo { get; set; }

        public bool PrototypeMode => _file.Reference.PrototypeMode;

        public void GetHeadRevision()
        {
            ((FileObject)_file).GetHeadRevision();
        }

        public string LocalPath => ((FileReferenceObject)(FileObject)_file).LocalPath;

		public override string ToString()
		{
			return _file.ToString();
		}
    }
}
