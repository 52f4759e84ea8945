using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.Serialization;
using System.Text.RegularExpressions;
using System.Xml.Serialization;
using SelroLia.DOCs.Common;
using SelroLia.DOCs.Common.Exceptions;
using SelroLia.DOCs.ServerResources.Strings;

namespace SelroLia.DOCs.Data
{
	/// <summary>
	/// Персональные настройки пользователя
	/// </summary>
	[DataContract]
	public class Settings : ICloneable
	{
		/// <summary>
		/// Default constructor.
		/// </summary>
		public Settings()
		{
			// IsView defaults to true to match [DefaultValue(true)]. XmlSerializer leaves out
			// attributes equal to their DefaultValue, so an omitted IsView must come back as true.
			IsView = true;
			// Empty strings match [DefaultValue("")], so an omitted Application or Context reads
			// back as empty rather than null.
			Application = String.Empty;
			Context = String.Empty;
		}

		/// <summary>
		/// Copy constructor.
		/// </summary>
		/// <param name="source">Copied object.</param>
		protected Settings( Settings source )
		{
			Id = source.Id;
			Name = source.Name;
			IsView = source.IsView;
			ViewId = source.ViewId;
			UserId = source.UserId;
			GroupId = source.GroupId;
			ObjectId = source.ObjectId;
			FolderGuid = source.FolderGuid;
			Application = source.Application;
			Interface = source.Interface;
			Context = source.Context;
			Data = source.Data;
			// The Guid lists are copied, so a clone and its source never share a list. Data and
			// the other strings are shared, which is harmless because strings are immutable.
			Configurations = source.Configurations == null ? null : new List<Guid>(source.Configurations);
			ConfigurationUseType = source.ConfigurationUseType;
			DefaultConfigurations = source.DefaultConfigurations == null ? null : new List<Guid>(source.DefaultConfigurations);
			ShowOpenAsCommand = source.ShowOpenAsCommand;
			Users = source.Users == null ? null : new List<Guid>(source.Users);
			AccessType = source.AccessType;
			Comment = source.Comment;
		}

		/// <summary>
		/// Идентификтор набора пользовательских настроек
		/// </summary>
		[DataMember( Order = 1, EmitDefaultValue = false )]
		[XmlAttribute]
		public virtual Guid Id { get; set; }

		/// <summary>
		/// Имя набора пользовательских настроек
		/// </summary>
		[DataMember( Order = 2, EmitDefaultValue = false )]
		[XmlAttribute]
		public virtual String Name { get; set; }

		/// <summary>
		/// Является представлением
		/// </summary>
		[DataMember( Order = 3, EmitDefaultValue = false )]
		[DefaultValue( true )]
		[XmlAttribute]
		public virtual Boolean IsView { get; set; }

		/// <summary>
		/// Идентификатор представления
		/// </summary>
		[DataMember( Order = 4, EmitDefaultValue = false )]
		[XmlIgnore]
		public virtual Guid ViewId { get; set; }

		/// <summary>
		/// Идентификатор пользователя, которому принадлежат настройки или нуль, если не принадлежат конкретному пользователю
		/// </summary>
		[DataMember( Order = 5, EmitDefaultValue = false )]
		[XmlIgnore]
		public virtual Int32 UserId { get; set; }

		/// <summary>
		/// Идентификатор группы, записывающей наборы пользовательских настроек в корпоративные настройки
		/// </summary>
		[DataMember( Order = 6, EmitDefaultValue = false )]
		[XmlAttribute]
		public virtual Int32 GroupId { get; set; }

		/// <summary>
		/// Идентификатор объекта, необходим для настроек места хранения изображения и настроек типа детали
		/// </summary>
		[DataMember( Order = 7, EmitDefaultValue = false )]
		[DefaultValue( 0 )]
		[XmlAttribute]
		public virtual Int32 ObjectId { get; set; }

