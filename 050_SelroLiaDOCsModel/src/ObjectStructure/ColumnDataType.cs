using System;
using System.Xml.Serialization;
using SelroLia.DOCs.Common.Extensions;
using SelroLia.DOCs.Common.Serializers;
using SelroLia.DOCs.Common.Serializers.Xml;
using SelroLia.DOCs.Model.Classes;
using SelroLia.DOCs.Model.Classes.HierarchyLinkDescriptions;
using SelroLia.DOCs.Model.Parameters;
using SelroLia.DOCs.Model.ObjectsComparison;
using SelroLia.DOCs.Model.References.Macros;
using SelroLia.DOCs.Resources;
using SelroLia.DOCs.Resources.Strings;

namespace SelroLia.DOCs.Model.ObjectStructure
{
    /// <summary>
    /// Values are implicit from 0 to 6, and then PlanningCategory is pinned at 8.
    /// </summary>
    public enum ColumnDataType
    {
        Parameter, // простой параметр
        Formula, // формула
        Dynamic, // формула, зависимая от контекста
        DefaultVisibleParameter, // простой скрытый параметр, который показывается по умолчанию
        Reference, // путь к объекту
        Object, // объект
        Applicability,
        /// <summary>
        /// Pinned at 8, so value 7 is left unassigned. Applicability stays 6.
        /// </summary>
        PlanningCategory = 8,
    }
}
