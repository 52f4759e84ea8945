/*
 * Stores working pages and their three kinds of link rows (access users, start page users and
 * configurations), and moves them between the database and an XML form. GetPages reads page rows
 * into a dictionary keyed by id, and ReadLinks then attaches link rows to those pages through that
 * dictionary. SavePage and DeletePage change the page row and its link rows inside one
 * DatabaseSession, committed only after every write has run. Export turns user ids into user
 * Guids, and Import turns them back into ids of the target database before saving each page
 * through SavePage.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.IO;
using System.Linq;
using System.Xml;
using System.Xml.Serialization;
using SelroLia.DOCs.Common;
using SelroLia.DOCs.Data;
using SelroLia.DOCs.Data.Dialogs;
using SelroLia.DOCs.Data.Search;
using SelroLia.DOCs.Database;
using SelroLia.DOCs.Database.ChangingData;
using SelroLia.DOCs.Database.Select;
using SelroLia.DOCs.Database.Terms;
using static SelroLia.DOCs.DatabaseObjects.Export.Serialization;

using Fields = SelroLia.DOCs.DatabaseObjects.Fields;

namespace SelroLia.DOCs.DatabaseObjects.Gateways
{
    /// <summary>
    /// Working pages (WorkingPages table) with their access users, start page users and
    /// configuration links. A page with UserID 0 is common; otherwise it belongs to that user.
    /// </summary>
    public class WorkingPagesGateway : Gateway
    {
        public WorkingPagesGateway( DatabaseGateway database, ClientSessionData session ) : base( database, session )
        {
        }

        public WorkingPagesGateway( Gateway parentGateway ) : base( parentGateway )
        {
        }

        /// <summary>
        /// Reads the pages of the given types (all types when null or empty), ordered by Order and
        /// Name. Links are the access users, start page users and configurations; pageIds limits
        /// the pages read (null reads all); onlyAvailable keeps the common pages and the current
        /// user's own ones.
        /// </summary>
        public List<WorkingPage> GetPages( List<PageType> pageTypes, bool loadLinks, bool loadData, List<int> pageIds, bool onlyAvailable )
        {
            // Every field is requested by its enum value, so ReadPages can find each column by
            // field instead of by position.
            var builder = SelectQueryBuilder.Create<SystemTables>( SystemTables.WorkingPages, Database );

            // Walks the field enum from 0 to Count - 1, so a field added to that enum is read here
            // without any change.
            for( int i = 0; i < (int)Fields.WorkingPages.Count; i++ )
            {
                var field = (Fields.WorkingPages)i;
                // The two data columns can be large, so they are read only when loadData is set;
                // ReadPages then skips them as well.
                if( !loadData && (field == Fields.WorkingPages.Data || field == Fields.WorkingPages.DataXml) )
                    continue;

                builder.AddField( field );
            }

            // An empty type list is treated like null, so no PageType filter is added and every
            // type is read.
            if( pageTypes != null && pageTypes.Count > 0 )
                builder.Where.AddOneOfTerm( Field( Fields.WorkingPages.PageType ), pageTypes.Select( t => (int)t ).ToList(), ParameterTypeId.Int );

            // Null means no id filter, while an empty list means no pages at all.
            if( pageIds != null )
            {
                // Returns early with no query, so an IN term over an empty list is never built.
                if( pageIds.Count == 0 )
                    return new List<WorkingPage>();

                builder.Where.AddOneOfTerm( Field( Fields.WorkingPages.PK ), pageIds, ParameterTypeId.Int );
            }

            // 0 marks a common page, so this keeps common pages plus those owned by the current
            // user.
            if( onlyAvailable )
                builder.Where.AddOneOfTerm( Field( Fields.WorkingPages.UserID ), new List<int> { 0, UserId }, ParameterTypeId.Int );

            builder.AddOrder( Field( Fields.WorkingPages.Order ) );
            builder.AddOrder( Field( Fields.WorkingPages.Name ) );

            // Keyed by page id, so ReadLinks can attach each link row to its page with a single
            // lookup.
            var pages = new Dictionary<int, WorkingPage>();

            // The page reader is disposed before ReadLinks runs its own readers, and all of these
            // reads share one session.
            using( new DatabaseSession( Database ) )
            {
                using( var reader = builder.ExecuteReader() )
                {
                    ReadPages( reader, pages, loadData );
                }

                // No link queries run when no page was found, so the id list passed to ReadLinks
                // is never empty.
                if( loadLinks && pages.Count > 0 )
                    ReadLinks( pages );
            }

            return pages.Values.ToList();
        }

        public WorkingPage GetPage( GuidKey pageKey )
        {
            // Returns null for a key with no row, so the GetPages call below is never made for a
            // missing page.
            if( !ExistsTableRow( pageKey, SystemTables.WorkingPages, Fields.WorkingPages.PK, Fields.WorkingPages.Guid ) )
                return null;

            // onlyAvailable is false here, so a page owned by another user is returned as well.
            return GetPages( null, true, true, new List<int> { pageKey.Id }, false ).FirstOrDefault();
        }

        public byte[] GetPageData( int pageId )
        {
            var builder = SelectQueryBuilder.Create<SystemTables>( SystemTables.WorkingPages, Database );
            builder.AddField( Fields.WorkingPages.Data );
            builder.Where.AddTerm<Fields.WorkingPages>( Fields.WorkingPages.PK, "=", pageId );

            using( new DatabaseSession( Database ) )
            {
                var value = builder.ExecuteScalar();
                // The cast yields null when the column holds NULL or the row is missing.
                return value as byte[];
            }
        }

        public string GetWorkingPageDataXml( int pageId )
        {
            var builder = SelectQueryBuilder.Create<SystemTables>( SystemTables.WorkingPages, Database );
            builder.AddField( Fields.WorkingPages.DataXml );
            builder.Where.AddTerm<Fields.WorkingPages>( Fields.WorkingPages.PK, "=", pageId );

            using( new DatabaseSession( Database ) )
            {
                var value = builder.ExecuteScalar();
                // The cast yields null when the column holds NULL or no row has this id.
                return value as string;
            }
        }

        public bool SetWorkingPageDataXml( int pageId, string xmlData )
        {
            var update = UpdateQueryBuilder.Create<SystemTables>( SystemTables.WorkingPages, Database );
            // A null text is stored as an empty string, never as NULL.
            update.SetFieldValue( Fields.WorkingPages.DataXml, update.Escape( xmlData ?? string.Empty ) );
            update.Where.AddTerm<Fields.WorkingPages>( Fields.WorkingPages.PK, "=", pageId );

            using( new DatabaseSession( Database, "SetWorkingPageDataXml", true, IsolationLevel.Unspecified ) )
            {
                // Returns false when no row has this id, because nothing was updated.
                return update.ExecuteNonQuery() > 0;
            }
        }

        /// <summary>
        /// Inserts a page whose key is empty or not found (a new Guid when none is given, placed
        /// after the owner's other pages of its type), else updates it by key. The access users,
        /// start page users and configuration links are replaced with those of the page.
        /// </summary>
        public GuidKey SavePage( WorkingPage page )
        {
            if( page == null )
                throw new ArgumentNullException( nameof( page ) );

            using( var session = new DatabaseSession( Database, "SaveWorkingPage", true, IsolationLevel.Unspecified ) )
            {
                // A page with no key is handled as an empty key, so the lookup below reports it as
                // new.
                var key = page.Key ?? new GuidKey( 0, Guid.Empty );
                // A key that is not found in the table also leads to an insert, even when it
                // carries a Guid.
                var isNew = !ExistsTableRow( key, SystemTables.WorkingPages, Fields.WorkingPages.PK, Fields.WorkingPages.Guid );

                FieldValuesQueryBuilder builder;

                if( isNew )
                {
                    // A Guid that was given is kept, so an imported page keeps its Guid across
                    // databases.
                    if( key.Guid == Guid.Empty )
                        key = new GuidKey( 0, Guid.NewGuid() );

                    var insert = InsertQueryBuilder.Create<SystemTables>( SystemTables.WorkingPages, Database );
                    insert.ReturnIdentity = true;
                    insert.SetFieldValue( Fields.WorkingPages.Guid, insert.Escape( key.Guid ) );
                    // Places the page after the owner's other pages of the same type: with
                    // existing Order values 1, 2 and 5, the new page gets 6.
                    insert.SetFieldValue( Fields.WorkingPages.Order, GetMaxOrder( page.UserId, page.Type ) + 1 );
                    builder = insert;
                }
                else
                {
                    var update = UpdateQueryBuilder.Create<SystemTables>( SystemTables.WorkingPages, Database );
                    update.Where.AddTerm<Fields.WorkingPages>( Fields.WorkingPages.PK, "=", key.Id );
                    builder = update;
                }

                // The same field writes serve both the insert and the update builder, since both
                // share the FieldValuesQueryBuilder base.
                builder.SetFieldValue( Fields.WorkingPages.UserID, page.UserId );
                builder.SetFieldValue( Fields.WorkingPages.Name, builder.Escape( page.Name ?? string.Empty ) );
                builder.SetFieldValue( Fields.WorkingPages.Comment, builder.Escape( page.Comment ?? string.Empty ) );
                builder.SetFieldValue( Fields.WorkingPages.AlwaysVisible, builder.Escape( page.AlwaysVisible ) );
                builder.SetFieldValue( Fields.WorkingPages.ConfigurationUseType, (int)page.ConfigurationUseType );
                builder.SetFieldValue( Fields.WorkingPages.AccessType, (int)page.AccessType );
                builder.SetFieldValue( Fields.WorkingPages.PageType, (int)page.Type );
                // The editor is the session's user, not the page's owner.
                builder.SetFieldValue( Fields.WorkingPages.LastEditorID, UserId );
                builder.SetFieldValue( Fields.WorkingPages.LastEditDate, builder.Escape( ObjectActionDateTimeProvider.GetDateTimeNow() ) );
                builder.SetFieldValue( Fields.WorkingPages.DataXml, builder.Escape( page.XmlData ?? string.Empty ) );
                // SetBinary skips a null array, so an update without Data or Icon keeps the values
                // already stored.
                SetBinary( builder, Fields.WorkingPages.Data, page.Data );
                SetBinary( builder, Fields.WorkingPages.Icon, page.Icon );

                // With ReturnIdentity set, ExecuteInt returns the id of the new row, which
                // SaveLinks then needs.
                if( isNew )
                    key.Id = builder.ExecuteInt();
                else
                {
                    builder.ExecuteNonQuery();
                    // Old link rows are removed only on update, so SaveLinks below writes the
                    // page's current lists in their place.
                    DeleteLinks( key.Id );
                }

                // Link rows are written with the id of the page row, which is why this comes after
                // the insert or update.
                SaveLinks( key.Id, page );

                // Commit is reached only after the page row and every link row have been written.
                session.Commit();

                // The caller's page is given the final key, including the new id and Guid on
                // insert, only after the commit.
                page.Key = key;
                return key;
            }
        }

        public bool DeletePage( int id )
        {
            using( var session = new DatabaseSession( Database, "DeleteWorkingPage", true, IsolationLevel.Unspecified ) )
            {
                // Link rows go first, so no link row is left holding the id of a deleted page.
                DeleteLinks( id );

                var delete = DeleteQueryBuilder.Create<SystemTables>( SystemTables.WorkingPages, Database );
                delete.Where.AddTerm<Fields.WorkingPages>( Fields.WorkingPages.PK, "=", id );
                // False when no page had this id; the link deletes have still run inside the same
                // session.
                var deleted = delete.ExecuteNonQuery() > 0;

                session.Commit();
                return deleted;
            }
        }

        /// <summary>
        /// Moves the page by orderChange places among its owner's pages of the same type (negative
        /// moves it up), clamped to the list ends, and renumbers those pages 1..n.
        /// </summary>
        public bool MovePage( int pageId, int orderChange )
        {
            using( var session = new DatabaseSession( Database, "MoveWorkingPage", true, IsolationLevel.Unspecified ) )
            {
                var select = SelectQueryBuilder.Create<SystemTables>( SystemTables.WorkingPages, Database );
                select.AddField( Fields.WorkingPages.UserID );
                select.AddField( Fields.WorkingPages.PageType );
                select.Where.AddTerm<Fields.WorkingPages>( Fields.WorkingPages.PK, "=", pageId );

                // The page's owner and type define the list it moves within.
                int userId, pageType;
                using( var reader = select.ExecuteReader() )
                {
                    // An unknown page id returns false before any row is changed or committed.
                    if( !reader.Read() )
                        return false;

                    userId = reader.GetInt32NullableAsZero( 0 );
                    pageType = reader.GetInt32NullableAsZero( 1 );
                }

                // Sorted the same way as GetPages, so the positions used here match the order in
                // which pages are listed.
                var ids = SelectQueryBuilder.Create<SystemTables>( SystemTables.WorkingPages, Database );
                ids.AddField( Fields.WorkingPages.PK );
                ids.Where.AddTerm<Fields.WorkingPages>( Fields.WorkingPages.UserID, "=", userId );
                ids.Where.AddTerm<Fields.WorkingPages>( Fields.WorkingPages.PageType, "=", pageType );
                ids.AddOrder( Field( Fields.WorkingPages.Order ) );
                ids.AddOrder( Field( Fields.WorkingPages.Name ) );
                var order = ids.Get<List<int>>();

                // The page is always in this list, because the list was selected by its own owner
                // and type.
                var index = order.IndexOf( pageId );
                // Clamps the target to the list: with ids [10, 11, 12, 13], page 12 and
                // orderChange -5, index is 2 and newIndex is max(0, min(3, -3)) = 0, giving [12,
                // 10, 11, 13].
                var newIndex = Math.Max( 0, Math.Min( order.Count - 1, index + orderChange ) );
                order.RemoveAt( index );
                order.Insert( newIndex, pageId );

                // Every page in the list is renumbered from 1, so gaps or ties in the old Order
                // values disappear, even when the page itself does not move.
                for( int i = 0; i < order.Count; i++ )
                {
                    var update = UpdateQueryBuilder.Create<SystemTables>( SystemTables.WorkingPages, Database );
                    update.SetFieldValue( Fields.WorkingPages.Order, i + 1 );
                    update.Where.AddTerm<Fields.WorkingPages>( Fields.WorkingPages.PK, "=", order[i] );
                    update.ExecuteNonQuery();
                }

                session.Commit();
                // True only when the position changed; a change of 0, or a move beyond the end the
                // page already sits at, returns false, yet the pages are still renumbered.
                return newIndex != index;
            }
        }

        /// <summary>
        /// Writes the pages as XML under a WorkingPages root; user lists travel as Guids. The
        /// returned stream is positioned at its start.
        /// </summary>
        public Stream Export( List<int> pageIds )
        {
            // A null id list becomes empty, and GetPages returns nothing for an empty list, so
            // Export(null) writes a WorkingPages element with no pages.
            var pages = GetPages( null, true, true, pageIds ?? new List<int>(), false );
            // User ids are turned into Guids, because ids differ between databases while Guids can
            // be matched by Import.
            FillUserGuids( pages );

            // An empty prefix mapped to an empty namespace stops XmlSerializer from writing its
            // default xsi and xsd declarations on each page element.
            var namespaces = new XmlSerializerNamespaces();
            namespaces.Add( string.Empty, string.Empty );

            var stream = new MemoryStream();
            var xmlWriterSettings = new XmlWriterSettings { Indent = true, Encoding = System.Text.Encoding.UTF8 };
            using( var xmlWriter = XmlWriter.Create( stream, xmlWriterSettings ) )
            {
                xmlWriter.WriteStartDocument();
                xmlWriter.WriteStartElement( "WorkingPages" );

                foreach( var page in pages )
                    Serializers[(int)SelroLia.DOCs.DatabaseObjects.Export.SerializedObjects.WorkingPage].Serialize( xmlWriter, page, namespaces );

                xmlWriter.WriteEndElement();
                xmlWriter.WriteEndDocument();
            }

            // Disposing the XmlWriter above flushes it, but it does not close the MemoryStream, so
            // the stream is still readable here and belongs to the caller.
            stream.Position = 0;
            return stream;
        }

        /// <summary>
        /// Reads pages written by Export and saves each one (by Guid: an existing page is
        /// replaced). Private pages go to the current user.
        /// </summary>
        public List<WorkingPage> Import( Stream stream )
        {
            var settings = new XmlReaderSettings
            {
                IgnoreWhitespace = true,
                IgnoreProcessingInstructions = true,
                IgnoreComments = true
            };

            var pages = new List<WorkingPage>();

            using( var reader = XmlReader.Create( stream, settings ) )
            {
                // Skips the XML declaration and anything else before the root element.
                reader.MoveToContent();

                // Read before ReadStartElement, because afterwards the reader has moved past the
                // root and can no longer tell whether it was empty.
                var isEmptyElement = reader.IsEmptyElement;
                reader.ReadStartElement( "WorkingPages" );

                // An empty root has no end tag, so ReadEndElement below would fail; the empty list
                // is returned instead.
                if( isEmptyElement )
                    return pages;

                // Each Deserialize call consumes one page element, so the loop stops at the root's
                // end tag.
                while( reader.NodeType == XmlNodeType.Element )
                {
                    var page = (WorkingPage)Serializers[(int)SelroLia.DOCs.DatabaseObjects.Export.SerializedObjects.WorkingPage].Deserialize( reader );

                    // A private page is given to the importing user, since the exporting user's id
                    // has no meaning here.
                    if( page.IsPrivate )
                        page.UserId = UserId;

                    // Guids with no matching user in this database are dropped from the list.
                    page.AccessUsers = GetUserIds( page.AccessUsersGuid );
                    var startPageUsers = GetUserIds( page.StartPageUsersGuid );
                    // Export drops user id 0 from the start page users, so a common start page has
                    // it added back here.
                    if( page.IsCommonStartPage )
                        startPageUsers.Add( 0 );
                    page.StartPageUsers = startPageUsers;

                    // Only the Guid is kept, so the id from the exporting database plays no part
                    // when SavePage looks up the page.
                    var key = page.Key ?? new GuidKey( 0, Guid.Empty );
                    page.Key = new GuidKey( 0, key.Guid );

                    // An existing page with the same Guid is updated and its links replaced;
                    // otherwise a new page is inserted with this Guid.
                    SavePage( page );
                    pages.Add( page );
                }

                reader.ReadEndElement();
            }

            return pages;
        }

        public List<WorkingPage> Import( byte[] data )
        {
            // The stream is disposed once Import has returned its pages.
            using( var stream = new MemoryStream( data ) )
                return Import( stream );
        }

        /// <summary>
        /// As SetBinaryFieldValue (null leaves the field, empty writes NULL), with the value passed
        /// as a binary parameter.
        /// </summary>
        private static void SetBinary( FieldValuesQueryBuilder builder, Fields.WorkingPages field, byte[] value )
        {
            // Null leaves the field out of the query, so an update keeps its stored value and an
            // insert leaves the field unset.
            if( value is null )
                return;

            // An empty array is written as NULL, so an empty value and NULL cannot be told apart
            // on reading.
            builder.SetFieldValue( field, builder.Escape( value.Length == 0 ? null : value, ParameterTypeId.VarBinary ) );
        }

        private int GetMaxOrder( int userId, PageType type )
        {
            // Reads the largest Order among the owner's pages of this type, taking the first row
            // of a descending sort.
            var builder = SelectQueryBuilder.Create<SystemTables>( SystemTables.WorkingPages, Database );
            builder.AddField( Fields.WorkingPages.Order );
            builder.Where.AddTerm<Fields.WorkingPages>( Fields.WorkingPages.UserID, "=", userId );
            builder.Where.AddTerm<Fields.WorkingPages>( Fields.WorkingPages.PageType, "=", (int)type );
            builder.AddOrder( Field( Fields.WorkingPages.Order ), SortOrder.Descending );
            builder.Top = 1;
            return builder.ExecuteInt();
        }

        private static void ReadPages( DbDataReader reader, Dictionary<int, WorkingPage> pages, bool loadData )
        {
            // Column indices are looked up once by field, before the loop.
            var pk = reader.GetFieldIndex( Fields.WorkingPages.PK );
            var guid = reader.GetFieldIndex( Fields.WorkingPages.Guid );
            var userId = reader.GetFieldIndex( Fields.WorkingPages.UserID );
            var name = reader.GetFieldIndex( Fields.WorkingPages.Name );
            var comment = reader.GetFieldIndex( Fields.WorkingPages.Comment );
            var icon = reader.GetFieldIndex( Fields.WorkingPages.Icon );
            var alwaysVisible = reader.GetFieldIndex( Fields.WorkingPages.AlwaysVisible );
            var configurationUseType = reader.GetFieldIndex( Fields.WorkingPages.ConfigurationUseType );
            var lastEditorId = reader.GetFieldIndex( Fields.WorkingPages.LastEditorID );
            var lastEditDate = reader.GetFieldIndex( Fields.WorkingPages.LastEditDate );
            var accessType = reader.GetFieldIndex( Fields.WorkingPages.AccessType );
            var pageType = reader.GetFieldIndex( Fields.WorkingPages.PageType );
            // -1 marks columns that are not in the query; they are read only when loadData is set,
            // so -1 is never used.
            var data = loadData ? reader.GetFieldIndex( Fields.WorkingPages.Data ) : -1;
            var dataXml = loadData ? reader.GetFieldIndex( Fields.WorkingPages.DataXml ) : -1;

            while( reader.Read() )
            {
                var id = reader.GetInt32( pk );
                // NULL columns are read as 0, empty strings or false, so NULL is never placed in
                // the page's numeric, text or AlwaysVisible members.
                var page = new WorkingPage
                {
                    Key = new GuidKey( id, reader.GetGuid( guid ) ),
                    UserId = reader.GetInt32NullableAsZero( userId ),
                    Name = reader.GetNullableStringAsEmpty( name ),
                    Comment = reader.GetNullableStringAsEmpty( comment ),
                    Icon = reader.IsDBNull( icon ) ? null : (byte[])reader.GetValue( icon ),
                    AlwaysVisible = !reader.IsDBNull( alwaysVisible ) && Convert.ToBoolean( reader.GetValue( alwaysVisible ) ),
                    ConfigurationUseType = (ConfigurationUseType)reader.GetInt32NullableAsZero( configurationUseType ),
                    LastEditorId = reader.GetInt32NullableAsZero( lastEditorId ),
                    LastEditDate = reader.GetNullableDateTime( lastEditDate ),
                    AccessType = (WorkingPageAccessType)reader.GetInt32NullableAsZero( accessType ),
                    Type = (PageType)reader.GetInt32NullableAsZero( pageType ),
                    StartPageUsers = new List<int>(),
                    Configurations = new List<Guid>(),
                };

                // Without loadData, Data and XmlData keep whatever value the new WorkingPage
                // object starts with.
                if( loadData )
                {
                    page.Data = reader.IsDBNull( data ) ? null : (byte[])reader.GetValue( data );
                    page.XmlData = reader.GetNullableStringAsEmpty( dataXml );
                }

                // Indexing instead of Add, so a repeated id replaces the earlier page rather than
                // throwing.
                pages[id] = page;
            }
        }

        private void ReadLinks( Dictionary<int, WorkingPage> pages )
        {
            // The same ids filter all three link queries, so every row read has a matching entry
            // in pages.
            var ids = pages.Keys.ToList();

            var access = SelectQueryBuilder.Create<SystemTables>( SystemTables.WorkingPageAccessUsers, Database );
            access.AddField( Fields.WorkingPageAccessUsers.PageID );
            access.AddField( Fields.WorkingPageAccessUsers.UserID );
            access.Where.AddOneOfTerm( Field( Fields.WorkingPageAccessUsers.PageID ), ids, ParameterTypeId.Int );
            using( var reader = access.ExecuteReader() )
            {
                // Column 0 is the page id and column 1 the user id, in the order the fields were
                // added.
                while( reader.Read() )
                    pages[reader.GetInt32( 0 )].AccessUsers.Add( reader.GetInt32( 1 ) );
            }

            var start = SelectQueryBuilder.Create<SystemTables>( SystemTables.StartPageUsers, Database );
            start.AddField( Fields.StartPageUsers.WorkingPageID );
            start.AddField( Fields.StartPageUsers.UserID );
            start.Where.AddOneOfTerm( Field( Fields.StartPageUsers.WorkingPageID ), ids, ParameterTypeId.Int );
            using( var reader = start.ExecuteReader() )
            {
                while( reader.Read() )
                    pages[reader.GetInt32( 0 )].StartPageUsers.Add( reader.GetInt32( 1 ) );
            }

            var configurations = SelectQueryBuilder.Create<SystemTables>( SystemTables.WorkingPageConfigurations, Database );
            configurations.AddField( Fields.WorkingPageConfigurations.WorkingPageID );
            configurations.AddField( Fields.WorkingPageConfigurations.ConfigurationGuid );
            configurations.Where.AddOneOfTerm( Field( Fields.WorkingPageConfigurations.WorkingPageID ), ids, ParameterTypeId.Int );
            using( var reader = configurations.ExecuteReader() )
            {
                while( reader.Read() )
                    pages[reader.GetInt32( 0 )].Configurations.Add( reader.GetGuid( 1 ) );
            }
        }

        /// <summary>
        /// Clears every link row of the page from all three link tables, for SavePage before it
        /// rewrites them and for DeletePage before it removes the row.
        /// </summary>
        private void DeleteLinks( int pageId )
        {
            var deleteAccess = DeleteQueryBuilder.Create<SystemTables>( SystemTables.WorkingPageAccessUsers, Database );
            deleteAccess.Where.AddTerm<Fields.WorkingPageAccessUsers>( Fields.WorkingPageAccessUsers.PageID, "=", pageId );
            deleteAccess.ExecuteNonQuery();

            var deleteStart = DeleteQueryBuilder.Create<SystemTables>( SystemTables.StartPageUsers, Database );
            deleteStart.Where.AddTerm<Fields.StartPageUsers>( Fields.StartPageUsers.WorkingPageID, "=", pageId );
            deleteStart.ExecuteNonQuery();

            var deleteConfigurations = DeleteQueryBuilder.Create<SystemTables>( SystemTables.WorkingPageConfigurations, Database );
            deleteConfigurations.Where.AddTerm<Fields.WorkingPageConfigurations>( Fields.WorkingPageConfigurations.WorkingPageID, "=", pageId );
            deleteConfigurations.ExecuteNonQuery();
        }

        private void SaveLinks( int pageId, WorkingPage page )
        {
            // Null lists count as empty, and Distinct keeps a repeated user from producing two
            // rows.
            foreach( var userId in (page.AccessUsers ?? new List<int>()).Distinct() )
            {
                var insert = InsertQueryBuilder.Create<SystemTables>( SystemTables.WorkingPageAccessUsers, Database );
                insert.SetFieldValue( Fields.WorkingPageAccessUsers.PageID, pageId );
                insert.SetFieldValue( Fields.WorkingPageAccessUsers.UserID, userId );
                insert.ExecuteNonQuery();
            }

            foreach( var userId in (page.StartPageUsers ?? new List<int>()).Distinct() )
            {
                var insert = InsertQueryBuilder.Create<SystemTables>( SystemTables.StartPageUsers, Database );
                insert.SetFieldValue( Fields.StartPageUsers.WorkingPageID, pageId );
                insert.SetFieldValue( Fields.StartPageUsers.UserID, userId );
                insert.ExecuteNonQuery();
            }

            foreach( var configurationGuid in (page.Configurations ?? new List<Guid>()).Distinct() )
            {
                // The configuration's id is looked up by its Guid, and both are stored in the link
                // row.
                var configurationId = GetRecordId( SystemTables.ClientConfigurations, Fields.ClientConfigurations.PK, Fields.ClientConfigurations.Guid, configurationGuid );
                var insert = InsertQueryBuilder.Create<SystemTables>( SystemTables.WorkingPageConfigurations, Database );
                insert.SetFieldValue( Fields.WorkingPageConfigurations.WorkingPageID, pageId );
                insert.SetFieldValue( Fields.WorkingPageConfigurations.ConfigurationID, configurationId );
                insert.SetFieldValue( Fields.WorkingPageConfigurations.ConfigurationGuid, insert.Escape( configurationGuid ) );
                insert.ExecuteNonQuery();
            }
        }

        private void FillUserGuids( List<WorkingPage> pages )
        {
            foreach( var page in pages )
            {
                page.AccessUsersGuid = GetUserGuids( page.AccessUsers );
                // 0 is not a user row, so it is removed here; Import adds it back when the page is
                // a common start page.
                page.StartPageUsersGuid = GetUserGuids( page.StartPageUsers?.Where( id => id != 0 ).ToList() );
            }
        }

        private List<Guid> GetUserGuids( List<int> userIds )
        {
            // No query is made for an empty list, so an IN term over an empty list is never built.
            if( userIds == null || userIds.Count == 0 )
                return new List<Guid>();

            // The Users table name comes from Database.Naming rather than from SystemTables, and
            // duplicate Guids are removed from the result.
            var builder = SelectQueryBuilder.Create( Database.Naming.GetTableName( "Users" ), Database );
            builder.AddField( Fields.Users.s_Guid );
            builder.Where.AddOneOfTerm( Field( Fields.Users.s_ObjectID ), userIds, ParameterTypeId.Int );
            return builder.Get<List<Guid>>().Distinct().ToList();
        }

        private List<int> GetUserIds( List<Guid> userGuids )
        {
            if( userGuids == null || userGuids.Count == 0 )
                return new List<int>();

            var builder = SelectQueryBuilder.Create( Database.Naming.GetTableName( "Users" ), Database );
            builder.AddField( Fields.Users.s_ObjectID );
            builder.Where.AddOneOfTerm( Field( Fields.Users.s_Guid ), userGuids, ParameterTypeId.UniqueIdentifier );
            return builder.Get<List<int>>().Distinct().ToList();
        }
    }
}
