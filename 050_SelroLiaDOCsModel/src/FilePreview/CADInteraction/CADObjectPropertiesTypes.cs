/*
 * Serializable value types for CAD object properties: integer, real or text.
 */
using System;

namespace SelroLia.DOCs.Model.FilePreview.CADInteraction
{
    [Serializable]
    public enum CADObjectPropertiesTypes
    {
        Integer = 0,
        Real = 1,
        Text = 2
    }
}
