/*
 * Serializable list of references and parameter guids marked as forbidden, set up for both
 * data-contract and XML serialization.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.Xml.Serialization;

namespace SelroLia.DOCs.DbObfuscatorUI.Models
{
    [Serializable]
    [DataContract]
    public class ForbiddenRepository
    {
        /// <summary>
        /// EmitDefaultValue false leaves a null list out of the data-contract output; under
        /// XmlSerializer each entry is written as a Reference element.
        /// </summary>
        [DataMember(Order = 1, EmitDefaultValue = false)]
        [XmlArrayItem("Reference")]
        public List<string> ForbiddenReferences { get; set; }

        [DataMember(Order = 2, EmitDefaultValue = false)]
        [XmlArrayItem("Parameter")]
        public List<Guid> ForbiddenParameters { get; set; }
    }
}
