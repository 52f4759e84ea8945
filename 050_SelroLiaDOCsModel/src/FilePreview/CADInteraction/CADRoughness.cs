/*
 * CADObject subtype that holds roughness values in five public string fields, which are neither
 * parsed nor checked here.
 */
using System;

namespace SelroLia.DOCs.Model.FilePreview.CADInteraction
{
    /// <summary>
    /// Описывает любое значение шероховатости
    /// </summary>
    [Serializable]
    public class CADRoughness : CADObject
    {
        public string RoughnessHeightParameterType;
        public string MaximumOrNominal;
        public string Minimum;
        public string Deviation;
        public string BasicLength;
    }
}
