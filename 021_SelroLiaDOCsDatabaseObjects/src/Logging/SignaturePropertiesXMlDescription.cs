/*
 * Turns a signature into XML attributes for the signature log records, from either a Signature
 * entity with its SignatureType or a SignatureDescription. Both constructors call
 * IsSignActualVersion, which opens a database gateway and checks the signed object version, so
 * building a snapshot can throw. The Signature path also fills DigitalSignature and
 * SignedParameters and looks up the user GUID by id. The description path takes UserGuid as given
 * and leaves those two properties null.
 */
using System;
using System.Xml.Serialization;
using SelroLia.DOCs.Common.Interfaces;
using SelroLia.DOCs.Data;
using SelroLia.DOCs.DatabaseObjects.Gateways;
using SelroLia.DOCs.DatabaseObjects.Logging.Objects.Database;
using SelroLia.DOCs.Database;
using static SelroLia.DOCs.DatabaseObjects.Logging.Readers.UsersReader;

namespace SelroLia.DOCs.DatabaseObjects.Logging
{
	[Serializable]
	public class SignaturePropertiesXMLDescription : IInternalStateDump
	{
		public SignaturePropertiesXMLDescription() { }

		/// <summary>
		/// This snapshot is built from a description, so DigitalSignature and SignedParameters are
		/// never set here and remain null.
		/// </summary>
		public SignaturePropertiesXMLDescription(SignatureDescription signatureDescription)
		{
			Id = signatureDescription.Id;
			TypeGuid = signatureDescription.TypeGuid;
			Name = signatureDescription.TypeName;
			UserId = signatureDescription.UserId;
			UserGuid = signatureDescription.UserGuid;
			UserName = signatureDescription.UserName;
			Date = signatureDescription.Date;
			State = (int)signatureDescription.State;
			SignActualObjectVersion = IsSignActualVersion(signatureDescription.ReferenceId, signatureDescription.ObjectId, signatureDescription.ObjectVersion);
			Actual = Convert.ToInt32(signatureDescription.Actual);
			WorkflowId = signatureDescription.WorkflowId;
			Resolution = signatureDescription.Resolution;
			OnBehalfOf = signatureDescription.OnBehalfOf;
			OnBehalfOfName = signatureDescription.OnBehalfOfName;
			CredentialId = signatureDescription.CredentialId;
		}

		public SignaturePropertiesXMLDescription(Signature signature, SignatureType signatureType)
		{
			Id = signature.Key;
			TypeGuid = signatureType.Key.Guid;
			Name = signatureType.Name;
			UserId = signature.UserId;
			// UserGuid is resolved from UserId through the statically imported UsersReader, while
			// the description path already carries it.
			UserGuid = GetUserGuid(signature.UserId);
			UserName = signature.UserName;
			Date = signature.Date;
			State = (int)signature.State;
			SignActualObjectVersion = IsSignActualVersion(signature.ReferenceId, signature.ObjectId, signature.ObjectVersion);
			Actual = Convert.ToInt32(signature.Actual);
			WorkflowId = signature.WorkflowId;
			Resolution = signature.Resolution;
			OnBehalfOf = signature.OnBehalfOf;
			OnBehalfOfName = signature.OnBehalfOfName;
			CredentialId = signature.CredentialId;
			DigitalSignature = signature.DigitalSignature;
			// An empty string becomes null, so XmlSerializer leaves the SignedParameters attribute
			// out instead of writing it empty.
			SignedParameters = string.IsNullOrEmpty(signature.SignedParameters) ? null : signature.SignedParameters;
		}

		[XmlAttribute("Id")]
		public int Id { get; set; }

		[XmlAttribute("TypeGuid")]
		public Guid TypeGuid { get; set; }

		[XmlAttribute("Name")]
		public string Name { get; set; }

		[XmlAttribute("UserId")]
		public int UserId { get; set; }

		[XmlAttribute("UserGuid")]
		public Guid UserGuid { get; set; }

		[XmlAttribute("UserName")]
		public string UserName { get; set; }

		[XmlAttribute("Date")]
		public DateTime Date { get; set; }

		[XmlAttribute("State")]
		public int State { get; set; }

		[XmlAttribute("SignActualObjectVersion")]
		public bool SignActualObjectVersion { get; set; }

		[XmlAttribute("Actual")]
		public int Actual { get; set; }

		[XmlAttribute("WorkflowId")]
		public int WorkflowId { get; set; }

		[XmlAttribute("Resolution")]
		public string Resolution { get; set; }

		[XmlAttribute("DigitalSignature")]
		public virtual byte[] DigitalSignature { get; set; }

		[XmlAttribute("SignedParameters")]
		public virtual string SignedParameters { get; set; }

		[XmlAttribute("OnBehalfOf")]
		public int OnBehalfOf { get; set; }

		[XmlAttribute("OnBehalfOfName")]
		public string OnBehalfOfName { get; set; }

		[XmlAttribute("CredentialId")]
		public int CredentialId { get; set; }

		public string GetDump()
		{
			// Covers only type, name, state, actuality, workflow and resolution; id, user, date
			// and signature bytes are left out.
			return string.Format("TypeGuid: {0}; Name: {1}; ", TypeGuid, Name) +
				 string.Format("State: {0}; Actual: {1} ", State, Actual) +
				 string.Format("WorkflowId: {0}; Resolution: {1}", WorkflowId, Resolution);
		}

		/// <summary>
		/// Returns whether objectVersion is the actual version. The last version is accepted but
		/// returns false, and any other version throws. Example: with last version 5 and actual
		/// version 4, version 4 gives true, version 5 gives false and version 3 throws
		/// InvalidOperationException.
		/// </summary>
		private static bool IsSignActualVersion(int referenceId, int objectId, int objectVersion)
		{
			using (DatabaseGateway dbGateway = DatabaseGateway.CreateDefaultGateway(true))
			{
				// The version lookup runs under a lightweight administrator session rather than a
				// caller's session, and the gateway is disposed when the using block ends.
				ClientSessionData sessionData = ClientSessionData.CreateLightweightAdministratorSession();
				ReferenceVersionsGateway referenceVersionsGateway = new ReferenceVersionsGateway(referenceId, dbGateway, sessionData);
				int lastObjectVersion = referenceVersionsGateway.GetObjectLastVersion(objectId);

				bool isSignActualVersion = referenceVersionsGateway.IsObjectVersionActual(objectId, objectVersion);
				if (isSignActualVersion == false && lastObjectVersion != objectVersion)
				{
					throw new InvalidOperationException("Подписываемый объект должен быть актуальной или последней версии");
				}
				return isSignActualVersion;
			}
		}
	}
}
