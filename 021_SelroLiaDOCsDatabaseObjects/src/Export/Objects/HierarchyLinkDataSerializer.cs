/*
 * Writes one hierarchy link as a Link object: its system fields as attributes, then its
 * parameters, integer links and any-reference links through DataSerializer. Two settings objects
 * are used. ExportDataSettings filters the parameter and link lists, and DataSerializer trims
 * those lists on linkData in place. IExportDataSettings decides which version, date and author
 * fields appear.
 */
using SelroLia.DOCs.Common.TextSerializers;
using SelroLia.DOCs.Data;

namespace SelroLia.DOCs.DatabaseObjects.Export.Objects
{
    internal static class HierarchyLinkDataSerializer
    {
        public static void Serialize( HierarchyLinkData linkData, ExportDataSettings settings, TextDataWriter writer,
            IExportDataSettings dataSettings )
        {
            writer.WriteStartObject( "Link" );
            WriteSystemFields( linkData, writer, dataSettings );
            // The three lists are written in this order inside the Link object; each one is
            // skipped entirely when its filtered list is empty.
            DataSerializer.WriteParameters( linkData.SerializedParameters, settings, writer );
            DataSerializer.WriteLinks( linkData.Links, settings, writer );
            DataSerializer.WriteAnyReferenceLinks( linkData.AnyReferenceLinks, settings, writer );
            writer.WriteEndObject();
        }

        /// <summary>
        /// Attributes that always appear are written unconditionally. Version and the creation and
        /// edit dates depend on SendVersionAndDates, and the author and editor IDs depend on
        /// IncludeAuthors.
        /// </summary>
        private static void WriteSystemFields( HierarchyLinkData linkData, TextDataWriter writer, IExportDataSettings dataSettings )
        {
            writer.WriteAttribute( "Id", linkData.Id );
            writer.WriteAttribute( "Guid", linkData.Guid );
            writer.WriteAttribute( "ParentId", linkData.ParentId );
            writer.WriteAttribute( "ObjectId", linkData.ObjectId );

            writer.WriteAttribute( "IsMain", linkData.IsMain );
            // The same flags are tested several times so the gated attributes stay in their place
            // in the sequence; merging the checks would reorder the attributes.
            if ( dataSettings.SendVersionAndDates )
            {
                writer.WriteAttribute( "Version", linkData.Version );
            }

            writer.WriteAttribute( "ProductStructure", linkData.ProductStructure );
            writer.WriteAttribute( "InsertedProductStructure", linkData.InsertedProductStructure );
            if ( dataSettings.IncludeAuthors )
            {
                writer.WriteAttribute( "AuthorId", linkData.AuthorId );
            }
            if ( dataSettings.SendVersionAndDates )
            {
                writer.WriteAttribute( "CreationDate", linkData.CreationDate );
            }
            if ( dataSettings.IncludeAuthors )
            {
                writer.WriteAttribute( "EditorId", linkData.EditorId );
            }
            if ( dataSettings.SendVersionAndDates )
            {
                writer.WriteAttribute( "EditDate", linkData.EditDate );
            }
            // The activity dates, design-context and structure-type fields are written whatever
            // the flags are.
            writer.WriteAttribute( "StartDate", linkData.StartDate );
            writer.WriteAttribute( "EndDate", linkData.EndDate );
            writer.WriteAttribute( "DesignContextId", linkData.DesignContextId );
            writer.WriteAttribute( "SubstitutedLinkId", linkData.SubstitutedLinkId );
            writer.WriteAttribute( "DeletedInDesignContext", linkData.DeletedInDesignContext );
            writer.WriteAttribute( "ConflictWithSubstitutedLink", linkData.ConflictWithSubstitutedLink );
            writer.WriteAttribute( "StructureTypeId", linkData.StructureTypeId );
        }
    }
}
