/*
 * Kinds of group in an object structure, each with an explicit number from 0 to 10, so every name
 * keeps a fixed value whatever order members are listed in.
 */
using System;
using System.Xml.Serialization;
using SelroLia.DOCs.Common.Extensions;
using SelroLia.DOCs.Common.Serializers;
using SelroLia.DOCs.Common.Serializers.Xml;
using SelroLia.DOCs.Data;
using SelroLia.DOCs.Model.Classes;
using SelroLia.DOCs.Model.Classes.HierarchyLinkDescriptions;
using SelroLia.DOCs.Model.Structure;
using SelroLia.DOCs.Model.References;
using SelroLia.DOCs.Model.References.Files;
using SelroLia.DOCs.Resources;
using SelroLia.DOCs.Resources.Strings;

namespace SelroLia.DOCs.Model.ObjectStructure
{
    public enum StructureGroupTypes
    {
        ParameterGroup = 0, ToOne = 1, Children = 2, UserFolder = 3, ClassObject = 4, SwappedToMany = 5, 
        /// <summary>
        /// NomenclatureLinkedObject is marked Obsolete, so code that names it gets a warning, while
        /// its value 8 stays in the numbering between 7 and 9.
        /// </summary>
        SwappedToOne = 6, ToAny = 7, [Obsolete] NomenclatureLinkedObject = 8, ComplexHierarchyLink = 9,
        ToCharacteristics = 10
    }
}
