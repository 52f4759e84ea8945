/*
 * Kind of item in a term group, as an int enum with explicit values: Default is 0 and
 * DigitalStructure is 1, so each name maps to a fixed number.
 */
using System.Collections.Concurrent;
using System.Xml.Serialization;
using SelroLia.DOCs.Common.Extensions;
using SelroLia.DOCs.Common.Localization;
using SelroLia.DOCs.Common.Serializers;
using SelroLia.DOCs.Common.Serializers.Xml;
using SelroLia.DOCs.Model.Parameters;
using SelroLia.DOCs.Model.Parameters.Formulas;
using SelroLia.DOCs.Model.References;
using SelroLia.DOCs.Resources;
using SelroLia.DOCs.Resources.Strings;

namespace SelroLia.DOCs.Model.Search
{
    public enum TermGroupItemType : int
    { 
        Default = 0, DigitalStructure = 1
    }
}
