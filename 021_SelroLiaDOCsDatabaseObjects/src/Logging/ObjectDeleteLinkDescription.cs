using System;
using System.Xml.Serialization;
using SelroLia.DOCs.Common.Interfaces;

namespace SelroLia.DOCs.DatabaseObjects.Logging
{
	/// <summary>
	/// Описание результата удаления связи с родительского объекта с объектом на который эта связь указывает.
	/// </summary>
	[Serializable]
	[XmlRoot("Object")]
	public class ObjectDeleteLinkDescription : ObjectBaseDescription
	{
		/// <summary>
		/// GUID объекта на которого удалена связь
		/// </summary>
		[XmlAttribute("ChildGuid")]
		public Guid ChildGuid { get; set; } = Guid.Empty;

		/// <summary>
		/// Название объекта на который удалена связь
		/// </summary>
		[XmlAttribute("ChildName")]
		public string ChildName { get; set; } = string.Empty;

		/// <summary>
		/// Sets the action that LogLinkedObject.CompareTo sorts ahead of creations. It is set in
		/// the constructor, so every instance, including a deserialized one before its attributes
		/// are read, starts with it.
		/// </summary>
		public ObjectDeleteLinkDescription()
		{
			Action = "DELETE_LINK";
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
