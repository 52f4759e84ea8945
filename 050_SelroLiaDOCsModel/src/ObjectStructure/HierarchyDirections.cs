/*
 * Direction to follow through a hierarchy, with explicit values: None is 0, Children is 1 and
 * Parent is 2.
 */
using System.Xml.Serialization;
using SelroLia.DOCs.Common.Extensions;
using SelroLia.DOCs.Model.Classes;
using SelroLia.DOCs.Model.References;
using SelroLia.DOCs.Resources;
using SelroLia.DOCs.Resources.Strings;

namespace SelroLia.DOCs.Model.ObjectStructure
{
    public enum HierarchyDirections
    { 
        None = 0, Children = 1, Parent = 2
    }
}
