namespace SelroLia.DOCs.Model.Macros.Tools
{
	using System.Collections.Generic;
	using System.Xml.Serialization;

	using SelroLia.DOCs.Common.Extensions;
	using SelroLia.DOCs.Model.Macros.ObjectModel.Types;

	public class ToolsManagerData
	{
		private List<System.Guid> _references;

		[XmlAttribute]
		public string Language
		{
			// RU is written as a missing attribute, so only other languages appear in the
			// XML. On reading, an empty or missing value becomes RU.
			get { return MacroLanguage == ObjectModel.Types.Language.RU ? null : MacroLanguage.EnumToString(); }
			set
			{
				Language language = ObjectModel.Types.Language.RU;
				if (!string.IsNullOrEmpty(value))
					System.Enum.TryParse(value, out language);

				MacroLanguage = language;
			}
		}

		[XmlIgnore]
		public Language MacroLanguage { get; set; } = ObjectModel.Types.Language.RU;

		[XmlArray]
		public List<System.Guid> References => _references ?? (_references = new List<System.Guid>());

		[XmlElement]
        public ToolGroup Favorites { get; set; }
	}
}
