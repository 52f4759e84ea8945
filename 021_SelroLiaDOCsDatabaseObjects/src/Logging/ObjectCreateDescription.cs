/*
 * Describes a created object for the log: Action is fixed to CREATE, and the values set and links
 * made are kept as Parameter and Link XML elements.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using System.Linq;
// ReSharper disable VirtualMemberCallInConstructor

namespace SelroLia.DOCs.DatabaseObjects.Logging
{
    [Serializable]
    [XmlRoot( "Object" )]
    public class ObjectCreateDescription : ObjectBaseDescription
    {
        public ObjectCreateDescription()
        {
            Action = "CREATE";
        }

        [XmlArray( "Parameters" )]
        [ XmlArrayItem( ElementName = "Parameter" )]
        public List<LogParameterValue> Parameters { get; set; } = new List<LogParameterValue>();

        [ XmlArray( "Links" )]
        [ XmlArrayItem( ElementName = "Link" )]
        public List<LogLink> Links { get; set; } = new List<LogLink>();

        public override string GetDump()
        {
            var fromBaseDump = base.GetDump();
            // Each parameter's dump goes on its own line; an empty list yields an empty string.
            var parameters = string.Join( Environment.NewLine, Parameters.Select( p => p.GetDump() ) );
            var links = string.Join( Environment.NewLine, Links.Select( p => p.GetDump() ) );
            var fromSelf = $"Type: {GetType().Name};" + $"Parameters: {parameters}" + $"Links: {links}";

            return $"{fromSelf}{Environment.NewLine}Base dump: {fromBaseDump}";
        }
    }
}
