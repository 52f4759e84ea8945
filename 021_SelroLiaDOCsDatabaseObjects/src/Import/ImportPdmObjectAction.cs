using System;
using System.Linq;

using SelroLia.DOCs.Data;
using SelroLia.DOCs.DatabaseObjects.Gateways;

namespace SelroLia.DOCs.DatabaseObjects.Import
{
	/// <summary>
	/// Imports the nomenclature reference. The "object" parameter of a nomenclature object is its
	/// display name, built as the setup action SetPdmObjectNameAction builds it for stored objects:
	/// "denotation - name" (just the name when there is no denotation), followed by " - revision"
	/// in references with revisions. An imported object that brings no object name gets it here.
	/// </summary>
	public class ImportPdmObjectAction : ImportObjectAction
	{
		/// <summary>
		/// Parameters of the nomenclature reference.
		/// </summary>
		public static class Fields
		{
			public static readonly Guid Object = new Guid("27f5916b-1911-44c8-8511-a4f6dee948d9");
			public static readonly Guid Name = new Guid("45E0D244-55F3-4091-869C-FCF0BB643765");
			public static readonly Guid Denotation = new Guid("AE35E329-15B4-4281-AD2B-0E8659AD2BFB");
			public static readonly Guid VariantName = new Guid("dab2c5d2-2063-4018-ba88-abe038f52557");
		}

		private readonly ParameterInfo _objectParameter;
		private readonly ParameterInfo _nameParameter;
		private readonly ParameterInfo _denotationParameter;

		public ImportPdmObjectAction(ImportContext context, ReferenceGateway referenceGateway, ImportGateway importGateway)
			: base(context, referenceGateway, importGateway)
		{
			var parameters = referenceGateway.Group.Parameters;
			_objectParameter = parameters?.Find(Fields.Object);
			_nameParameter = parameters?.Find(Fields.Name);
			_denotationParameter = parameters?.Find(Fields.Denotation);
		}

		protected override void BeforeSaveObject(ReferenceDataObject obj, bool update)
		{
			base.BeforeSaveObject(obj, update);

			if (_objectParameter == null || _denotationParameter == null || obj.Parameters == null)
				return;

			// An object name the file brings is kept; on update a name absent from the file stays
			// as stored.
			var objectValue = obj.Parameters.FirstOrDefault(p => p.ParameterId == _objectParameter.Key.Id);
			if (objectValue != null ? !string.IsNullOrEmpty(objectValue.Value as string) : update)
				return;

			string objectName = BuildObjectName(obj);
			if (string.IsNullOrEmpty(objectName))
				return;

			if (objectValue != null)
				objectValue.Value = objectName;
			else
				obj.Parameters.Add(new Parameter(_objectParameter.Key.Id, objectName));
		}

		private string BuildObjectName(ReferenceDataObject obj)
		{
			string denotation = GetText(obj, _denotationParameter);
			string name = GetText(obj, _nameParameter);
			string objectName = string.IsNullOrEmpty(denotation)
				? name
				: (string.IsNullOrEmpty(name) ? denotation : denotation + " - " + name);

			if (ReferenceGateway.Group.SupportsRevisions && !string.IsNullOrEmpty(obj.RevisionName))
				objectName = string.IsNullOrEmpty(objectName) ? obj.RevisionName : objectName + " - " + obj.RevisionName;

			return objectName;
		}

		private static string GetText(ReferenceDataObject obj, ParameterInfo parameter)
		{
			if (parameter == null)
				return null;

			return obj.Parameters.FirstOrDefault(p => p.ParameterId == parameter.Key.Id)?.Value as string;
		}
	}
}
