/*
 * Describes an item of the data models tree that can stand for a reference or a relation, and
 * rebuilds the reference path that a chain of nested relation items spells out.
 */
using System;
using System.Collections.Generic;
using SelroLia.DOCs.Model.Parameters;
using SelroLia.DOCs.Model.Search.Path;

namespace SelroLia.DOCs.Model.References.DataModels
{
    public class DataModelItemReferenceObject : DataModelReferenceObject
    {
        /// <summary>
        /// Builds the path root-first: relation names from this item and its ancestors are
        /// gathered, reversed, then parsed one by one, each in the context of the previous result.
        /// </summary>
        public ReferencePath GetReferencePath()
        {
            // Если это не связь - вернуть null
            if (!IsRelation)
                return null;

            if (Relation.Value == null)
                return null;

            // Собираем последовательность имен групп связей
            List<String> relationPathList = new List<String>(1) { Relation.Value };

            // Climbs only while parents are relation items; the first non-relation or non-item
            // parent ends the chain.
            for (DataModelItemReferenceObject parent = Parent as DataModelItemReferenceObject;
                 parent != null && parent.IsRelation;
                 parent = parent.Parent as DataModelItemReferenceObject)
            {
                relationPathList.Add(parent.Relation.Value);
            }

            // Example: item C under relation B under a non-relation A gives [C, B], reversed to
            // [B, C]; B is parsed against the connection and C against the group B ends in.
            relationPathList.Reverse();

            ReferencePath referencePath = null;

            foreach (String relationPath in relationPathList)
            {

                if (referencePath == null)
                {
                    referencePath = ReferencePath.Parse(relationPath, Reference.Connection);
                }
                else
                {
                    LinkPathItem linkPathItem = referencePath.CurrentItem as LinkPathItem;

                    if (linkPathItem != null)
                    {
                        // After a link to any reference the next segment is parsed from the
                        // connection again, otherwise within the link's group.
                        if (linkPathItem.Group.IsAnyReferenceLink)
                        {
                            referencePath = ReferencePath.Parse(relationPath, Reference.Connection);
                        }
                        else
                        {
                            referencePath = ReferencePath.Parse(relationPath, linkPathItem.Group);
                        }
                    }
                    else
                    {
                        // If the current item is neither a link nor a group item, the segment is
                        // skipped and the previous path is kept.
                        GroupPathItem groupPathItem = referencePath.CurrentItem as GroupPathItem;

                        if (groupPathItem != null)
                        {
                            referencePath = ReferencePath.Parse(relationPath, groupPathItem.Group);
                        }
                    }
                }
            }

            // Holds the parse of the last segment; null when this item is not a relation or has no
            // Relation value.
            return referencePath;
        }

        internal DataModelItemReferenceObject(DataModelsReference reference) : base(reference)
        { }

        public StringParameter Relation
        {
            get { return (StringParameter)this[FieldKeys.Relation]; }
        }

        public GuidParameter ReferenceGuid
        {
            get { return (GuidParameter)this[FieldKeys.Reference]; }
        }

        public BooleanParameter LoadToCAD
        {
            get { return (BooleanParameter)this[FieldKeys.LoadToCAD]; }
        }

        public new DataModelsType Class
        {
            get { return base.Class; }
        }

        public Boolean IsReference
        {
            get
            {
                return Class.IsReference;
            }
        }

        public Boolean IsRelation
        {
            get
            {
                return Class.IsRelation;
            }
        }

        public StringParameter DisplayName
        {
            get { return (StringParameter)this[FieldKeys.DisplayName]; }
        }
    }
}