		// for XML import/export
		[DefaultValue( "" )]
		[XmlAttribute("FolderGuid")]
		public string SerializableFolderGuid
		{
			// Guid.Empty is exported as an empty attribute, which equals [DefaultValue("")], so no
			// FolderGuid attribute is written for it.
			get
			{
				return FolderGuid == Guid.Empty ? String.Empty : FolderGuid.ToString();
			}
			set
			{
				// An empty or missing attribute gives Guid.Empty. Text that is not a Guid makes
				// new Guid throw FormatException.
				FolderGuid = String.IsNullOrEmpty( value ) ? Guid.Empty : new Guid( value );
			}
		}

		/// <summary>
		/// Идентификатор папки, необходим для настроек свойств папки, у которой недоступен актуальный идентификатор, например, папки хранилища
		/// </summary>
		[DataMember( Order = 8, EmitDefaultValue = false )]
		[XmlIgnore]
		public virtual Guid FolderGuid { get; set; }

		/// <summary>
		/// Идентификатор прикладного решения
		/// </summary>
		[DataMember( Order = 9, EmitDefaultValue = false )]
		[DefaultValue( "" )]
		[XmlAttribute]
		public virtual String Application { get; set; }

		/// <summary>
		/// Имя пользовательского интерфейса
		/// </summary>
		[DataMember( Order = 10, EmitDefaultValue = false )]
		[XmlAttribute]
		public virtual String Interface { get; set; }

		/// <summary>
		/// Контекст пользователя
		/// </summary>
		[DataMember( Order = 11, EmitDefaultValue = false )]
		[DefaultValue( "" )]
		[XmlAttribute]
		public virtual String Context { get; set; }

		/// <summary>
		/// Содержимое набора пользовательских настроек в формате Xml-строки
		/// </summary>
		[DataMember( Order = 12, EmitDefaultValue = false )]
		[XmlIgnore]
		public virtual String Data { get; set; }

		// for XML import/export
		[XmlElement( ElementName = "Data" )]
		public XmlString SerializableData
		{
			get
			{
				// Import and export go through XmlString so that Data is written as a "Data"
				// element rather than as an escaped attribute.
				return (XmlString)Data;
			}
			set
			{
				Data = (string)value;
			}
		}

		/// <summary>
		/// Атрибуты XML, не сопоставленные свойствам
		/// </summary>
		[XmlAnyAttribute]
		public System.Xml.XmlAttribute[] XAttributes { get; set; }

		/// <summary>
		/// Конфигурации, к которым применяется данная контрольная ссылка
		/// Для данного параметра определены методы добавления/удаления Configurations.Add(/Remove)
		/// В случае если в данном параметре нет конфигураций, используется прямой поиск данной ссылки
		/// (таким образом изменение режима использования контрольных ссылок не влияет на ссылки в которых не указана ни одна конфигурация)
		/// </summary>
		[DataMember( Order = 13, EmitDefaultValue = false )]
		public virtual List<Guid> Configurations { get; set; }

		/// <summary>
		/// Режим отображения конфигураций
		/// </summary>
		[DataMember( Order = 14, EmitDefaultValue = false )]
		[DefaultValue( ConfigurationUseType.DeniedForConfigurationList )]
		[XmlAttribute]
		public virtual ConfigurationUseType ConfigurationUseType { get; set; }

		/// <summary>
		/// Конфигурации, которые будут выбраны в списке конфигураций при первом входе
		/// </summary>
		[DataMember( Order = 15, EmitDefaultValue = false )]
		public virtual List<Guid> DefaultConfigurations { get; set; }

		/// <summary>
		/// By default shows commands with "Open" type and shortcut "Enter" for different file extensions.
		/// If true adds commands with "Open As" type and shortcut "Alt+Enter" for files.
		/// </summary>
		[DataMember( Order = 16, EmitDefaultValue = false )]
		[DefaultValue( false )]
		[XmlAttribute]
		public virtual Boolean ShowOpenAsCommand { get; set; }

