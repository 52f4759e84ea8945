/*
 * CADObject subtype that holds text and a DataTable as public fields, with no checks.
 */
using System;
using System.Data;

namespace SelroLia.DOCs.Model.FilePreview.CADInteraction
{
    /// <summary>
    /// Описывает таблицу
    /// </summary>
    [Serializable]
    public class CADText : CADObject
    {
        public string Text;
        public DataTable Table;
    }
}
