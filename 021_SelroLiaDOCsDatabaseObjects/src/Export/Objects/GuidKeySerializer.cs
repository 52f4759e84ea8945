/*
 * Writes GuidKey values as GuidKey objects with forced Id and Guid attributes, either one at a
 * time or as a named array.
 */
using System.Collections.Generic;
using System.Linq;
using SelroLia.DOCs.Common.TextSerializers;
using SelroLia.DOCs.Data;

namespace SelroLia.DOCs.DatabaseObjects.Export.Objects
{
    internal static class GuidKeySerializer
    {
        public static void Serialize( TextDataWriter writer, string name, IEnumerable<GuidKey> keys )
        {
            // An empty sequence writes nothing, so no empty array appears under the given name.
            if ( !keys.Any() )
                return;

            writer.WriteStartArray( name );
            foreach ( var key in keys )
            {
                // Delegates to the single-key overload so both paths share one element layout.
                Serialize( writer, key );
            }
            writer.WriteEndArray();
        }

        public static void Serialize( TextDataWriter writer, GuidKey key )
        {
            writer.WriteStartObject( "GuidKey" );
            writer.WriteForcedAttribute( "Id", key.Id );
            writer.WriteForcedAttribute( "Guid", key.Guid );
            writer.WriteEndObject();
        }
    }
}
