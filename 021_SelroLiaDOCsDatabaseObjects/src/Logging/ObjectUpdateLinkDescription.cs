using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;

namespace SelroLia.DOCs.DatabaseObjects.Logging
{
	/// <summary>
	/// Описание результата изменения связи между родительским объектом и объектом на который указывает эта связь.
	/// </summary>
	[Serializable]
	[XmlRoot("Object")]
	public class ObjectUpdateLinkDescription : ObjectBaseDescription
	{
		/// <summary>
		/// Параметры объекта
		/// </summary>
		/// <value>
		/// Коллекция параметров объекта <see cref="LogParameterUpdatedValue"/>
		/// </value>
		[XmlArray("Parameters"), XmlArrayItem(ElementName = "Parameter")]
		public List<LogParameterUpdatedValue> Parameters { get; set; } = new List<LogParameterUpdatedValue>();


		/// <summary>
		/// Holds only the changed link parameters. The parameterless constructor is needed by
		/// XmlSerializer and also sets the action.
		/// </summary>
		public ObjectUpdateLinkDescription()
		{
			Action = "UPDATE_LINK";
		}

		/// <summary>
		/// Chains to the parameterless constructor so the action is set before the identity fields.
		/// </summary>
		public ObjectUpdateLinkDescription(string objectType, string objectName, Guid objectGuid) : this()
		{
			Type = objectType;
			Name = objectName;
			Guid = objectGuid;
		}
		
		public override string GetDump()
		{
			string baseDump = base.GetDump();
			string updatedValuesDump = string.Join(Environment.NewLine, Parameters.Select(p => p.GetDump()));
			string dump = $"Type: {GetType().Name};" +
			              $"Parameters: {updatedValuesDump}";
			return $"{dump}{Environment.NewLine}Base dump: {baseDump}";
		}
	}
}
