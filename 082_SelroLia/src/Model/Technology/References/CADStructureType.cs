/*
 * Wraps a structure element type info as a CAD object, passing its identity, texts and value
 * collection through. It turns the info's hex-text icon into bytes on first read and caches them.
 */
using System.Linq;

using SelroLia.DOCs.Model.References.Files;
using SelroLia.DOCs.Model.FilePreview.CADInteraction;

using static System.Convert;

namespace SelroLia.Model.Technology.References
{
	public class CADStructureType : CADObject
	{
		public CADStructureType(CADStructureElementTypeInfo info, FileObject draftFileObject, CADObjectReceiver owner)
            : base(info, draftFileObject, owner)
        {
        }

		/// <summary>
		/// The cast yields null if the base holds another info type, and then the properties below
		/// throw.
		/// </summary>
		public CADStructureElementTypeInfo CADObjectInfo => base.CADObjectInfo as CADStructureElementTypeInfo;

		public System.Guid TypeGUID => CADObjectInfo.UID;
		public string TypeDescription => CADObjectInfo.Description;
		public string TypeName => CADObjectInfo.Name;
		public string TypeSystemName => CADObjectInfo.SystemName;

		private byte[] _iconData;
		public byte[] Icon 
		{ 
			get
			{
                // A null or empty icon string leaves the cache null, so the getter returns null.
                if ((_iconData == null) && !string.IsNullOrEmpty(CADObjectInfo.Icon))
                {
                    // Each even index starts a two-character base-16 pair, so "0AFF" gives {0x0A,
                    // 0xFF}.
                    _iconData = Enumerable
                                    .Range(0, CADObjectInfo.Icon.Length)
                                    .Where(x => x % 2 == 0)
                                    .Select(x => ToByte(CADObjectInfo.Icon.Substring(x, 2), 16))
                                    .ToArray();
                }

                return _iconData;
            }	
		}

        public CADElementTypeValueCollection TypeValueCollection => CADObjectInfo.TypeValueCollection;
    }
}
