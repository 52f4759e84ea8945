/*
 * Configuration surface for choosing a reference path from a master parameter group and a master
 * class. It holds a settable ReferencePath with its string form and many boolean switches. The
 * switches decide which groups, parameters, tables, links, related objects, signatures and extras
 * are offered, and how parameter groups and links expand. Two events let subscribers judge
 * individual path items.
 */
using System;
using SelroLia.DOCs.IoC.Infrastructure.Delegates;
using SelroLia.DOCs.Model;
using SelroLia.DOCs.Model.Classes;
using SelroLia.DOCs.Model.Macros.ObjectModel;
using SelroLia.DOCs.Model.References.Files.Preview;
using SelroLia.DOCs.Model.Search.Path;
using SelroLia.DOCs.Model.Structure;

namespace SelroLia.DOCs.IoC.Infrastructure.Interfaces.ViewModels.Base
{
    public interface ISelectReferencePath
    {
        ParameterGroup MasterGroup { get; }
        ClassObject MasterClass { get; }
        ReferencePath Path { get; set; }
        /// <summary>
        /// Read-only text form of the path; only Path itself is settable.
        /// </summary>
        string StringPath { get; }

        bool ShowParameters { get; set; }
        bool ShowFilePreviewImageParameters { get; set; }
        bool ShowGroups { get; set; }
        bool ShowSystemGroups { get; set; }
        bool ShowHierarchyGroup { get; set; }
        bool ShowRootGroups { get; set; }
        bool ShowHiddenGroups { get; set; }
        bool ShowInactiveGroups { get; set; }
        bool ShowTablesToOne { get; set; }
        bool ShowTablesToMany { get; set; }
        bool ShowLinks { get; set; }
        bool ShowLinksToOne { get; set; }
        bool ShowLinksToMany { get; set; }
        bool ShowAnyReferenceLinks { get; set; }
        bool ShowSwappedLinks { get; set; }
        bool ExpandParameterGroups { get; set; }
        bool ExpandLinksOneLevelOnly { get; set; }
        bool ShowRootObject { get; set; }
        bool ShowParentObject { get; set; }
        bool ShowChildObjects { get; set; }
        bool ShowDescendantObjects { get; set; }
        bool ShowSignatures { get; set; }
        bool ShowSignatureParameters { get; set; }
        bool ShowLinkedObjects { get; set; }
        bool ShowMasterObject { get; set; }
        bool ShowApplicability { get; set; }
        bool ShowStructureTypes { get; set; }
        bool ShowObjectRemarks { get; set; }
        bool CanAddSearchQueryLink { get; set; }
        bool CanAddAllParents { get; set; }
        bool CanAddHierarchyLinks { get; set; }
        bool CanAddRootObject { get; set; }

        bool ShowFileContent { get; set; }
        /// <summary>
        /// ShowFullPathCheckbox and ShowGuidsCheckbox are separate properties from the ShowFullPath
        /// and UseGuids values they sit beside.
        /// </summary>
        bool ShowFullPathCheckbox { get; set; }
        bool ShowGuidsCheckbox { get; set; }
        bool ShowFullPath { get; set; }
        bool UseGuids { get; set; }

        /// <summary>
        /// Each handler receives a PathItem and returns a bool. When several handlers subscribe to
        /// a Func event, only the last handler's return value reaches the code that raises it.
        /// </summary>
        event Func<PathItem, bool> ValidateGroup;
        event Func<PathItem, bool> ValidateParameter;
    }
}
