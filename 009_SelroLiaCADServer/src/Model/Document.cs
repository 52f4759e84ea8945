/*
 * Handle-based wrapper for one document on the server. Each method forwards its handle through the
 * owning connection's ServerProxy without taking the connection lock. Document variables travel as
 * "name=value" strings and are converted to and from typed values here.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace SelroLia.CAD.Server.Model
{
    public class Document
    {
        Int32 _handle;
        Connection _connection;

        internal Document( Int32 handle, Connection connection )
        {
            _handle = handle;
            _connection = connection;
        }

        internal Int32 Handle
        {
            get { return _handle; }
        }

        internal Connection Connection
        {
            get { return _connection; }
        }

        public void Close()
        {
            _connection.Proxy.CloseDocument( _handle );
        }

        public void Save()
        {
            // A null file name is what tells a plain save apart from SaveAs.
            _connection.Proxy.SaveDocument( _handle, null );
        }

        public void SaveAs( string fileName )
        {
            _connection.Proxy.SaveDocument( _handle, fileName );
        }

        public void Print( PrintProperties properties )
        {
            _connection.Proxy.Print( _handle, properties.ShowDialog );
        }

        public List<VariableValue> GetVariablesValues()
        {
            return _connection.Proxy.GetDocumentVariablesValues( _handle ).Select( ( v ) =>
            {
                // Splits at the first '=', so a value that contains '=' stays whole.
                int index = v.IndexOf('=');
                String name = v.Substring(0, index);
                String stringValue = v.Substring(index + 1);

                // Names starting with '$' keep a string value and all others are parsed as Double:
                // "$mat=Steel" gives "Steel", and "width=12.5" gives 12.5.
                return new VariableValue( name, name[0] == '$' ? stringValue : (Object)( Double.Parse( stringValue ) ) );
            } ).ToList();
        }

        public void SetVariablesValues( List<VariableValue> values )
        {
            // Builds the same "name=value" form the getter parses, using each value's string form.
            _connection.Proxy.SetDocumentVariablesValues( _handle, values.Select( (v) => { return String.Format( "{0}={1}", v.Name, v.Value ); } ).ToList() );
        }

        public List<String> GetCaeStudies()
        {
            return _connection.Proxy.GetCaeStudies( _handle );
        }

        public bool SolveCaeStudy( String name )
        {
            return _connection.Proxy.SolveCaeStudy( _handle, name );
        }

        public bool CreateCaeStudyReport( String name, String path )
        {
            return _connection.Proxy.CreateCaeStudyReport( _handle, name, path );
        }
    }
}
