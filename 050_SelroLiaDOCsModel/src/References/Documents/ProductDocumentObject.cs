/*
 * Exposes a product document's materials through its link graph: a one-to-many group of material
 * rows, each with a Basic flag and a one-to-one Material link, plus an optional main-material link
 * and a materials-mark link. BasicMaterial reads the main link first and falls back to the first
 * row flagged Basic. Its setter keeps both structures in step by writing the main link, then
 * setting or clearing Basic flags row by row, and adding a new row when the material is not yet
 * listed.
 */
using System;
using System.Linq;
using SelroLia.DOCs.Model.References.Links;
using SelroLia.DOCs.Model.References.Materials;
using SelroLia.DOCs.Model.Search;

namespace SelroLia.DOCs.Model.References.Documents
{
    /// <summary>
    /// Представляет объект базы данных <see cref="EngineeringDocumentObject">инженерного</see> документа изделия.
    /// </summary>
    public class ProductDocumentObject : EngineeringDocumentObject
    {
        /// <summary>
        /// Guids of the link groups on the product document itself, used as keys into Links.ToOne
        /// and Links.ToMany.
        /// </summary>
        public static class ProductDocumentFields
        {
            public static readonly Guid Materials = new Guid("fd547d5b-c8a0-4420-bc8c-ad5fbac2609b");
            public static readonly Guid MaterialsMark = new Guid("411799fa-de94-48e0-8795-eec4d8ef9069");
            public static readonly Guid MainMaterialLink = new Guid("2167290d-faa1-4c55-a5cb-32bcd205502a");
        }

        /// <summary>
        /// Guids used on each material row: Basic is a boolean parameter and Material names the
        /// row's one-to-one link to the material object.
        /// </summary>
        internal static class MaterialFields
        {
            public static readonly Guid Material = new Guid("be2ae9dd-8673-4288-a0f9-db7716ee1c3d");
            public static readonly Guid Basic = new Guid("3d42ea1f-a7b8-4be6-a83f-94545013aad8");
        }

        internal ProductDocumentObject(DocumentReference reference) : base(reference)
        { }

        /// <summary>
        /// Возвращает присоединение документов материалов этого документа изделия. Возвращает <see langword="null"/>, если присоединение отсутствует.
        /// </summary>
        public OneToManyRelation MaterialsLink
        {
            get
            {
                // The indexer is reached only after a group with this Guid has been found, so a
                // document without the group yields null.
                if (Links.ToMany.Any(l => l.LinkGroup.Guid == ProductDocumentFields.Materials))
                    return Links.ToMany[ProductDocumentFields.Materials];
                else
                    return null;
            }
        }

        /// <summary>
        /// Возвращает основное присоединение основого материала этого документа изделия. Возвращает <see langword="null"/>, если присоединение отсутствует.
        /// </summary>
        public OneToOneLink MainMaterialLink
        {
            get { return Links.ToOne.Find(ProductDocumentFields.MainMaterialLink); }
        }

        /// <summary>
        /// Возвращает или задаёт основной материал этого документа изделия. При установке значения устанавливает и основное присоединение <see cref="MainMaterialLink"/>.
        /// Возвращает <see langword="null" />, если документ не связан с материалом или такой материал не установлен как основной.
        /// </summary>
        /// <value>Основной материал этого <see cref="ProductDocumentObject" /> в графе <see cref="MaterialsLink" />.</value>
        public MaterialReferenceObject BasicMaterial
        {
            get
            {
                // Because as binds tighter than ??, the fallback to the rows runs when the main
                // link is missing or its object is not a MaterialReferenceObject; only the first
                // row with Basic true is used.
                return MainMaterialLink?.LinkedObject as MaterialReferenceObject ?? MaterialsLink?.Objects
                    .FirstOrDefault(material => (bool)material[MaterialFields.Basic].Value)
                    ?.Links.ToOne[MaterialFields.Material].LinkedObject as MaterialReferenceObject;
            }
            set
            {
                // The main link is written only when the document has that group; otherwise only
                // the row flags below record the choice.
                if (MainMaterialLink != null)
                    MainMaterialLink.SetLinkedObject(value);

                // A null value means no material is basic, so every flagged row is reset and no
                // row is created.
                if (value == null)
                {
                    // Clearing the main material also clears the Basic flag on every row.
                    if (MaterialsLink != null)
                    {
                        foreach (ReferenceObject materialDocument in this.MaterialsLink.Objects)
                        {
                            if ((bool)materialDocument[MaterialFields.Basic].Value)
                            {
                                materialDocument.BeginChanges(true);
                                materialDocument[MaterialFields.Basic].Value = false;
                                materialDocument.EndChanges();
                            }
                        }
                    }
                    return;
                }

                // Without a materials group there are no rows to flag and nowhere to add one, so
                // nothing more is done.
                if (MaterialsLink == null)
                    return;

                bool isRelated = false;

                // Rows match by SystemFields.Id. For rows A (Basic true) and B (material X, Basic
                // false), setting X clears A and flags B; every row linked to X gets the flag.
                foreach (ReferenceObject materialDocument in this.MaterialsLink.Objects)
                {
                    ReferenceObject material = materialDocument.Links.ToOne[MaterialFields.Material].LinkedObject;

                    if (material != null && material.SystemFields.Id == value.SystemFields.Id)
                    {
                        isRelated = true;

                        // Rows already in the right state are skipped, so edits are opened only
                        // where the flag actually changes.
                        if (!(bool)materialDocument[MaterialFields.Basic].Value)
                        {
                            materialDocument.BeginChanges(true);
                            materialDocument[MaterialFields.Basic].Value = true;
                            materialDocument.EndChanges();
                        }
                    }
                    else if ((bool)materialDocument[MaterialFields.Basic].Value)
                    {
                        materialDocument.BeginChanges(true);
                        materialDocument[MaterialFields.Basic].Value = false;
                        materialDocument.EndChanges();
                    }
                }

                // If no row referenced the value, all existing flags are now false and a new row
                // carrying the material is added as the only basic one.
                if (!isRelated)
                {
                    ReferenceObject materialDocument = this.Links.ToMany[ProductDocumentFields.Materials].LinkReference.CreateReferenceObject();

                    materialDocument[MaterialFields.Basic].Value = true;
                    materialDocument.SetLinkedObject(MaterialFields.Material, value);

                    materialDocument.EndChanges();
                }
            }
        }

        public SelroLia.DOCs.References.MaterialMark.AbstractMarkReferenceObject MaterialsMark
        {
            get
            {
                // Looks up the group by Guid and returns null when the document has no
                // materials-mark group.
                var group = this.Links.ToOne.LinkGroups.Find(ProductDocumentFields.MaterialsMark);
                if (group == null)
                    return null;
                return this.Links.ToOne[group].LinkedObject as SelroLia.DOCs.References.MaterialMark.AbstractMarkReferenceObject;
            }
            set
            {
                // When the group is absent the assignment is ignored without any error.
                var group = this.Links.ToOne.LinkGroups.Find(ProductDocumentFields.MaterialsMark);
                if (group != null)
                    this.SetLinkedObject(group, value);
            }
        }
    }
}
