using System;
using System.Xml.Serialization;

namespace SelroLia.DOCs.DatabaseObjects.Logging
{
	/// <summary>
	/// Описание результата создания связи с родительского объекта с объектом на который эта связь указывает.
	/// </summary>
	[Serializable]
	[XmlRoot("Object")]
	public class ObjectCreateLinkDescription : ObjectBaseDescription
	{
		/// <summary>
		/// GUID объекта на которую создана связь
		/// </summary>
		[XmlAttribute("ChildGuid")]
		public Guid ChildGuid { get; set; } = Guid.Empty;

		/// <summary>
		/// Название объекта на который создана связь
		/// </summary>
		[XmlAttribute("ChildName")]
		public string ChildName { get; set; } = string.Empty;

		/// <summary>
		/// The action is fixed here and is not passed as a parameter. Deserialization also goes
		/// through this constructor, and the attribute read from the XML then overwrites it.
		/// </summary>
		public ObjectCreateLinkDescription()
		{
			Action = "CREATE_LINK";
		}

		public override string GetDump()
		{
			string baseDump = base.GetDump();
			string dump = $"Type: {GetType().Name};" +
			              $"ChildGuid: {ChildGuid}; ChildName: {ChildName}";
			return $"{dump}{Environment.NewLine}Base dump: {baseDump}";
		}
	}
}
