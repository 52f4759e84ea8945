/*
 * Holds one node of a loaded product structure: its id, guid, parent id, order, class and optional
 * denotation. The constructor does not fill Parent and Children, which stay null and empty until
 * other code links the nodes. The class checks compare ClassId with the ids in the product classes
 * context.
 */
using System;
using System.Collections.Generic;
using SelroLia.DOCs.ServerSetup.Actions.Convert.Applicability.Contexts;

namespace SelroLia.DOCs.ServerSetup.Actions.Convert.Applicability.DataObjects;

internal class LoadedProductDataObject
{
    private readonly ProductClassesContext _classesContext;

    public LoadedProductDataObject(
        int id,
        Guid guid,
        int parentId,
        int order,
        int classId,
        string? denotation,
        ProductClassesContext context)
    {
        Id = id;
        Guid = guid;
        ParentId = parentId;
        Order = order;
        ClassId = classId;
        Denotation = denotation;
        _classesContext = context;
    }

    public int Id { get; }
    public Guid Guid { get; }
    public int ParentId { get; }
    public int Order { get; }
    public int ClassId { get; }
    public LoadedProductDataObject? Parent { get; set; }
    public List<LoadedProductDataObject> Children { get; } = new();
    public string? Denotation { get; }

    public bool IsProject => ClassId == _classesContext.ProjectClassId;
    public bool IsProduct => ClassId == _classesContext.ProductClassId;

    /// <summary>
    /// Both the configuration class and the modification class count as a modification.
    /// </summary>
    public bool IsModification =>
        ClassId == _classesContext.ConfigurationClassId || ClassId == _classesContext.ModificationClassId;
}
