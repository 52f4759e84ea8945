/*
 * Parameter descriptor with display and system names, two Guids and two flags. It has no
 * constructor, no checks and no equality override, so instances compare by reference.
 */
using System;

namespace SelroLia.DOCs.Model.FilePreview.CADInteraction
{        
    /// <summary>
    /// Описывает данные о параметре
    /// </summary>
    [Serializable]
    public class CADParameterInfo
    {
        public string DisplayName { get; set; }
        public Guid ID { get; set; }
        public bool IsAuxiliary { get; set; }
        public bool IsStatic { get; set; }
        public Guid ReferenceTypeID { get; set; }
        public string SystemName { get; set; }
    }
}
