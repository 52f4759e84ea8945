/*
 * Splits a list of changed records by one link group into two lists. The first holds each record's
 * linked objects on that group. The second, filled only when not adding, holds the link ids
 * removed from it. Each ObjectListValues pairs a record with one of those lists, and a record
 * whose list is null or empty gets no entry.
 */
using System.Collections.Generic;

using SelroLia.DOCs.Common;
using SelroLia.DOCs.Data;
using SelroLia.DOCs.Database;
using SelroLia.DOCs.Database.Select;

namespace SelroLia.DOCs.DatabaseObjects.Gateways.Reference.Links
{
    internal static class ObjectListActionMapBuilder
    {
        public static (
            List<ObjectListValues<ReferenceDataObject>> dictionaryLinksListMap,
            List<ObjectListValues<int>> dictionaryDeletedLinksListMap) BuildLinkMaps(
            ParameterGroup linkGroup,
            bool adding,
            List<TempDataObject> dataList
        )
        {
            var linksListMap = new List<ObjectListValues<ReferenceDataObject>>();
            var deletedLinksListMap = new List<ObjectListValues<int>>();

            int linkGroupId = ( linkGroup.Key as PrimaryKey ).Id;

            foreach ( TempDataObject data in dataList )
            {
                List<ReferenceDataObject> links = data.DataObject.GetLinkedObjects( linkGroupId );

                if ( !links.IsNullOrEmpty() )
                    linksListMap.Add( new ObjectListValues<ReferenceDataObject>( data, links ) );

                // When adding, removed links are not read at all, so the second returned list
                // stays empty.
                if ( !adding )
                {
                    List<int> deletedLinks = data.DataObject.GetDeletedLinks( linkGroupId );

                    if ( !deletedLinks.IsNullOrEmpty() )
                        deletedLinksListMap.Add( new ObjectListValues<int>( data, deletedLinks ) );
                }
            }

            return ( linksListMap, deletedLinksListMap );
        }
    }

    internal sealed class ObjectListValues<T> // список изменённых ссылок записи
    {
        #region Fields

        public readonly TempDataObject Data;
        public readonly List<T> Values;

        #endregion

        #region Constructors

        /// <summary>
        /// Keeps the record and the list reference as given; Values is the same list the record
        /// returned, not a copy.
        /// </summary>
        public ObjectListValues( TempDataObject data, List<T> values )
        {
            Data = data;
            Values = values;
        }

        #endregion
    }
}
