using System.Collections.Generic;

namespace SelroLia.DOCs.Model.Signatures
{
    public class SigningParametersInfo
    {
        /// <summary>
        /// Built only inside the library; the properties are filled in after construction.
        /// </summary>
        internal SigningParametersInfo() { }

        /// <summary>
        /// Gets the list of parameters that are included in the signature.
        /// </summary>
        /// <value>
        /// The list of parameters that are included in the signature.
        /// </value>
        public List<string> SigningParameters { get; internal set; }

        /// <summary>
        /// The flag of "Inherit from parent" (<i>Inherit</i> from XML).
        /// </summary>
        public bool IsInherit { get; internal set; }

        /// <summary>
        /// The flag of default parameter value.
        /// </summary>
        public bool IsDefault { get; internal set; }
    }
}
