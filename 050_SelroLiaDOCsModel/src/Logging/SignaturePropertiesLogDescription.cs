/*
 * Read-only view of a signature's logged properties. Every property reads straight from the
 * wrapped XML payload at the moment it is accessed; nothing is copied or computed here. The
 * signature wrappers create this view lazily, one per signature side.
 */
using System;
using System.Xml.Serialization;

using SelroLia.DOCs.Common;
using SelroLia.DOCs.Model.Signatures;

namespace SelroLia.DOCs.Model.Logging
{
    public class SignaturePropertiesLogDescription
    {
        private readonly SignaturePropertiesXmlDescription _signaturePropertiesXmlDescription;

        internal SignaturePropertiesLogDescription(SignaturePropertiesXmlDescription signaturePropertiesXmlDescription)
        {
            // Null is rejected here, so a signature element missing from the payload shows up when
            // the owning wrapper's Lazy first builds this object.
            _signaturePropertiesXmlDescription = signaturePropertiesXmlDescription ?? throw new ArgumentNullException(nameof(signaturePropertiesXmlDescription));
        }

        public int Id => _signaturePropertiesXmlDescription.Id;

        public Guid TypeGuid => _signaturePropertiesXmlDescription.TypeGuid;

        public string Name => _signaturePropertiesXmlDescription.Name;

        public int UserId => _signaturePropertiesXmlDescription.UserId;

        public Guid UserGuid => _signaturePropertiesXmlDescription.UserGuid;

        public string UserName => _signaturePropertiesXmlDescription.UserName;

        public DateTime Date => _signaturePropertiesXmlDescription.Date;

        public int State => _signaturePropertiesXmlDescription.State;

        public bool SignActualObjectVersion => _signaturePropertiesXmlDescription.SignActualObjectVersion;

        public int Actual => _signaturePropertiesXmlDescription.Actual;

        public int WorkflowId => _signaturePropertiesXmlDescription.WorkflowId;

        public string Resolution => _signaturePropertiesXmlDescription.Resolution;

        /// <summary>
        /// DigitalSignature and SignedParameters are virtual so that a subclass can replace them;
        /// the base versions return whatever the payload properties return.
        /// </summary>
        public virtual byte[] DigitalSignature => _signaturePropertiesXmlDescription.DigitalSignature;

        public virtual string SignedParameters => _signaturePropertiesXmlDescription.SignedParameters;
    }
}