		/// <summary>
		/// Тип доступа к набору пользовательских настроек
		/// </summary>
		[DataMember( Order = 17, EmitDefaultValue = false )]
		[DefaultValue( SettingsViewAccessType.DeniedForUsers )]
		[XmlAttribute]
		public virtual SettingsViewAccessType AccessType { get; set; }

		/// <summary>
		/// Идентификаторы пользователей, которым разрешён доступ к набору пользовательских настроек
		/// </summary>
		[DataMember( Order = 18, EmitDefaultValue = false )]
		public virtual List<Guid> Users { get; set; }

		/// <summary>
		/// Комментарий набора пользовательских настроек
		/// </summary>
		[DataMember( Order = 19, EmitDefaultValue = false )]
		[XmlAttribute]
		public virtual String Comment { get; set; }

		/// <summary>
		/// Заменяет ссылки на идентификаторы локальной базы  на идентификаторы базы, импортируемой из XML-дампа
		/// </summary>
		/// <param name="context">Контекст импорта</param>
		public void ReplaceImported( IImportContext context )
		{
			// Outside merge mode the Id is cleared, so the imported set is stored under a new
			// identity instead of overwriting a local one.
			if( !context.IsMergeMode )
			{
				Id = Guid.Empty;
			}

			// A GroupId of 0 means no group and is not remapped. Any other group must have been
			// imported already, or the import stops.
			if( GroupId != 0 )
			{
				int groupId = context.FindNewObject( GroupId, ImportedObjectType.ParameterGroup );

				if( groupId == 0 )
				{
					throw new InvalidStructureException( String.Format( Texts.ImportedParameterGroupNotFound, GroupId ) );
				}

				GroupId = groupId;
			}

			// Id references in Data such as {{123}} or {{$d-45}} (optional $ or #, optional d or
			// minus, then digits, in double braces) are rewritten by ImportedIdEvaluator to the
			// new ids. A null Data stays null.
			if( Data != null )
				Data = Regex.Replace( Data, @"(\{\{)+([\$#]?d?-?)+(\d)+(}})", new ImportedIdEvaluator( context ).ReplaceId );
		}

		/// <summary>
		/// Глубокое (с учётом содержимого коллекций) неполное (копируются только свойства доступные для Public)
		/// копирование данного объекта.
		/// </summary>
		/// <returns></returns>
		public Settings Clone()
		{
			return new Settings( this );
		}

		/// <summary>
		/// Глубокое (с учётом содержимого коллекций) неполное (копируются только свойства доступные для Public)
		/// копирование данного объекта.
		/// </summary>
		/// <returns></returns>
		object ICloneable.Clone()
		{
			return Clone();
		}

		/// <summary>
		/// Pieces are appended only when set, and are separated by "| ". For example, Interface X
		/// with UserId 5 gives "Interface: X| UserId: 5".
		/// </summary>
		public override string ToString()
		{
			var str = new System.Text.StringBuilder();
			str.Append( "Interface: " + Interface );

			if( !String.IsNullOrEmpty( Application ) )
			{
				str.Append( "| Application: " + Application );
			}

			if( !String.IsNullOrEmpty( Context ) )
			{
				str.Append( "| Context: " + Context );
			}

			if( !String.IsNullOrEmpty( Name ) )
			{
				str.Append( "| Name: " + Name );
			}

			if( UserId > 0 )
			{
				str.Append( "| UserId: " + UserId.ToString() );
			}

			if( GroupId > 0 )
			{
				str.Append( "| GroupId: " + GroupId.ToString() );
			}

			if( FolderGuid != Guid.Empty )
			{
				str.Append( "| FolderGuid: " + FolderGuid.ToString() );
			}

			if( ObjectId > 0 )
			{
				str.Append( "| ObjectId: " + ObjectId.ToString() );
			}

			if( Id != Guid.Empty )
			{
				str.Append( "| Id: " + Id.ToString() );
			}
			return str.ToString();
		}
	}
}
