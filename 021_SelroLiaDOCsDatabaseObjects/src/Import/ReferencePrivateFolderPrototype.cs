using System;

namespace SelroLia.DOCs.DatabaseObjects.Import
{
    /// <summary>
    /// A reference whose private-folder prototype is an imported object: the reference and the
    /// prototype's id in the imported data, resolved to the new id after the import.
    /// </summary>
    internal sealed class ReferencePrivateFolderPrototype
    {
        public Guid ReferenceGuid { get; set; }

        public int NewPrototypeId { get; set; }
    }
}
