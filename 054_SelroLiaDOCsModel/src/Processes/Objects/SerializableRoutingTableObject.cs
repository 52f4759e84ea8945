/*
 * Holds a Guid key with a list of ObjectInfo in a form XmlSerializer can write, which needs the
 * public parameterless constructor. The Value getter never returns null because it creates an
 * empty list on demand. The constructor copies the given sequence and drops null entries.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;

namespace SelroLia.DOCs.Model.Processes.Objects
{
    [Serializable]
    public class SerializableRoutingTableObject
    {
        public SerializableRoutingTableObject()
        {
        }

        public SerializableRoutingTableObject(Guid key, IEnumerable<ObjectInfo> value)
        {
            Key = key;
            if (value != null)
            {
                Value = value.Where(oi => oi != null).ToList();
            }
        }

        [XmlAttribute]
        public Guid Key { get; set; }

        List<ObjectInfo> _value;
        public List<ObjectInfo> Value
        {
            get
            {
                return _value ?? (_value = new List<ObjectInfo>());
            }
            set
            {
                _value = value;
            }
        }
    }
}
