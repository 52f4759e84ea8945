/*
 * Named export options kept in a dictionary and flattened for the server into "name=value" strings
 * by ToContractList. Instances come only from DocumentExportContext.Properties, since the
 * constructor is internal.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace SelroLia.CAD.Server.Model
{
    public class DocumentExportProperties
    {
        private Dictionary<String, Object> _properties;

        internal DocumentExportProperties()
        {
            _properties = new Dictionary<String, Object>();
        }

        public void Add( String propertyName, Object propertyValue )
        {
            // Like the indexer setter, a repeated name overwrites the earlier value instead of
            // throwing.
            _properties[propertyName] = propertyValue;
        }

        public Object this[String name]
        {
            get
            {
                if ( _properties == null )
                    return null;

                Object result;
                // A missing name yields null rather than an exception.
                _properties.TryGetValue( name, out result );

                return result;
            }
            set
            {
                _properties[name] = value;
            }
        }

        public void Clear()
        {
            _properties = new Dictionary<String, Object>();
        }

        internal List<String> ToContractList()
        {
            // Produces one entry per key, in dictionary enumeration order; a value of 5 under
            // "dpi" becomes "dpi=5".
            return _properties.Select( ( p ) => { return String.Format( "{0}={1}", p.Key, p.Value ); } ).ToList();
        }
    }
}
