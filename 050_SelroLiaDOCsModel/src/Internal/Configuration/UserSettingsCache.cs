/*
 * Keeps per-user settings in memory, keyed by application, interface, context, parameter group,
 * object id and folder Guid, and writes modified entries back to the server when a connection goes
 * away. Reads go through GetSettingsData, SettingsExist and ContainsModifiedSettings; changes go
 * through SetSettingsData, Clear and OnDisconnect; every one of them touches the dictionary only
 * inside _lock. Settings whose sharing type is AllUsersOnly are never stored or returned.
 * OnDisconnect empties the cache, so nothing cached survives it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

using SelroLia.DOCs.Common;
using SelroLia.DOCs.Data;
using SelroLia.DOCs.Model.Configuration;

namespace SelroLia.DOCs.Model.Internal.Configuration
{
    internal class UserSettingsCache
    {
        public void Clear()
        {
            using( WriterLock.Lock( _lock ) )
            {
                _settings.Clear();
            }
        }

        /// <summary>
        /// Returns null both for AllUsersOnly settings and for keys never stored; SettingsExist
        /// relies on that null.
        /// </summary>
        public UserSettingsCacheItem GetSettingsData( ISettingsContainer settings )
        {
            if( settings.SharingType == SettingsSharingType.AllUsersOnly )
                return null;

            var key = new SettingsKey( settings );
            using( ReaderLock.Lock( _lock ) )
            {
                return _settings.TryGetValue( key, out UserSettingsCacheItem item ) ? item : null;
            }
        }

        public bool SettingsExist( ISettingsContainer settings )
        {
            return GetSettingsData( settings ) != null;
        }

        /// <summary>
        /// Returns whether the cache changed: false for AllUsersOnly settings, the result of the
        /// removal when item is null or has empty Data, and true after a store, which replaces any
        /// item under an equal key.
        /// </summary>
        public bool SetSettingsData( ISettingsContainer settings, UserSettingsCacheItem item )
        {
            if( settings.SharingType == SettingsSharingType.AllUsersOnly )
                return false;

            var key = new SettingsKey( settings );

            using( WriterLock.Lock( _lock ) )
            {
                if( item == null || string.IsNullOrEmpty( item.Data ) )
                {
                    return _settings.Remove( key );
                }
                else
                {
                    _settings[ key ] = item;
                    return true;
                }
            }
        }

        /// <summary>
        /// The writer lock is taken with a five-minute timeout. Each modified item is sent with
        /// SaveSettings, and the Id the server returns replaces the item's Id; a failed save is
        /// ignored and the loop goes on. When the connection is no longer connected nothing is
        /// sent, but the cache is cleared all the same.
        /// </summary>
        public void OnDisconnect( ServerConnection connection )
        {
            using( WriterLock.Lock( _lock, TimeSpan.FromMinutes( 5 ) ) )
            {
                if( connection.IsConnected )
                {
                    foreach( var pair in _settings )
                    {
                        if( pair.Value.IsModified )
                        {
                            var serverSettings = pair.Key.CreateServerSettings( connection );
                            serverSettings.Id = pair.Value.Id;
                            serverSettings.ViewId = pair.Value.ViewId;
                            serverSettings.Data = pair.Value.Data ?? string.Empty;
                            serverSettings.IsView = false;

                            try
                            {
                                pair.Value.Id = connection.Server.SaveSettings( serverSettings, true );
                            }
                            catch( Exception )
                            {
                            }
                        }
                    }
                }

                _settings.Clear();
            }
        }

        public bool ContainsModifiedSettings
        {
            get
            {
                using( ReaderLock.Lock( _lock ) )
                {
                    // True as soon as one cached item has IsModified set; an empty cache gives
                    // false.
                    return _settings.Values.FirstOrDefault( item => item.IsModified ) != null;
                }
            }
        }

        private Dictionary<SettingsKey, UserSettingsCacheItem> _settings = new Dictionary<SettingsKey, UserSettingsCacheItem>( 10 );
        private ReaderWriterLock _lock = new ReaderWriterLock();

        /// <summary>
        /// Value key built from copies of the container's identifying fields, so later changes to
        /// the container do not move an existing entry.
        /// </summary>
        private struct SettingsKey
        {
            private string _application;
            private string _interface;
            private string _context;
            private int _parameterGroupId;
            private int _objectId;
            private int _hash;
            private Guid _folderGuid;

            public SettingsKey( ISettingsContainer settings )
            {
                _application = settings.Application;
                _interface = settings.Interface;
                _context = settings.Context;
                _parameterGroupId = settings.ParameterGroupId;
                _objectId = settings.ObjectId;

                _folderGuid = settings.FolderGuid;

                // The hash is computed once here by XOR-ing the string hashes (0 for null) with
                // both ids and the folder Guid hash; Equals compares the same six fields, so equal
                // keys always hash alike.
                _hash = ( _application == null ? 0 : _application.GetHashCode() ) ^
                        ( _interface == null ? 0 : _interface.GetHashCode() ) ^
                        ( _context == null ? 0 : _context.GetHashCode() ) ^
                        _parameterGroupId ^ _objectId ^ _folderGuid.GetHashCode();
            }

            public override int GetHashCode()
            {
                return _hash;
            }

            public override bool Equals( object obj )
            {
                if( obj is SettingsKey )
                {
                    var key = (SettingsKey)obj;

                    return _application == key._application &&
                           _interface == key._interface &&
                           _context == key._context &&
                           _parameterGroupId == key._parameterGroupId &&
                           _objectId == key._objectId &&
                           _folderGuid == key._folderGuid;
                }

                // For any other object this falls back to ValueType.Equals, which returns false
                // when the types differ.
                return base.Equals( obj );
            }

            /// <summary>
            /// Builds a server Settings record for the connection's current user; null application
            /// and context become empty strings, while a null interface is passed on as is.
            /// </summary>
            public SelroLia.DOCs.Data.Settings CreateServerSettings( ServerConnection connection )
            {
                return new SelroLia.DOCs.Data.Settings
                {
                    GroupId = _parameterGroupId,
                    Interface = _interface,
                    UserId = connection.ClientView.UserId,
                    ObjectId = _objectId,
                    Application = _application ?? string.Empty,
                    Context = _context ?? string.Empty,
                    FolderGuid = _folderGuid
                };
            }
        }
    }

    /// <summary>
    /// Cached payload for one key. Only Id can change after construction; OnDisconnect uses this to
    /// store the id returned by the server.
    /// </summary>
    internal class UserSettingsCacheItem
    {
        public UserSettingsCacheItem( Guid id, Guid viewId, string data )
        {
            Id = id;
            ViewId = viewId;
            Data = data;
        }

        public UserSettingsCacheItem( Guid id, Guid viewId, string data, bool isModified ) : this( id, viewId, data )
        {
            IsModified = isModified;
        }

        /// <summary>
        /// An item counts as existing once it has a non-empty Id.
        /// </summary>
        public bool Exists => Id != Guid.Empty;

        public Guid Id { get; set; }
        public Guid ViewId { get; private set; }
        public string Data { get; private set; }
        public bool IsModified { get; private set; }
    }
}
