using System;
using System.Xml;

namespace SelroLia.DOCs.Model.References.Nomenclature
{
	/// <summary>
	/// Атрибут вида номенклатуры "DefaultNewObjectFolder": папка связанного справочника, в которой создаются новые
	/// связанные объекты, и признак создания в ней подпапки пользователя.
	/// </summary>
	[Obsolete]
	public class DefaultNewObjectFolderAttribute : SelroLia.DOCs.Model.Classes.ClassObjectAttribute
	{
		/// <summary>
		/// Уникальный идентификатор папки; <see cref="Guid.Empty"/> — папка не задана.
		/// </summary>
		public Guid DefaultFolderKey { get; set; }

		/// <summary>
		/// Создавать в папке подпапку с именем пользователя.
		/// </summary>
		public bool CreateUserSubfolder { get; set; }

		public override bool IsSystem => true;

		public override bool CanChangeCaption => false;

		public override string Caption
		{
			get => NomenclatureTypeAttributes.DefaultNewObjectFolderAttributeName;
			set => throw new NotSupportedException();
		}

		public override object Value
		{
			get => DefaultFolderKey;
			set
			{
				if (IsReadOnly)
					throw new NotSupportedException();

				var key = value is Guid guid ? guid : Guid.Empty;
				if (key == DefaultFolderKey)
					return;

				DefaultFolderKey = key;
				SetModified();
			}
		}

		public override bool CanRemove => false;

		protected override void ReadXml(XmlReader reader)
		{
			DefaultFolderKey = Guid.TryParse(reader.GetAttribute("Folder"), out var key) ? key : Guid.Empty;
			CreateUserSubfolder = reader.GetAttribute("CreateUserSubfolder") == true.ToString();
			reader.Skip();
		}

		protected override void WriteXml(XmlWriter writer)
		{
			writer.WriteAttributeString("Folder", DefaultFolderKey.ToString());
			if (CreateUserSubfolder)
				writer.WriteAttributeString("CreateUserSubfolder", true.ToString());
		}

		public override SelroLia.DOCs.Model.Classes.ClassObjectAttribute Clone()
		{
			return new DefaultNewObjectFolderAttribute
			{
				DefaultFolderKey = DefaultFolderKey,
				CreateUserSubfolder = CreateUserSubfolder
			};
		}
	}
}
