/*
 * Writes a record's parameters, integer links and any-reference links to a TextDataWriter as named
 * arrays, after filtering each list against export settings. Each public method first calls a
 * private filter that removes excluded entries from the passed list in place and reports whether
 * any remain. When none remain the method writes nothing, not even an empty array. Because the
 * lists are trimmed in place, callers see the shortened lists afterwards. A null settings object
 * turns filtering off.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SelroLia.DOCs.Common;
using SelroLia.DOCs.Common.TextSerializers;
using SelroLia.DOCs.Data;

namespace SelroLia.DOCs.DatabaseObjects.Export.Objects
{
    internal static class DataSerializer
    {
        /// <summary>
        /// Writes a Parameters array in which each remaining parameter writes itself.
        /// </summary>
        public static void WriteParameters( List<Parameter> parameters, ExportDataSettings settings, TextDataWriter writer )
        {
            // Filtering happens here, so the loop below only sees parameters the settings allow.
            if ( !TryGetParameters( parameters, settings ) )
                return;

            writer.WriteStartArray( "Parameters" );
            foreach ( Parameter parameter in parameters )
            {
                parameter.Serialize( writer );
            }
            writer.WriteEndArray();
        }

        /// <summary>
        /// Writes each link group as a GroupLinks object with a GroupId attribute and an Objects
        /// array of plain integer IDs.
        /// </summary>
        public static void WriteLinks( List<GroupObjects<Int32>> links, ExportDataSettings settings, TextDataWriter writer )
        {
            if ( !TryGetLinks( links, settings ) )
                return;

            writer.WriteStartArray( "Links" );
            foreach ( GroupObjects<Int32> index in links )
            {
                writer.WriteStartObject( "GroupLinks" );
                writer.WriteAttribute( "GroupId", index.GroupId );

                // A group with no object IDs still gets a GroupLinks element carrying only its
                // GroupId.
                if ( !index.Objects.IsNullOrEmpty() )
                {
                    writer.WriteStartArray( "Objects" );
                    foreach ( Int32 objectId in index.Objects )
                    {
                        // Each ID is wrapped in its own int object whose outer value is the ID.
                        writer.WriteForcedStartObject( "int" );
                        writer.WriteOuterValue( objectId );
                        writer.WriteEndObject();
                    }
                    writer.WriteEndArray();
                }
                writer.WriteEndObject();
            }
            writer.WriteEndArray();
        }

        /// <summary>
        /// Same layout as WriteLinks, but each element is a link object that carries the target's
        /// own GroupId attribute with its ObjectId as the value.
        /// </summary>
        public static void WriteAnyReferenceLinks( List<GroupObjects<AnyReferenceLink>> links, ExportDataSettings settings, TextDataWriter writer)
        {
            if ( !TryGetLinks( links, settings ) )
                return;

            writer.WriteStartArray( "AnyReferenceLinks" );
            foreach ( GroupObjects<AnyReferenceLink> group in links )
            {
                writer.WriteStartObject( "GroupLinks" );
                writer.WriteAttribute( "GroupId", group.GroupId );

                if ( !group.Objects.IsNullOrEmpty() )
                {
                    writer.WriteStartArray( "Objects" );
                    foreach ( AnyReferenceLink link in group.Objects )
                    {
                        writer.WriteForcedStartObject( "link" );
                        writer.WriteAttribute( "GroupId", link.GroupId );
                        writer.WriteOuterValue( link.ObjectId );
                        writer.WriteEndObject();
                    }
                    writer.WriteEndArray();
                }
                writer.WriteEndObject();
            }
            writer.WriteEndArray();
        }

        private static bool TryGetParameters( List<Parameter> parameters, ExportDataSettings settings )
        {
            // When settings is null the lifted comparison null == false is false, so every
            // parameter is kept.
            if ( settings?.IncludeAllParameters == false )
            {
                // Iterating backwards lets RemoveAt shift only entries that have already been
                // checked.
                for ( int i = parameters.Count - 1; i >= 0; i-- )
                {
                    if ( !settings.Parameters.Contains( parameters[i].ParameterId ) )
                    {
                        parameters.RemoveAt( i );
                    }
                }
            }

            // An empty list, whether it came in empty or was filtered empty, makes the caller skip
            // the Parameters array.
            return parameters.Count > 0;
        }

        /// <summary>
        /// Shared by both link writers: keeps only groups whose GroupId matches the LinkId of some
        /// entry in settings.Links.
        /// </summary>
        private static bool TryGetLinks<T>( List<GroupObjects<T>> links, ExportDataSettings settings )
        {
            // A null or empty list returns false before settings are read.
            if ( links.IsNullOrEmpty() )
                return false;

            if ( settings?.IncludeAllLinks == false )
            {
                // Explicit filtering with no allowed links excludes everything; it returns before
                // touching the list, so the list keeps its entries.
                if ( settings.Links.IsNullOrEmpty() )
                    return false;

                // Example: GroupIds [5, 7, 9] with allowed LinkIds {7} removes index 2 and then
                // index 0, leaving [7].
                for ( int i = links.Count - 1; i >= 0; i-- )
                {
                    if ( !settings.Links.Any( l => l.LinkId == links[i].GroupId ) )
                    {
                        links.RemoveAt( i );
                    }
                }
            }

            return links.Count > 0;
        }
    }
}
