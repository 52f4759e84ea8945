/*
 * Reads a data-exchange export from a stream into one DataExchangeFile. The input may be a
 * package, a plain stream that starts with a format marker, or bare text. Open picks the format
 * and returns the text stream. Read then walks the document's sections in one fixed order, and
 * each section method adds what it parses to the shared _file and returns early when its section
 * is absent. Static helpers read the shared nested shapes: keys, id lists, typed parameters and
 * reference headers. Package attachments are copied out after the text is parsed, because they are
 * found through objects and structure read earlier, and Dispose closes the package.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.IO.Packaging;
using System.Linq;
using System.Text.Json;
using System.Threading;
using SelroLia.DOCs.Common;
using SelroLia.DOCs.Common.Extensions;
using SelroLia.DOCs.Common.Helpers;
using SelroLia.DOCs.Common.TextSerializers;
using SelroLia.DOCs.Common.TextSerializers.Jsons;
using SelroLia.DOCs.Data;
using SelroLia.DOCs.Model.Classes;
using SelroLia.DOCs.Model.Configuration;
using SelroLia.DOCs.Model.Configuration.Dialogs;
using SelroLia.DOCs.Model.Internal.DataExchange;
using SelroLia.DOCs.Model.References.Files;
using SelroLia.DOCs.Model.Signatures;
using SelroLia.DOCs.Model.Structure;
using SelroLia.DOCs.Model.Utils;
using ConfigurationUseType = SelroLia.DOCs.Model.Configuration.ConfigurationUseType;
using ExtendedParameterInfoOptions = SelroLia.DOCs.Model.Structure.ExtendedParameterInfoOptions;
using ItemListUseType = SelroLia.DOCs.Model.Configuration.ItemListUseType;
using LinkType = SelroLia.DOCs.Model.Structure.LinkType;
using LinkVisibility = SelroLia.DOCs.Model.Structure.LinkVisibility;
using ParameterEditType = SelroLia.DOCs.Model.Structure.ParameterEditType;
using ParameterGroupType = SelroLia.DOCs.Model.Structure.ParameterGroupType;
using PropertiesDisplayType = SelroLia.DOCs.Model.Classes.PropertiesDisplayType;
using SettingsViewAccessType = SelroLia.DOCs.Model.Configuration.SettingsViewAccessType;
using SignatureState = SelroLia.DOCs.Model.Signatures.SignatureState;
using SystemObjectType = SelroLia.DOCs.Model.Structure.SystemObjectType;

namespace SelroLia.DOCs.Model.DataExchange
{
	/// <summary>
	/// Each instance serves one stream, and _file, _package and the token are per-instance state.
	/// For bare text, Open returns the passed stream itself, so the using block in Read disposes
	/// the caller's stream in that case.
	/// </summary>
	internal sealed class DataExchangeReader : IDisposable
	{
		/// <summary>
		/// A null stream throws ArgumentNullException. A seekable stream is rewound to position 0
		/// so that the format checks in Open and the parse start at the beginning, whatever the
		/// caller read before. A non-seekable stream is used from its current position.
		/// </summary>
		public DataExchangeReader(Stream stream, CancellationToken token)
		{
			_stream = stream ?? throw new ArgumentNullException(nameof(stream));
			_token = token;

			if (stream.CanSeek)
				stream.Seek(0, SeekOrigin.Begin);
		}

		/// <summary>
		/// An empty stream returns the fresh, empty DataExchangeFile without opening anything.
		/// Otherwise the sections must appear in the order called here, because each reader looks
		/// only at the current position: a missing section is skipped, but one placed out of order
		/// is not seen when its turn comes. Cancellation is checked between the early sections and
		/// inside the loops of the later ones, and ThrowIfCancellationRequested throws
		/// OperationCanceledException.
		/// </summary>
		public DataExchangeFile Read()
		{
			if (_stream.Length == 0)
				return _file;

			using (var fileStream = Open())
			{
				_token.ThrowIfCancellationRequested();
				using var reader = TextDataManager.CreateReader(fileStream, true);
				_token.ThrowIfCancellationRequested();
				ReadHeader(reader);
				_token.ThrowIfCancellationRequested();
				ReadLinkedParameterGroups(reader);
				_token.ThrowIfCancellationRequested();
				ReadStages(reader);
				_token.ThrowIfCancellationRequested();
				ReadStructure(reader);
				ReadClasses(reader);
				ReadViewSettings(reader);
				ReadDialogData(reader);
				ReadExternalLinkedObjects(reader);
				ReadObjectData(reader);
				ReadCatalogs(reader);
				ReadAccesses(reader);
				ReadAdditionalReferenceSettings(reader);
				ReadApplications(reader);

				// Closes the root element, which ReadHeader opens and leaves open so that every
				// section reader runs inside it.
				reader.ReadEndElement();

				// _package is set only when Open found a package, and attachments are then taken
				// from its parts. For the plain format, Open has already filled
				// _file._fileStreams. This step must come after the section reads, because
				// ReadPackageFiles finds the Files reference among the parsed objects and
				// structure.
				if (_package != null)
					ReadPackageFiles();

				return _file;
			}
		}

		/// <summary>
		/// Returns the decoded text stream without parsing it, or Stream.Null for an empty input.
		/// As in Read, a package input also stores the opened package in _package, where Dispose
		/// will close it. The caller disposes the returned stream.
		/// </summary>
		public Stream ReadData()
		{
			return _stream.Length == 0 ? Stream.Null : Open();
		}

		#region Open

		/// <summary>
		/// Formats are tested in a fixed order: package first, then the plain marker header, and
		/// otherwise the stream is taken as bare text. For the plain format, the header length from
		/// TryHeaderEquals is passed to ReadPlain so that reading starts after the marker. The
		/// embedded files it returns go straight into _file._fileStreams.
		/// </summary>
		private Stream Open()
		{
			if (_stream.IsPackageStream())
			{
				var result = DataExchangeManager.ReadPackage(_stream);
				_package = result.Package;
				return result.Stream;
			}
			else
			{
				if (_stream.TryHeaderEquals(DataExchangeManager.PlainFormatMarker, out var headerLength))
				{
					var plain = DataExchangeManager.ReadPlain(_stream, headerLength, true);
					_file._fileStreams = plain.Files;
					return plain.Stream;
				}
			}

			return _stream;
		}

		/// <summary>
		/// Attachment streams are keyed by the id of each object in the Files object list. This
		/// needs the Files objects from ReadObjectData and the Files structure reference from
		/// ReadStructure, whose Path field names the parameter id that holds each file's path. If
		/// either is missing, or that id is not positive, nothing is read and _fileStreams keeps
		/// what it had.
		/// </summary>
		private void ReadPackageFiles()
		{
			var filesReference = _file.GetObjects().FirstOrDefault(p => p.Guid == SystemParameterGroups.Files);

			if (filesReference == null)
				return;

			var reference = _file.GetReferences().FirstOrDefault(p => p.Guid == SystemParameterGroups.Files);

			if (reference == null)
				return;

			int pathParameterId = reference.GetParameter(FileReferenceObject.FieldKeys.Path);

			if (pathParameterId <= 0)
				return;

			// Assigning a new dictionary replaces any streams set earlier, and its capacity is the
			// number of file objects. Objects with no path or no matching part are left out, so
			// the dictionary can hold fewer entries than there are file objects.
			var files = _file._fileStreams = new Dictionary<int, Stream>(filesReference.GetObjects().Count);

			foreach (var fileInfo in filesReference.GetObjects())
			{
				_token.ThrowIfCancellationRequested();

				// The path comes from the object's parameter with the Path id, and only when that
				// parameter holds a string. Any other value type, a missing parameter, or an empty
				// string counts as no path and skips the object. A path such as a/b.txt is looked
				// up as a part under the Files folder through CreateRelativeUri.
				string path = fileInfo.GetParameters().FirstOrDefault(p => p.Id == pathParameterId) is DataExchangeParameter<string> parameter ? parameter.Value : null;

				if (string.IsNullOrEmpty(path))
					continue;

				var zipUri = PackageHelper.CreateRelativeUri(Path.Combine("Files", path));

				if (!_package.PartExists(zipUri))
					continue;

				// The part stream is disposed when this using block ends, and the package is
				// closed in Dispose. For that reason the bytes are copied into a separate stream
				// created with the part's length, and that copy is what the dictionary keeps.
				using (var source = _package.GetPart(zipUri).GetStream())
				{
					var target = ConcatenatedStream.Create(source.Length);
					StreamHelper.Copy(source, target, 262144, true, true);
					// Dictionary.Add throws ArgumentException if two file objects share an id.
					files.Add(fileInfo.Id, target);
				}
			}
		}

		#endregion

		#region IDisposable Members

		/// <summary>
		/// Closes the package only if one was opened. Streams handed out through _file._fileStreams
		/// are not disposed here.
		/// </summary>
		public void Dispose()
		{
			_package?.Close();
			GC.SuppressFinalize(this);
		}

		#endregion

		#region Fields

		/// <summary>
		/// Every section reader fills _file, and it is the object Read returns. It is created
		/// together with the reader, so an empty stream still yields a non-null file.
		/// </summary>
		private readonly DataExchangeFile _file = new DataExchangeFile();
		private readonly Stream _stream;
		private readonly CancellationToken _token;

		/// <summary>
		/// Open sets this only for package input, and Dispose closes it.
		/// </summary>
		private Package _package;

		/// <summary>
		/// Only ReadListValue uses this, for its Value element. The parameter readers in
		/// _parametersMap spell the attribute name out instead.
		/// </summary>
		private const string _valueName = "Value";

		#endregion

		#region Read Access

		/// <summary>
		/// The ReferenceAccesses element holds, in order: access group keys, user access groups,
		/// user group keys, parameter group keys and per-reference access entries. The parameter
		/// group keys go into the same dictionary that ReadLinkedParameterGroups fills at the start
		/// of the file, so a key with an id already present overwrites the earlier Guid.
		/// </summary>
		void ReadAccesses(TextDataReader reader)
		{
			if (!reader.ReadStartElement("ReferenceAccesses"))
				return;

			_token.ThrowIfCancellationRequested();
			ReadKeys(reader, "AccessGroups", _file.GetAccessGroups());

			if (reader.ReadStartElement("UserAccessGroups"))
			{
				while (reader.IsObject("AccessGroup"))
				{
					ReadAccessGroup(reader);
				}

				reader.ReadEndElement();
			}

			ReadKeys(reader, "UserGroups", _file.GetUserGroups());

			// In JSON the per-reference entries sit in an Objects array, which is opened before
			// the ParameterGroups keys are read. If that array is absent, readArray becomes false
			// and no Reference entries are read. In XML neither flag changes, so Reference
			// elements are read right after the keys with no array to close. readStartArray starts
			// true, so the test reduces to IsJson.
			bool readStartArray = true;
			bool readArray = true;

			if(readStartArray && reader.IsJson)
			{
				readStartArray = false;
				readArray = reader.ReadStartArray("Objects");
			}

			ReadKeys(reader, "ParameterGroups", _file.GetParameterGroups());

			if (readArray)
			{
				while (reader.IsObject("Reference"))
				{
					ReadReferenceAccesses(reader);
				}

				if (!readStartArray)
					reader.ReadEndArray();
			}

			reader.ReadEndElement();
		}

		/// <summary>
		/// ReadReferenceHeader leaves the Reference object open. Access items and AccessFilter
		/// elements are read for as long as the next name matches. The reference is added to the
		/// file only after its object is closed.
		/// </summary>
		void ReadReferenceAccesses(TextDataReader reader)
		{
			var reference = ReadReferenceHeader(reader, new DataExchangeReferenceAccesses(_file), "Reference");

			if (reader.ReadStartElement("Accesses"))
			{
				while (reader.GetNextName() == "Access")
				{
					ReadAccess(reader, reference);
				}

				reader.ReadEndElement();
			}

			if (reader.ReadStartElement("AccessFilters"))
			{
				while (reader.GetNextName() == "AccessFilter")
				{
					ReadAccessFilter(reader, reference);
				}

				reader.ReadEndElement();
			}

			reader.ReadEndObject();
			_file.GetReferencesAccesses().Add(reference);
		}

		/// <summary>
		/// The group is added to the list as soon as its start succeeds, before any field is read.
		/// Its fields are child elements read in a fixed order: key, name, type id, system type
		/// (NotSystem if absent), and then six id lists for allowed and forbidden commands,
		/// references, objects, stages and links.
		/// </summary>
		void ReadAccessGroup(TextDataReader reader)
		{
			if (!reader.ReadStartObject("AccessGroup"))
				return;

			var accessGroup = new DataExchangeAccessGroup();
			_file.GetUserAccessGroups().Add(accessGroup);

			ReadKey(reader, accessGroup);

			accessGroup.Name = reader.ReadStringElement("Name");
			accessGroup.TypeId = reader.ReadIntElement("TypeId");
			accessGroup.SystemType = reader.ReadElement("SystemType", SystemObjectType.NotSystem);
			ReadList(reader, "AllowedCommands", accessGroup.GetAllowedCommands());
			ReadList(reader, "ForbiddenCommands", accessGroup.GetForbiddenCommands());
			ReadList(reader, "References", accessGroup.GetReferences());
			ReadList(reader, "Objects", accessGroup.GetObjects());
			ReadList(reader, "Stages", accessGroup.GetStages());
			ReadList(reader, "Links", accessGroup.GetLinks());

			reader.ReadEndObject();
		}

		static void ReadAccess(TextDataReader reader, DataExchangeReferenceAccesses reference)
		{
			if (reader.ReadStartObject("Access", () => ReadAccessCore(reader, reference)))
				reader.ReadEndObject();
		}

		/// <summary>
		/// Runs as the start-object callback and reads the three ids from the attributes of the
		/// Access object. Accesses are appended in file order, so duplicates are kept.
		/// </summary>
		private static void ReadAccessCore(TextDataReader reader, DataExchangeReferenceAccesses reference)
		{
			int accessId = reader.ReadIntAttribute("AccessId");
			int userId = reader.ReadIntAttribute("UserId");
			int objectId = reader.ReadIntAttribute("ObjectId");

			var access = new DataExchangeAccess(accessId, userId, objectId);
			reference.GetAccesses().Add(access);
		}

		/// <summary>
		/// Unlike Access, which uses attributes, an AccessFilter is an element with UserId and
		/// FilterXml child elements. The filter text is stored as a string without being parsed.
		/// </summary>
		static void ReadAccessFilter(TextDataReader reader, DataExchangeReferenceAccesses reference)
		{
			if (!reader.ReadStartElement("AccessFilter"))
				return;

			int userId = reader.ReadIntElement("UserId");
			string filterXml = reader.ReadStringElement("FilterXml");

			reader.ReadEndElement();

			var accessFilter = new DataExchangeAccessFilter(userId, filterXml);
			reference.GetAccessFilters().Add(accessFilter);
		}

		#endregion

		#region AdditionalReferenceSettings

		/// <summary>
		/// The ReferenceGroupSettings array holds one Reference object per reference, and each
		/// holds class group settings.
		/// </summary>
		void ReadAdditionalReferenceSettings(TextDataReader reader)
		{
			if (!reader.ReadStartArray("ReferenceGroupSettings"))
				return;

			while (reader.IsObject("Reference"))
			{
				ReadReferenceGroupSettings(reader);
			}

			reader.ReadEndArray();
		}

		/// <summary>
		/// The entry is added before its start object is checked. If ReadStartObject returns false,
		/// an entry with default Id and Guid stays in the list and the method returns without
		/// reading further. Otherwise the Id and Guid attributes are set, and the group settings
		/// are parsed by the same ClassGroupSettings reader that ReadClasses uses.
		/// </summary>
		void ReadReferenceGroupSettings(TextDataReader reader)
		{
			_token.ThrowIfCancellationRequested();

			var referenceGroupSettings = new DataExchangeReferenceGroupSettings();
			_file.GetReferenceGroupSettings().Add(referenceGroupSettings);

			if (!reader.ReadStartObject("Reference", () =>
			{
				referenceGroupSettings.Id = reader.ReadIntAttribute("Id");
				referenceGroupSettings.Guid = reader.ReadGuidAttribute("Guid");
			}))
			{
				return;
			}

			if (reader.ReadStartArray("GroupSettings"))
			{
				while (reader.IsObject("ClassGroupSettings"))
				{
					var groupSettings = ReadGroupSettings(reader);
					referenceGroupSettings.GetGroupSettings().Add(groupSettings);
				}

				reader.ReadEndArray();
			}

			reader.ReadEndObject();
		}

		#endregion


		#region Applications

		/// <summary>
		/// An application is added to the file only after its object is closed. Its attributes are
		/// read inside the callback, and a missing ConfigurationUseType gives
		/// DeniedForConfigurationList. Its configuration Guid items are named Guid with a capital
		/// G, unlike the lowercase guid used by the other lists.
		/// </summary>
		void ReadApplications(TextDataReader reader)
		{
			_token.ThrowIfCancellationRequested();

			if (!reader.ReadStartArray("Applications"))
				return;

			while (reader.IsObject("Application"))
			{
				_token.ThrowIfCancellationRequested();
				DataExchangeApplication application = new DataExchangeApplication();

				if (!reader.ReadStartObject("Application", () =>
				{
					application.Guid = reader.ReadGuidAttribute("Guid");
					application.Name = reader.ReadStringAttribute("Name");
					application.Description = reader.ReadStringAttribute("Description");
					application.EventServiceApplication = reader.ReadBoolAttribute("EventServiceApplication");
					application.FileObjectId = reader.ReadGuidAttribute("FileObjectId");
					application.ConfigurationUseType = reader.ReadAttribute("ConfigurationUseType", ConfigurationUseType.DeniedForConfigurationList);
				}))
				{
					return;
				}

				ReadList(reader, "Configurations", application.GetConfigurations(), "Guid");

				reader.ReadEndObject();

				_file.GetApplications().Add(application);
			}

			reader.ReadEndArray();
		}

		#endregion

		#region Catalogs

		/// <summary>
		/// Reads the ReferenceCatalogs array, with one Reference object per reference holding its
		/// catalogs.
		/// </summary>
		void ReadCatalogs(TextDataReader reader)
		{
			if (!reader.ReadStartArray("ReferenceCatalogs"))
				return;

			while (reader.IsObject("Reference"))
			{
				ReadReferenceCatalogs(reader);
			}

			reader.ReadEndArray();
		}

		/// <summary>
		/// The folder is added to its catalog before the start check. Folders are kept as one flat
		/// list, and ParentId is stored as read. After the attributes come child elements in order:
		/// key, icon bytes, CustomIcon, the object id list whose items are named id, and Filter.
		/// </summary>
		void ReadCatalogFolder(TextDataReader reader, DataExchangeCatalog catalog)
		{
			_token.ThrowIfCancellationRequested();
			var catalogFolder = new DataExchangeCatalogFolder();
			catalog.GetFolders().Add(catalogFolder);

			if (!reader.ReadStartObject("Folder", () =>
			{
				catalogFolder.ParentId = reader.ReadIntAttribute("ParentId");
				catalogFolder.Name = reader.ReadStringAttribute("Name");
				catalogFolder.Type = reader.ReadStringAttribute("Type");
				catalogFolder.Properties = reader.ReadStringAttribute("Properties");
				catalogFolder.ParameterSearchFolder = reader.ReadStringAttribute("ParameterSearchFolder");
			}))
			{
				return;
			}

			ReadKey(reader, catalogFolder);
			catalogFolder.Icon = reader.ReadBytesElement("Icon");
			catalogFolder.CustomIcon = reader.ReadBoolElement("CustomIcon");
			ReadList(reader, "Objects", catalogFolder.GetObjects(), "id");
			catalogFolder.Filter = reader.ReadStringElement("Filter");

			reader.ReadEndObject();
		}

		/// <summary>
		/// Reads the header and the external linked keys, then the Catalogs array. The reference is
		/// added to the file after its object is closed.
		/// </summary>
		void ReadReferenceCatalogs(TextDataReader reader)
		{
			var reference = ReadReferenceHeader(reader, new DataExchangeReferenceCatalogs(_file), "Reference");
			ReadExternalObjects(reader, reference);

			if (reader.ReadStartArray("Catalogs"))
			{
				while (reader.IsObject("Catalog"))
				{
					ReadCatalog(reader, reference);
				}

				reader.ReadEndArray();
			}

			reader.ReadEndObject();
			_file.GetReferenceCatalogs().Add(reference);
		}

		/// <summary>
		/// The result of ReadStartObject is ignored here, so the key, folders and users are read
		/// either way. UsersUseType falls back to Exclude when absent. The catalog is added after
		/// its object is closed.
		/// </summary>
		void ReadCatalog(TextDataReader reader, DataExchangeReferenceCatalogs reference)
		{
			var catalog = new DataExchangeCatalog();

			reader.ReadStartObject("Catalog", () =>
			{
				catalog.Name = reader.ReadStringAttribute("Name");
			});

			ReadKey(reader, catalog);

			if (reader.ReadStartArray("Folders"))
			{
				while (reader.IsObject("Folder"))
				{
					ReadCatalogFolder(reader, catalog);
				}

				reader.ReadEndArray();
			}

			ReadList(reader, "Users", catalog.GetUsers(), "guid");
			catalog.UsersUseType = reader.ReadElement("UsersUseType", ItemListUseType.Exclude);

			reader.ReadEndObject();
			reference.GetCatalogs().Add(catalog);
		}

		#endregion

		#region Classes

		/// <summary>
		/// Each Reference first lists external keys: the linked groups, parameters and classes read
		/// by ReadExternalObjects, then ExternalParameterGroups, ExternalParameters and
		/// ExternalClasses. It then holds one of two forms, chosen by the next element name.
		/// </summary>
		void ReadClasses(TextDataReader reader)
		{
			if (!reader.ReadStartArray("ReferenceClasses"))
				return;

			while (reader.IsObject("Reference"))
			{
				_token.ThrowIfCancellationRequested();
				var reference = ReadReferenceHeader(reader, new DataExchangeClasses(_file), "Reference");
				ReadExternalObjects(reader, reference);
				ReadKeys(reader, "ExternalParameterGroups", reference.GetExternalParameterGroups());
				ReadKeys(reader, "ExternalParameters", reference.GetExternalParameters());
				ReadKeys(reader, "ExternalClasses", reference.GetExternalClasses());

				// The Classes form holds full class definitions plus SlaveGroupsClasses, while the
				// identify forms hold only id-to-Guid maps. SlaveGroupsClassesIdentify shares the
				// identify branch, so a reference with no ClassesIdentify array still reads its
				// slave group keys, because ReadKeys returns when its array is absent. Any other
				// name, or no element at all, reads neither form.
				if (reader.IsElement)
				{
					switch (reader.GetNextName())
					{
						case "Classes":
							if (reader.ReadStartElement("Classes"))
							{
								ReadReferenceClassesInfo(reader, reference);
								reader.ReadEndElement();
							}

							ReadSlaveGroups(reader, "SlaveGroupsClasses", reference.GetSlaveGroupsClasses());
							break;
						case "ClassesIdentify":
						case "SlaveGroupsClassesIdentify":
							ReadKeys(reader, "ClassesIdentify", reference.GetClassesMap());
							ReadSlaveGroups(reader, "SlaveGroupsClassesIdentify", reference.GetSlaveGroupsClasses(), true);
							break;
					}
				}

				reader.ReadEndObject();
				_file.GetClasses().Add(reference);
			}

			reader.ReadEndArray();
		}

		/// <summary>
		/// Both class kinds share this method, and it has to run inside the start-object callback
		/// because every value here is an attribute. SystemType falls back to NotSystem and
		/// PropertiesDisplayType to ModalDialog. CanChange is kept as a string.
		/// </summary>
		private static void ReadClassAttributes(DataExchangeClassObject classObject, TextDataReader reader)
		{
			classObject.Name = reader.ReadStringAttribute("Name");
			classObject.Description = reader.ReadStringAttribute("Description");
			classObject.BaseClassId = reader.ReadIntAttribute("BaseClassId");
			classObject.GroupId = reader.ReadIntAttribute("GroupId");
			classObject.SystemType = reader.ReadAttribute("SystemType", SystemObjectType.NotSystem);
			classObject.PropertiesDisplayType = reader.ReadAttribute("PropertiesDisplayType", PropertiesDisplayType.ModalDialog);
			classObject.UniqueIndexId = reader.ReadIntAttribute("UniqueIndexId");
			classObject.SchemeId = reader.ReadIntAttribute("SchemeId");
			classObject.DefaultStageId = reader.ReadIntAttribute("DefaultStageId");
			classObject.LinkedClassId = reader.ReadIntAttribute("LinkedClassId");
			classObject.CanChange = reader.ReadStringAttribute("CanChange");
			classObject.CanCreateInRoot = reader.ReadBoolAttribute("CanCreateInRoot");
			classObject.UseBaseClassIcon = reader.ReadBoolAttribute("UseBaseClassIcon");
			classObject.Sealed = reader.ReadBoolAttribute("Sealed");
			classObject.Abstract = reader.ReadBoolAttribute("Abstract");
			classObject.CreateFromPrototype = reader.ReadBoolAttribute("CreateFromPrototype");
			classObject.SupportsSaveAndCreate = reader.ReadBoolAttribute("SupportsSaveAndCreate");
			classObject.SupportMultiAttachment = reader.ReadBoolAttribute("SupportMultiAttachment");
			classObject.InheritMasterObjectClasses = reader.ReadBoolAttribute("InheritMasterObjectClasses");
			classObject.Hidden = reader.ReadBoolAttribute("Hidden");
		}

		/// <summary>
		/// Called after the start object, this reads the child elements in a fixed order: key,
		/// icon, the parameter-group and child and master class Guid lists, signing data, the
		/// nullable change-command flag, swapped groups, Attributes and ObjectFormat.
		/// </summary>
		static void ReadClassElements(DataExchangeClassObject classObject, TextDataReader reader)
		{
			ReadKey(reader, classObject);

			classObject.Icon = reader.ReadBytesElement("Icon");
			ReadList(reader, "ParameterGroups", classObject.GetParameterGroups(), "guid");
			ReadList(reader, "ChildObjectClasses", classObject.GetChildObjectClasses(), "guid");
			ReadList(reader, "MasterObjectClasses", classObject.GetMasterObjectClasses(), "guid");
			classObject.SigningParametersData = reader.ReadStringElement("SigningParametersData");
			classObject.ShowChangeCommandInObjectProperties = reader.ReadNullableBoolElement("ShowChangeCommandInObjectProperties");
			ReadList(reader, "SwappedToSelfParameterGroups", classObject.GetSwappedToSelfParameterGroups(), "guid");
			classObject.Attributes = reader.ReadStringElement("Attributes");
			classObject.ObjectFormat = reader.ReadStringElement("ObjectFormat");
		}

		/// <summary>
		/// Serves both the top-level Classes element and every slave group in ReadSlaveGroups. The
		/// class list comes first, then the group settings, inside a ReferenceClassesInfo element.
		/// </summary>
		static void ReadReferenceClassesInfo(TextDataReader reader, DataExchangeClasses reference)
		{
			if (!reader.ReadStartElement("ReferenceClassesInfo"))
				return;

			ReadClasses(reader, reference);
			ReadGroupSettings(reader, reference);
			reader.ReadEndElement();
		}

		/// <summary>
		/// Loops while the current name is ClassObject or NomenclatureClassObject and dispatches on
		/// that name, so the two kinds may be mixed in any order. The first other name ends the
		/// loop and the array is closed.
		/// </summary>
		static void ReadClasses(TextDataReader reader, DataExchangeClasses reference)
		{
			if (!reader.ReadStartArray("Classes"))
				return;

			while (true)
			{
				string name = reader.GetName();

				if (name == "ClassObject")
					ReadClassObject(reader, reference);
				else if (name == "NomenclatureClassObject")
					ReadNomenclatureClassObject(reader, reference);
				else
					break;
			}

			reader.ReadEndArray();
		}

		private static void ReadClassObject(TextDataReader reader, DataExchangeClasses reference)
		{
			var classObject = new DataExchangeClassObject();

			reader.ReadStartObject("ClassObject", () =>
			{
				ReadClassAttributes(classObject, reader);
			});

			ReadClassElements(classObject, reader);

			reader.ReadEndObject();
			reference.GetClasses().Add(classObject);
		}

		/// <summary>
		/// The extra reference attributes are read in the same callback, after the shared ones.
		/// Rules come after the shared elements and before the object is closed, and each Rule
		/// object is closed only when it was opened.
		/// </summary>
		private static void ReadNomenclatureClassObject(TextDataReader reader, DataExchangeClasses reference)
		{
			var classObject = new DataExchangeNomenclatureClassObject();

			reader.ReadStartObject("NomenclatureClassObject", () =>
			{
				ReadClassAttributes(classObject, reader);
				classObject.ReferenceId = reader.ReadIntAttribute("ReferenceId");
				classObject.ReferenceClassId = reader.ReadIntAttribute("ReferenceClassId");
				classObject.LinkedInheritClasses = reader.ReadBoolAttribute("LinkedInheritClasses");
			});

			ReadClassElements(classObject, reader);

			if (reader.ReadStartArray("Rules"))
			{
				while (reader.IsObject("Rule"))
				{
					if (reader.ReadStartObject("Rule", () => ReadRule(reader, classObject)))
						reader.ReadEndObject();
				}

				reader.ReadEndArray();
			}

			reader.ReadEndObject();
			reference.GetClasses().Add(classObject);
		}

		/// <summary>
		/// Each rule pairs a reference parameter id with a nomenclature parameter id, both taken
		/// from attributes, and rules are appended in file order.
		/// </summary>
		private static void ReadRule(TextDataReader reader, DataExchangeNomenclatureClassObject classObject)
		{
			int referenceParameterId = reader.ReadIntAttribute("ReferenceParameterId");
			int nomenclatureParameterId = reader.ReadIntAttribute("NomenclatureParameterId");

			var rule = new DataExchangeNomenclatureRule(referenceParameterId, nomenclatureParameterId);
			classObject.Rules.Add(rule);
		}

		static void ReadGroupSettings(TextDataReader reader, DataExchangeClasses reference)
		{
			if (!reader.ReadStartArray("GroupSettings"))
				return;

			while (reader.IsObject("ClassGroupSettings"))
			{
				var groupSettings = ReadGroupSettings(reader);
				reference.GetGroupSettings().Add(groupSettings);
			}

			reader.ReadEndArray();
		}

		/// <summary>
		/// The settings Guid comes from the attribute named Id. The object is returned even when
		/// the start object fails, with default fields, and callers add it either way. Data is read
		/// only when the start succeeds.
		/// </summary>
		static DataExchangeClassGroupSettings ReadGroupSettings(TextDataReader reader)
		{
			var groupSettings = new DataExchangeClassGroupSettings();

			if (reader.ReadStartObject("ClassGroupSettings", () =>
			{
				groupSettings.Guid = reader.ReadGuidAttribute("Id");
				groupSettings.ClassId = reader.ReadIntAttribute("ClassId");
				groupSettings.GroupId = reader.ReadIntAttribute("GroupId");
			}))
			{
				groupSettings.Data = reader.ReadStringElement("Data");
				reader.ReadEndObject();
			}

			return groupSettings;
		}

		/// <summary>
		/// Each slave entry's header is read under the name ParameterGroup into a fresh
		/// DataExchangeClasses, and the loop runs while the reader is on an element. With onlyKeys,
		/// JSON keeps the keys in a named ClassesIdentify array, while in XML the GuidKey objects
		/// sit directly inside the group. Without onlyKeys, each entry gets full external keys and
		/// class info.
		/// </summary>
		void ReadSlaveGroups(TextDataReader reader, string name, List<DataExchangeClasses> slaveGroupsClasses, bool onlyKeys = false)
		{
			if (!reader.ReadStartArray(name))
				return;

			while (reader.IsElement)
			{
				var slaveReference = ReadReferenceHeader(reader, new DataExchangeClasses(_file), "ParameterGroup");

				if (onlyKeys)
				{
					if (reader.IsJson)
						ReadKeys(reader, "ClassesIdentify", slaveReference.GetClassesMap());
					else
						ReadKeys(reader, slaveReference.GetClassesMap());
				}
				else
				{
					ReadExternalObjects(reader, slaveReference);
					ReadReferenceClassesInfo(reader, slaveReference);
				}

				reader.ReadEndObject();
				slaveGroupsClasses.Add(slaveReference);
			}

			reader.ReadEndArray();
		}

		#endregion

		#region Header

		/// <summary>
		/// The root element name defaults to SelroLiaDOCsDataExchangeFile. WorkMixDataExchangeFile
		/// is also accepted.
		/// </summary>
		void ReadHeader(TextDataReader reader)
		{
			// After the document start, Product, ProductVersion and SchemaVersion are required
			// elements read in this order, while the root element stays open for the rest of Read.
			// Any root name other than the accepted alternative is read as the default name.
			reader.ReadStartDocument();

			string productElement = "SelroLiaDOCsDataExchangeFile";

			if (reader.IsElement && reader.GetNextName() == "WorkMixDataExchangeFile")
			{
				productElement = reader.GetNextName();
			}

			reader.ReadStartElement(productElement);
			reader.ReadStartElement("Product");
			_file.Product = reader.ReadStringValue();
			reader.ReadEndElement();
			reader.ReadStartElement("ProductVersion");

			// A version string that does not parse leaves ProductVersion as it was instead of
			// throwing. For example, 2.5.1 gives Version 2.5.1, and abc leaves it unset.
			if (Version.TryParse(reader.ReadStringValue(), out var productVersion))
				_file.ProductVersion = productVersion;
			reader.ReadEndElement();
			reader.ReadStartElement("SchemaVersion");
			_file.SchemaVersion = reader.ReadIntValue();
			reader.ReadEndElement();

			// Mode is optional and is read only when the next element is named Mode. Normal is the
			// fallback for that element.
			if (reader.IsElement && reader.GetNextName() == "Mode")
			{
				_file.Mode = reader.ReadElement("Mode", ExportMode.Normal);
			}
		}

		#endregion

		#region LinkedParameterGroups

		/// <summary>
		/// These keys go into the same parameter group dictionary that ReadAccesses fills later in
		/// the file.
		/// </summary>
		void ReadLinkedParameterGroups(TextDataReader reader)
		{
			ReadKeys(reader, "LinkedParameterGroups", _file.GetParameterGroups());
		}

		#endregion

		#region ReferenceHeader

		/// <summary>
		/// The method is generic, so each section passes its own subclass and gets it back typed.
		/// It reads the Caption attribute, then the Description and UniqueIdentifier elements, and
		/// returns with the object still open. The caller reads the body and calls ReadEndObject.
		/// The result of the start read is not checked.
		/// </summary>
		static T ReadReferenceHeader<T>(TextDataReader reader, T reference, string name = "Reference") where T : DataExchangeReferenceHeader
		{
			reader.ReadStartObject(name, () =>
			{
				reference.Caption = reader.ReadStringAttribute("Caption");
			});

			reader.ReadStartElement("Description");
			reference.Description = reader.ReadStringValue();
			reader.ReadEndElement();
			reader.ReadStartElement("UniqueIdentifier");
			reference.Guid = reader.ReadGuidValue();
			reader.ReadEndElement();
			return reference;
		}

		/// <summary>
		/// Reads three optional key arrays in this fixed order; a missing one leaves its dictionary
		/// unchanged.
		/// </summary>
		static void ReadExternalObjects(TextDataReader reader, DataExchangeExternalObjects reference)
		{
			ReadKeys(reader, "ExternalLinkedGroups", reference.GetExternalLinkedGroups());
			ReadKeys(reader, "ExternalLinkedParameters", reference.GetExternalLinkedParameters());
			ReadKeys(reader, "ExternalLinkedClasses", reference.GetExternalLinkedClasses());
		}

		#endregion

		#region Read Keys

		/// <summary>
		/// A missing array leaves the dictionary untouched.
		/// </summary>
		static void ReadKeys(TextDataReader reader, string name, Dictionary<int, Guid> keys)
		{
			if (!reader.ReadStartArray(name))
				return;

			ReadKeys(reader, keys);
			reader.ReadEndArray();
		}

		/// <summary>
		/// Reads GuidKey objects while the reader is on an element. Keys are stored through the
		/// indexer, so a repeated id overwrites the earlier one: 3 to A followed by 3 to B leaves 3
		/// to B. Each object is closed only when it was opened.
		/// </summary>
		static void ReadKeys(TextDataReader reader, Dictionary<int, Guid> keys)
		{
			while (reader.IsElement)
			{
				if (reader.ReadStartObject("GuidKey", () => ReadKey(reader, keys)))
					reader.ReadEndObject();
			}
		}

		private static void ReadKey(TextDataReader reader, Dictionary<int, Guid> keys)
		{
			int id = reader.ReadIntAttribute("Id");
			Guid guid = reader.ReadGuidAttribute("Guid");

			keys[id] = guid;
		}

		/// <summary>
		/// Items are appended in order and duplicates are kept. itemName must match the item name
		/// the exporter wrote, so callers pass id, guid or Guid where it differs from the default.
		/// </summary>
		static void ReadList(TextDataReader reader, string name, List<int> list, string itemName = "int")
		{
			if (!reader.ReadStartArray(name))
				return;

			while (reader.IsElement)
			{
				list.Add(reader.ReadIntElement(itemName));
			}

			reader.ReadEndArray();
		}

		/// <summary>
		/// The overload is picked by the list's element type; this one reads Guid items and
		/// defaults the item name to guid.
		/// </summary>
		static void ReadList(TextDataReader reader, string name, List<Guid> list, string itemName = "guid")
		{
			if (!reader.ReadStartArray(name))
				return;

			while (reader.IsElement)
			{
				list.Add(reader.ReadGuidElement(itemName));
			}

			reader.ReadEndArray();
		}

		/// <summary>
		/// Reads the Key child object, whose Id and Guid attributes set the key object, and closes
		/// it only when it was opened.
		/// </summary>
		static void ReadKey(TextDataReader reader, DataExchangeKeyObject keyObject)
		{
			if (reader.ReadStartObject("Key", () => ReadKeyCore(reader, keyObject)))
				reader.ReadEndObject();
		}

		private static void ReadKeyCore(TextDataReader reader, DataExchangeKeyObject keyObject)
		{
			keyObject.Id = reader.ReadIntAttribute("Id");
			keyObject.Guid = reader.ReadGuidAttribute("Guid");
		}

		/// <summary>
		/// The readers below fill the four id and Guid pairs of a reference link from the child
		/// objects Key, ParameterKey, GroupKey and ClassKey. Each is optional, and callers read
		/// them in that order.
		/// </summary>
		static void ReadExtendedKey(TextDataReader reader, DataExchangeExtendedParameterReferenceLink keyObject)
		{
			if (reader.ReadStartObject("Key", () => ReadExtendedKeyCore(reader, keyObject)))
				reader.ReadEndObject();
		}

		private static void ReadExtendedKeyCore(TextDataReader reader, DataExchangeExtendedParameterReferenceLink keyObject)
		{
			keyObject.Id = reader.ReadIntAttribute("Id");
			keyObject.Guid = reader.ReadGuidAttribute("Guid");
		}

		static void ReadParameterKey(TextDataReader reader, DataExchangeExtendedParameterReferenceLink keyObject)
		{
			if (reader.ReadStartObject("ParameterKey", () => ReadParameterKeyCore(reader, keyObject)))
				reader.ReadEndObject();
		}

		private static void ReadParameterKeyCore(TextDataReader reader, DataExchangeExtendedParameterReferenceLink keyObject)
		{
			keyObject.ParameterId = reader.ReadIntAttribute("Id");
			keyObject.ParameterGuid = reader.ReadGuidAttribute("Guid");
		}

		static void ReadGroupKey(TextDataReader reader, DataExchangeExtendedParameterReferenceLink keyObject)
		{
			if (reader.ReadStartObject("GroupKey", () => ReadGroupKeyCore(reader, keyObject)))
				reader.ReadEndObject();
		}

		private static void ReadGroupKeyCore(TextDataReader reader, DataExchangeExtendedParameterReferenceLink keyObject)
		{
			keyObject.GroupId = reader.ReadIntAttribute("Id");
			keyObject.GroupGuid = reader.ReadGuidAttribute("Guid");
		}

		static void ReadClassKey(TextDataReader reader, DataExchangeExtendedParameterReferenceLink keyObject)
		{
			if (reader.ReadStartObject("ClassKey", () => ReadClassKeyCore(reader, keyObject)))
				reader.ReadEndObject();
		}

		private static void ReadClassKeyCore(TextDataReader reader, DataExchangeExtendedParameterReferenceLink keyObject)
		{
			keyObject.ClassId = reader.ReadIntAttribute("Id");
			keyObject.ClassGuid = reader.ReadGuidAttribute("Guid");
		}

		/// <summary>
		/// This overload reads MasterAttributeKey into the master attribute fields of an aliased
		/// parameter. It shares its name with the link overload, so the argument type decides which
		/// one runs.
		/// </summary>
		static void ReadParameterKey(TextDataReader reader, DataExchangeAliasedParameterInfo keyObject)
		{
			if (reader.ReadStartObject("MasterAttributeKey", () => ReadParameterKeyCore(reader, keyObject)))
				reader.ReadEndObject();
		}

		private static void ReadParameterKeyCore(TextDataReader reader, DataExchangeAliasedParameterInfo keyObject)
		{
			keyObject.MasterAttributeId = reader.ReadIntAttribute("Id");
			keyObject.MasterAttributeGuid = reader.ReadGuidAttribute("Guid");
		}
		#endregion

		#region Read Dialogs

		/// <summary>
		/// Turns the element's text into bytes through a StreamWriter, whose default encoding is
		/// UTF-8 without a byte order mark. Flush is needed before ToArray because the writer
		/// buffers. A null or empty value leaves the property untouched. value.Length is only the
		/// starting capacity.
		/// </summary>
		private static void ReadOuterElement(TextDataReader reader, string name, Action<byte[]> setProperty)
		{
			string value = reader.ReadStringElement(name);

			if (string.IsNullOrEmpty(value))
				return;

			using (var stream = new MemoryStream(value.Length))
			using (var writer = new StreamWriter(stream))
			{
				writer.Write(value);
				writer.Flush();
				setProperty(stream.ToArray());
			}
		}

		void ReadDialogData(TextDataReader reader)
		{
			if (!reader.ReadStartArray("ReferenceDialogs"))
				return;

			while (reader.IsObject("Reference"))
			{
				ReadReferenceDialogs(reader);
			}

			reader.ReadEndArray();
		}


		/// <summary>
		/// After the header, Dialogs elements may repeat, and the DialogData entries of every one
		/// of them go to the same reference.
		/// </summary>
		void ReadReferenceDialogs(TextDataReader reader)
		{
			_token.ThrowIfCancellationRequested();
			var reference = ReadReferenceHeader(reader, new DataExchangeReferenceDialogs(_file), "Reference");
			ReadExternalObjects(reader, reference);

			while (reader.IsObject("Dialogs"))
			{
				if (reader.ReadStartElement("Dialogs"))
				{
					while (reader.IsObject("DialogData"))
					{
						ReadReferenceDialogData(reader, reference);
					}

					reader.ReadEndElement();
				}
			}

			reader.ReadEndObject();
			_file.GetReferenceDialogs().Add(reference);
		}

		/// <summary>
		/// The DialogData is added to the reference before its contents are read. Its Dialogs and
		/// Pages arrays are siblings, so pages are not nested in dialogs; dialog groups refer to
		/// them through their DialogPages id lists.
		/// </summary>
		static void ReadReferenceDialogData(TextDataReader reader, DataExchangeReferenceDialogs reference)
		{
			if (!reader.ReadStartElement("DialogData"))
				return;

			var dialogData = new DataExchangeDialogData();
			reference.GetDialogData().Add(dialogData);

			if (reader.ReadStartArray("Dialogs"))
			{
				while (reader.IsObject("Dialog"))
				{
					ReadDialog(reader, dialogData);
				}

				reader.ReadEndArray();
			}

			if (reader.ReadStartArray("Pages"))
			{
				while (reader.IsObject("DialogPage"))
				{
					ReadDialogPage(reader, dialogData);
				}

				reader.ReadEndArray();
			}

			reader.ReadEndElement();
		}

		/// <summary>
		/// The dialog is in the list before the start check. IsWeb is true only when the Type
		/// attribute equals Web exactly. Groups are read by the overload that takes a dialog, and
		/// LinkDialogs is a Guid list.
		/// </summary>
		static void ReadDialog(TextDataReader reader, DataExchangeDialogData dialogData)
		{
			var dialog = new DataExchangeDialog();
			dialogData.GetDialogs().Add(dialog);

			if (!reader.ReadStartObject("Dialog", () =>
			{
				dialog.Name = reader.ReadStringAttribute("Name");
				dialog.Comment = reader.ReadStringAttribute("Comment");
				dialog.GroupId = reader.ReadIntAttribute("GroupId");
				dialog.ClassId = reader.ReadIntAttribute("ClassId");
				dialog.Dockable = reader.ReadBoolAttribute("Dockable");
				dialog.EditObjectListInPropertyPanel = reader.ReadBoolAttribute("EditObjectListInPropertyPanel");
				dialog.IsWeb = reader.ReadStringAttribute("Type") == "Web";
			}))
			{
				return;
			}

			ReadKey(reader, dialog);

			if (reader.ReadStartArray("Groups"))
			{
				while (reader.IsObject("DialogGroup"))
				{
					ReadDialog(reader, dialog);
				}

				reader.ReadEndArray();
			}

			ReadList(reader, "LinkDialogs", dialog.GetLinkDialogs(), "guid");

			reader.ReadEndObject();
		}

		/// <summary>
		/// Shares its name with the dialog reader; the second parameter's type picks this overload.
		/// DialogPages is an int list whose items carry the default name int.
		/// </summary>
		static void ReadDialog(TextDataReader reader, DataExchangeDialog dialog)
		{
			var dialogGroup = new DataExchangeDialogGroup();
			dialog.GetGroups().Add(dialogGroup);

			if (!reader.ReadStartObject("DialogGroup", () =>
			{
				dialogGroup.Name = reader.ReadStringAttribute("Name");
				dialogGroup.Comment = reader.ReadStringAttribute("Comment");
				dialogGroup.DialogId = reader.ReadIntAttribute("DialogId");
				dialogGroup.GeneratedForGroupId = reader.ReadIntAttribute("GeneratedForGroupId");
			}))
			{
				return;
			}

			ReadKey(reader, dialogGroup);
			dialogGroup.Icon = reader.ReadBytesElement("Icon");
			ReadList(reader, "DialogPages", dialogGroup.GetDialogPages());

			reader.ReadEndObject();
		}

		/// <summary>
		/// Fallbacks for missing attributes are: Type User, UsedInClient Default, AccessType
		/// DeniedForPageUsers and ConfigurationUseType DeniedForConfigurationList. The web flag
		/// here comes from DialogType, not Type. The Filter element goes to FilterData, Data is
		/// turned into bytes through ReadOuterElement, and XmlData stays a string.
		/// </summary>
		static void ReadDialogPage(TextDataReader reader, DataExchangeDialogData dialogData)
		{
			var dialogPage = new DataExchangeDialogPage();
			dialogData.GetPages().Add(dialogPage);

			if (!reader.ReadStartObject("DialogPage", () =>
			{
				dialogPage.Name = reader.ReadStringAttribute("Name");
				dialogPage.Comment = reader.ReadStringAttribute("Comment");
				dialogPage.GroupId = reader.ReadIntAttribute("GroupId");
				dialogPage.ClassId = reader.ReadIntAttribute("ClassId");
				dialogPage.Type = reader.ReadAttribute("Type", DialogPageType.User);
				dialogPage.Assembly = reader.ReadStringAttribute("Assembly");
				dialogPage.ClassName = reader.ReadStringAttribute("ClassName");
				dialogPage.UsedInPanel = reader.ReadBoolAttribute("UsedInPanel");
				dialogPage.UsedInDialog = reader.ReadBoolAttribute("UsedInDialog");
				dialogPage.Hidden = reader.ReadBoolAttribute("Hidden");
				dialogPage.UsedInClient = reader.ReadAttribute("UsedInClient", DialogPageClient.Default);
				dialogPage.GeneratedForGroupId = reader.ReadIntAttribute("GeneratedForGroupId");
				dialogPage.IsWeb = reader.ReadStringAttribute("DialogType") == "Web";
				dialogPage.AccessType = reader.ReadAttribute("AccessType", DialogPageAccessType.DeniedForPageUsers);
				dialogPage.ConfigurationUseType = reader.ReadAttribute("ConfigurationUseType", ConfigurationUseType.DeniedForConfigurationList);
			}))
			{
				return;
			}

			ReadKey(reader, dialogPage);
			dialogPage.Icon = reader.ReadBytesElement("Icon");
			ReadList(reader, "Users", dialogPage.GetUsers(), "guid");
			ReadList(reader, "Configurations", dialogPage.GetConfigurations(), "guid");
			dialogPage.FilterData = reader.ReadStringElement("Filter");
			ReadOuterElement(reader, "Data", value => dialogPage.Data = value);
			dialogPage.XmlData = reader.ReadStringElement("XmlData");

			reader.ReadEndObject();
		}

		#endregion

		#region Read ExternalLinkedObjects

		void ReadExternalLinkedObjects(TextDataReader reader)
		{
			if (!reader.ReadStartArray("ExternalLinkedObjects"))
				return;

			while (reader.IsObject("Reference"))
			{
				ReadReferenceExternalLinkedObjects(reader);
			}

			reader.ReadEndArray();
		}

		/// <summary>
		/// Each LinkKey object inside the Objects element gives one external linked object, built
		/// from its Id, Guid and Path attributes. The reference is added after its object is
		/// closed.
		/// </summary>
		void ReadReferenceExternalLinkedObjects(TextDataReader reader)
		{
			_token.ThrowIfCancellationRequested();
			var reference = ReadReferenceHeader(reader, new DataExchangeExternalLinkedObjects(_file), "Reference");

			if (reader.ReadStartElement("Objects"))
			{
				while (reader.IsObject("LinkKey"))
				{
					if (reader.ReadStartObject("LinkKey", () => ReadExternalLinkedObject(reader, reference)))
						reader.ReadEndObject();
				}

				reader.ReadEndElement();
			}

			reader.ReadEndObject();
			_file.GetExternalLinkedObjects().Add(reference);
		}

		private static void ReadExternalLinkedObject(TextDataReader reader, DataExchangeExternalLinkedObjects reference)
		{
			int objectId = reader.ReadIntAttribute("Id");
			Guid linkGuid = reader.ReadGuidAttribute("Guid");
			string path = reader.ReadStringAttribute("Path");

			var link = new DataExchangeExternalLinkedObject(objectId, linkGuid, path);
			reference.GetObjects().Add(link);
		}

		#endregion

		#region Read ObjectData

		/// <summary>
		/// Builds a map from group id to object ids, with one GroupLinks object per group.
		/// Dictionary.Add throws ArgumentException when a GroupId repeats within one object.
		/// </summary>
		private static void ReadLinks(Dictionary<int, List<int>> links, TextDataReader reader)
		{
			if (!reader.ReadStartArray("Links"))
				return;

			while (reader.IsElement)
			{
				ReadGroupLinkIds(links, reader);
			}

			reader.ReadEndArray();
		}

		private static void ReadGroupLinkIds(Dictionary<int, List<int>> links, TextDataReader reader)
		{
			var ids = new List<int>();

			if (!reader.ReadStartObject("GroupLinks", () =>
			{
				// The list is registered inside the callback, before its ids are read, and is
				// filled afterwards through the same reference.
				int groupId = reader.ReadIntAttribute("GroupId");
				links.Add(groupId, ids);
			}))
			{
				return;
			}

			if (reader.ReadStartArray("Objects"))
			{
				while (reader.IsElement)
				{
					ReadLinkId(ids, reader);
				}

				reader.ReadEndArray();
			}

			reader.ReadEndObject();
		}

		private static void ReadLinkId(List<int> ids, TextDataReader reader)
		{
			// The object opened here is closed only when cursor is true, and the id is read either
			// way.
			bool cursor = reader.ReadForcedStartObject("int");
			int link = reader.ReadIntOuterValue();

			if (cursor)
				reader.ReadEndObject();

			ids.Add(link);
		}

		private static void ReadAnyReferenceLinks(Dictionary<int, Dictionary<int, List<int>>> links, TextDataReader reader)
		{
			if (!reader.ReadStartArray("AnyReferenceLinks"))
				return;

			while (reader.IsElement)
			{
				ReadAnyReferenceLinkIds(links, reader);
			}

			reader.ReadEndArray();
		}

		/// <summary>
		/// Links are grouped on two levels: by the GroupId of the outer GroupLinks object, and then
		/// by each link's own GroupId. A repeated outer GroupId throws from Dictionary.Add.
		/// </summary>
		private static void ReadAnyReferenceLinkIds(Dictionary<int, Dictionary<int, List<int>>> links, TextDataReader reader)
		{
			var referenceIds = new Dictionary<int, List<int>>();

			if (!reader.ReadStartObject("GroupLinks", () =>
			{
				int groupId = reader.ReadIntAttribute("GroupId");
				links.Add(groupId, referenceIds);
			}))
			{
				return;
			}

			if (reader.ReadStartArray("Objects"))
			{
				while (reader.IsElement)
				{
					ReadAnyReferenceLinkId(referenceIds, reader);
				}

				reader.ReadEndArray();
			}

			reader.ReadEndObject();
		}

		private static void ReadAnyReferenceLinkId(Dictionary<int, List<int>> referenceIds, TextDataReader reader)
		{
			int groupId = 0;
			// groupId stays 0 unless the callback sets it. Repeated inner group ids append to one
			// list: links with GroupId 7, 7 and 9 carrying 11, 12 and 13 give 7 to [11, 12] and 9
			// to [13].
			bool cursor = reader.ReadForcedStartObject("link", () => groupId = reader.ReadIntAttribute("GroupId"));
			int link = reader.ReadIntOuterValue();

			if (cursor)
				reader.ReadEndObject();

			if (!referenceIds.TryGetValue(groupId, out var links))
				referenceIds.Add(groupId, links = new List<int>());
			links.Add(link);
		}

		/// <summary>
		/// References are merged by Guid. When two Reference entries share a Guid, the objects and
		/// hierarchy links of the second are appended to the first, and the newly read header
		/// object is dropped along with its Caption and Description.
		/// </summary>
		void ReadObjectData(TextDataReader reader)
		{
			if (!reader.ReadStartArray("ReferenceObjects"))
				return;

			while (reader.IsObject("Reference"))
			{
				_token.ThrowIfCancellationRequested();
				var reference = ReadReferenceHeader(reader, new DataExchangeObjects(_file), "Reference");
				var findReference = _file.GetObjects().FirstOrDefault(r => r.Guid == reference.Guid);

				if (findReference != null)
				{
					reference = findReference;
				}
				else
				{
					_file.GetObjects().Add(reference);
				}

				if (reader.ReadStartArray("Objects"))
				{
					while (reader.IsElement)
					{
						reference.GetObjects().Add(ReadObject(reader));
					}

					reader.ReadEndArray();
				}

				if (reader.ReadStartArray("Links"))
				{
					while (reader.IsElement)
					{
						reference.GetHierarchyLinks().Add(ReadHierarchyLink(reader));
					}

					reader.ReadEndArray();
				}

				reader.ReadEndObject();
			}

			reader.ReadEndArray();
		}

		/// <summary>
		/// The parts are read in a fixed order: attributes inside the callback, key, signatures,
		/// the parameter and link body, linked objects and the instance path.
		/// </summary>
		private static DataExchangeObject ReadObject(TextDataReader reader)
		{
			var obj = new DataExchangeObject();

			if (!reader.ReadStartObject("ReferenceObject", () => ReadObject(reader, obj)))
			{
				// When the start fails, the method returns empty read-only maps instead of null.
				obj.Links = new ReadOnlyDictionary<int, ReadOnlyCollection<int>>(new Dictionary<int, ReadOnlyCollection<int>>());
				obj.AnyReferenceLinks = new ReadOnlyDictionary<int, ReadOnlyDictionary<int, ReadOnlyCollection<int>>>(new Dictionary<int, ReadOnlyDictionary<int, ReadOnlyCollection<int>>>());
				return obj;
			}

			ReadKey(reader, obj);

			var parameters = obj.GetParameters();
			// ObjectId and Guid come from the key read after the callback, so they follow the
			// parameters built from attributes.
			ReadParameter(parameters, SystemParameterType.ObjectId, obj.Id);
			ReadParameter(parameters, SystemParameterType.Guid, obj.Guid);

			ReadSignatures(obj, reader);
			ReadBodyObject(reader, obj);
			ReadLinkedObjects(obj, reader);
			ReadInstanceObjectHierarchyLinksPath(obj, reader);

			reader.ReadEndObject();

			return obj;
		}

		/// <summary>
		/// Every listed attribute adds one parameter unconditionally, so each object gets the full
		/// set of system parameters in this order. Their ids are negated by the ReadParameter
		/// overloads. GroupId, SystemType, IsPrototype and ApplicabilityConditions are stored on
		/// the object instead.
		/// </summary>
		private static void ReadObject(TextDataReader reader, DataExchangeObject obj)
		{
			var parameters = obj.GetParameters();
			obj.GroupId = reader.ReadIntAttribute("GroupId");
			ReadParameter(parameters, SystemParameterType.Class, reader.ReadIntAttribute("ClassId"));
			ReadParameter(parameters, SystemParameterType.Parent, reader.ReadIntAttribute("ParentId"));
			obj.SystemType = reader.ReadAttribute("SystemType", SystemObjectType.NotSystem);
			ReadParameter(parameters, SystemParameterType.Version, reader.ReadIntAttribute("Version"));
			ReadParameter(parameters, SystemFields.SourceVersion, reader.ReadIntAttribute("SourceVersion"));
			ReadParameter(parameters, SystemParameterType.Author, reader.ReadIntAttribute("AuthorId"));
			ReadParameter(parameters, SystemParameterType.Order, reader.ReadIntAttribute("Order"));
			ReadParameter(parameters, SystemParameterType.CreationDate, reader.ReadDateTimeAttribute("CreationDate"));
			ReadParameter(parameters, SystemParameterType.Editor, reader.ReadIntAttribute("EditorId"));
			ReadParameter(parameters, SystemParameterType.EditDate, reader.ReadDateTimeAttribute("EditDate"));
			ReadParameter(parameters, SystemParameterType.Stage, reader.ReadIntAttribute("StageId"));
			obj.IsPrototype = reader.ReadBoolAttribute("IsPrototype");
			ReadParameter(parameters, SystemParameterType.LogicalObjectGuid, reader.ReadGuidAttribute("LogicalObjectGuid"));
			ReadParameter(parameters, SystemParameterType.RevisionName, reader.ReadStringAttribute("RevisionName"));
			ReadParameter(parameters, SystemParameterType.Owner, reader.ReadIntAttribute("OwnerId"));
			ReadParameter(parameters, SystemParameterType.AccessLevel, reader.ReadIntAttribute("AccessLevel"));
			ReadParameter(parameters, SystemParameterType.LastRevisionName, reader.ReadStringAttribute("LastRevisionName"));
			obj.ApplicabilityConditions = reader.ReadStringAttribute("ApplicabilityConditions");
			ReadParameter(parameters, SystemParameterType.OnBehalfOf, reader.ReadIntAttribute("OnBehalfOf"));
			ReadParameter(parameters, SystemParameterType.CredentialId, reader.ReadIntAttribute("CredentialId"));
			ReadParameter(parameters, SystemParameterType.StartDate, reader.ReadNullableDateTimeAttribute("StartDate"));
			ReadParameter(parameters, SystemParameterType.EndDate, reader.ReadNullableDateTimeAttribute("EndDate"));
			ReadParameter(parameters, SystemParameterType.SourceRevisionName, reader.ReadIntAttribute("SourceRevisionName"));
			ReadParameter(parameters, SystemParameterType.DesignContextId, reader.ReadIntAttribute("DesignContextId"));
			ReadParameter(parameters, SystemParameterType.OriginalId, reader.ReadIntAttribute("OriginalId"));
			ReadParameter(parameters, SystemParameterType.ConflictWithOriginal, reader.ReadIntAttribute("ConflictWithOriginal"));
			ReadParameter(parameters, SystemParameterType.StageEditDate, reader.ReadDateTimeAttribute("StageEditDate"));
			ReadParameter(parameters, SystemParameterType.StructureTypeId, reader.ReadIntAttribute("StructureTypeId"));
			ReadParameter(parameters, SystemParameterType.InstanceGroupGuid, reader.ReadGuidAttribute("InstanceGroupGuid"));
			ReadParameter(parameters, SystemParameterType.InstanceSequenceNumbers, reader.ReadGuidAttribute("InstanceSequenceNumbers"));
			ReadParameter(parameters, SystemParameterType.IsStandaloneProduct, reader.ReadIntAttribute("IsStandaloneProduct"));
			ReadParameter(parameters, SystemParameterType.InstanceMappingType, reader.ReadGuidAttribute("InstanceMappingType"));
		}

		/// <summary>
		/// A signature is added even when its start object fails, and then only its default fields
		/// are set. DigitalSignature and SignedParameters are read only when the object opened.
		/// </summary>
		private static void ReadSignatures(DataExchangeObject obj, TextDataReader reader)
		{
			if (!reader.ReadStartArray("Signatures"))
				return;

			while (reader.IsElement)
			{
				var signature = new DataExchangeSignature();

				if (reader.ReadStartObject("Signature", () =>
				{
					signature.Key = reader.ReadIntAttribute("Key");
					signature.TypeId = reader.ReadIntAttribute("TypeId");
					signature.Date = reader.ReadDateTimeAttribute("Date");
					signature.UserId = reader.ReadIntAttribute("UserId");
					signature.State = reader.ReadAttribute("State", SignatureState.AddedOnly);
					signature.Resolution = reader.ReadStringAttribute("Resolution");
					signature.Actual = reader.ReadBoolAttribute("Actual");
					signature.OnBehalfOf = reader.ReadIntAttribute("OnBehalfOf");
					signature.CredentialId = reader.ReadIntAttribute("CredentialId");
				}))
				{
					signature.DigitalSignature = reader.ReadBytesElement("DigitalSignature");
					signature.SignedParameters = reader.ReadStringElement("SignedParameters");
					reader.ReadEndObject();
				}

				obj.GetSignatures().Add(signature);
			}

			reader.ReadEndArray();
		}

		/// <summary>
		/// Linked objects are grouped by the GroupId attribute, which stays 0 when unset. A
		/// repeated group id throws from Dictionary.Add. Objects are read through ReadObject, so
		/// they can nest to any depth. LinkedObjects is set only when the array is present.
		/// </summary>
		private static void ReadLinkedObjects(DataExchangeObject obj, TextDataReader reader)
		{
			if (!reader.ReadStartArray("LinkedObjects"))
				return;

			var linkedObjects = new Dictionary<int, List<DataExchangeObject>>();

			while (reader.IsElement)
			{
				int groupId = 0;

				bool cursor = reader.ReadStartObject("GroupObjects", () => groupId = reader.ReadIntAttribute("GroupId"));
				var objects = new List<DataExchangeObject>();
				linkedObjects.Add(groupId, objects);

				if (cursor)
				{
					if (reader.ReadStartArray("Objects"))
					{
						while (reader.IsElement)
						{
							objects.Add(ReadObject(reader));
						}

						reader.ReadEndArray();
					}

					reader.ReadEndObject();
				}
			}

			reader.ReadEndArray();
			obj.LinkedObjects = new ReadOnlyDictionary<int, ReadOnlyCollection<DataExchangeObject>>(linkedObjects.ToDictionary(p => p.Key, p => p.Value.AsReadOnly()));
		}

		/// <summary>
		/// When the start fails, the method returns empty read-only maps. Otherwise the parameters
		/// and links are read the same way as for objects, followed by structure types.
		/// </summary>
		private static DataExchangeHierarchyLink ReadHierarchyLink(TextDataReader reader)
		{
			var obj = new DataExchangeHierarchyLink();

			if (!reader.ReadStartObject("Link", () => ReadHierarchyLink(reader, obj)))
			{
				obj.Links = new ReadOnlyDictionary<int, ReadOnlyCollection<int>>(new Dictionary<int, ReadOnlyCollection<int>>());
				obj.AnyReferenceLinks = new ReadOnlyDictionary<int, ReadOnlyDictionary<int, ReadOnlyCollection<int>>>(new Dictionary<int, ReadOnlyDictionary<int, ReadOnlyCollection<int>>>());
				return obj;
			}

			ReadBodyObject(reader, obj);
			ReadStructureTypes(obj, reader);

			reader.ReadEndObject();

			return obj;
		}

		/// <summary>
		/// Some attribute names differ from the parameter they fill: IsMain fills IsPrimary,
		/// SubstitutedLinkId fills OriginalId, ConflictWithSubstitutedLink fills
		/// ConflictWithOriginal, and ObjectId fills ChildId.
		/// </summary>
		private static void ReadHierarchyLink(TextDataReader reader, DataExchangeHierarchyLink obj)
		{
			var parameters = obj.GetParameters();
			obj.Id = reader.ReadIntAttribute("Id");
			obj.Guid = reader.ReadGuidAttribute("Guid");
			obj.ParentId = reader.ReadIntAttribute("ParentId");
			obj.ChildId = reader.ReadIntAttribute("ObjectId");
			ReadParameter(parameters, SystemParameterType.HierarchyLinkId, obj.Id);
			ReadParameter(parameters, SystemParameterType.Guid, obj.Guid);
			ReadParameter(parameters, SystemParameterType.IsPrimary, reader.ReadIntAttribute("IsMain"));
			ReadParameter(parameters, SystemParameterType.Version, reader.ReadIntAttribute("Version"));
			ReadParameter(parameters, SystemFields.ProductStructure, reader.ReadIntAttribute("ProductStructure"));
			ReadParameter(parameters, SystemFields.s_InsertedStructureID, reader.ReadIntAttribute("InsertedProductStructure"));
			ReadParameter(parameters, SystemParameterType.Author, reader.ReadIntAttribute("AuthorId"));
			ReadParameter(parameters, SystemParameterType.CreationDate, reader.ReadDateTimeAttribute("CreationDate"));
			ReadParameter(parameters, SystemParameterType.Editor, reader.ReadIntAttribute("EditorId"));
			ReadParameter(parameters, SystemParameterType.EditDate, reader.ReadDateTimeAttribute("EditDate"));
			ReadParameter(parameters, SystemParameterType.StartDate, reader.ReadNullableDateTimeAttribute("StartDate"));
			ReadParameter(parameters, SystemParameterType.EndDate, reader.ReadNullableDateTimeAttribute("EndDate"));
			ReadParameter(parameters, SystemParameterType.DesignContextId, reader.ReadIntAttribute("DesignContextId"));
			ReadParameter(parameters, SystemParameterType.OriginalId, reader.ReadIntAttribute("SubstitutedLinkId"));
			ReadParameter(parameters, SystemParameterType.DeletedInDesignContext, reader.ReadBoolAttribute("DeletedInDesignContext"));
			ReadParameter(parameters, SystemParameterType.ConflictWithOriginal, reader.ReadIntAttribute("ConflictWithSubstitutedLink"));
			ReadParameter(parameters, SystemParameterType.AutoSelectRevision, reader.ReadBoolAttribute("AutoSelectRevision"));
			ReadParameter(parameters, SystemParameterType.StructureTypeId, reader.ReadIntAttribute("StructureTypeId"));
			ReadParameter(parameters, SystemParameterType.LogicalObjectGuid, reader.ReadGuidAttribute("LogicalObjectGuid"));
		}

		/// <summary>
		/// Reads Parameters, Links and AnyReferenceLinks in this order and wraps them read-only.
		/// Links and AnyReferenceLinks are always assigned and are empty when their arrays are
		/// absent.
		/// </summary>
		private static void ReadBodyObject(TextDataReader reader, DataExchangeDesktopObject obj)
		{
			ReadParameters(obj.GetParameters(), reader);

			var links = new Dictionary<int, List<int>>();
			ReadLinks(links, reader);
			obj.Links = new ReadOnlyDictionary<int, ReadOnlyCollection<int>>(links.ToDictionary(p => p.Key, p => p.Value.AsReadOnly()));

			var anyReferenceLinks = new Dictionary<int, Dictionary<int, List<int>>>();
			ReadAnyReferenceLinks(anyReferenceLinks, reader);
			obj.AnyReferenceLinks = new ReadOnlyDictionary<int, ReadOnlyDictionary<int, ReadOnlyCollection<int>>>(
				anyReferenceLinks.ToDictionary(p => p.Key, p => new ReadOnlyDictionary<int, ReadOnlyCollection<int>>
				(p.Value.ToDictionary(pr => pr.Key, pr => pr.Value.AsReadOnly()))));
		}

		private static void ReadStructureTypes(DataExchangeHierarchyLink obj, TextDataReader reader)
		{
			if (!reader.ReadStartArray("StructureTypes"))
				return;

			while (reader.IsElement)
			{
				bool cursor = reader.ReadForcedStartObject("StructureId");
				int structureId = reader.ReadIntValue();

				if (cursor)
					reader.ReadEndObject();

				obj.GetStructureTypes().Add(structureId);
			}

			reader.ReadEndArray();
		}

		/// <summary>
		/// Path Guids are appended in file order, and each Guid object is closed only when it was
		/// opened.
		/// </summary>
		private static void ReadInstanceObjectHierarchyLinksPath(DataExchangeObject dataObject, TextDataReader reader)
		{
			if (!reader.ReadStartArray("InstanceObjectHierarchyLinksPath"))
			{
				return;
			}

			while (reader.IsElement)
			{
				bool cursor = reader.ReadStartObject("Guid");
				Guid guid = reader.ReadGuidValue();

				if (cursor)
				{
					reader.ReadEndObject();
				}

				dataObject.GetInstanceObjectHierarchyLinksPath().Add(guid);
			}

			reader.ReadEndArray();
		}

		/// <summary>
		/// Each overload stores a system parameter under its negated enum value: a member whose
		/// value is n becomes id -n. The SystemFields overload does the same for int values.
		/// </summary>
		private static void ReadParameter(List<DataExchangeParameter> parameters, SystemParameterType id, bool value) => parameters.Add(new DataExchangeParameter<bool>(-(int)id, value));
		private static void ReadParameter(List<DataExchangeParameter> parameters, SystemParameterType id, int value) => parameters.Add(new DataExchangeParameter<int>(-(int)id, value));
		private static void ReadParameter(List<DataExchangeParameter> parameters, SystemParameterType id, string value) => parameters.Add(new DataExchangeParameter<string>(-(int)id, value));
		private static void ReadParameter(List<DataExchangeParameter> parameters, SystemParameterType id, Guid value) => parameters.Add(new DataExchangeParameter<Guid>(-(int)id, value));
		private static void ReadParameter(List<DataExchangeParameter> parameters, SystemParameterType id, DateTime value) => parameters.Add(new DataExchangeParameter<DateTime>(-(int)id, value));
		private static void ReadParameter(List<DataExchangeParameter> parameters, SystemParameterType id, DateTime? value) => parameters.Add(new DataExchangeParameter<DateTime?>(-(int)id, value));
		private static void ReadParameter(List<DataExchangeParameter> parameters, SystemFields id, int value) => parameters.Add(new DataExchangeParameter<int>(-(int)id, value));

		/// <summary>
		/// Keys are the type names found in Parameters entries. Null maps to no factory, which
		/// gives an untyped parameter. Each Ext name reads the same value type as the name without
		/// the prefix. For example, an Int32 entry with Id 12 and Value 5 gives
		/// DataExchangeParameter&lt;int&gt;(12, 5).
		/// </summary>
		private static readonly Dictionary<string, Func<int, TextDataReader, DataExchangeParameter>> _parametersMap = new Dictionary<string, Func<int, TextDataReader, DataExchangeParameter>>
		{
			["Null"] = null,
			["Int32"] = (int id, TextDataReader reader) => new DataExchangeParameter<int>(id, reader.ReadIntAttribute("Value")),
			["String"] = (int id, TextDataReader reader) => new DataExchangeParameter<string>(id, reader.ReadStringAttribute("Value")),
			["Guid"] = (int id, TextDataReader reader) => new DataExchangeParameter<Guid>(id, reader.ReadGuidAttribute("Value")),
			["DateTime"] = (int id, TextDataReader reader) => new DataExchangeParameter<DateTime>(id, reader.ReadDateTimeAttribute("Value")),
			["Byte"] = (int id, TextDataReader reader) => new DataExchangeParameter<byte>(id, reader.ReadByteAttribute("Value")),
			["Double"] = (int id, TextDataReader reader) => new DataExchangeParameter<double>(id, reader.ReadDoubleAttribute("Value")),
			["Boolean"] = (int id, TextDataReader reader) => new DataExchangeParameter<bool>(id, reader.ReadBoolAttribute("Value")),
			["Single"] = (int id, TextDataReader reader) => new DataExchangeParameter<float>(id, reader.ReadFloatAttribute("Value")),
			["Decimal"] = (int id, TextDataReader reader) => new DataExchangeParameter<decimal>(id, reader.ReadDecimalAttribute("Value")),
			["Int16"] = (int id, TextDataReader reader) => new DataExchangeParameter<short>(id, reader.ReadShortAttribute("Value")),
			["Int64"] = (int id, TextDataReader reader) => new DataExchangeParameter<long>(id, reader.ReadLongAttribute("Value")),
			["Blob"] = (int id, TextDataReader reader) => new DataExchangeParameter<byte[]>(id, reader.ReadBytesAttribute("Value")),
			["ExtInt32"] = (int id, TextDataReader reader) => new DataExchangeParameter<int>(id, reader.ReadIntAttribute("Value")),
			["ExtString"] = (int id, TextDataReader reader) => new DataExchangeParameter<string>(id, reader.ReadStringAttribute("Value")),
			["ExtGuid"] = (int id, TextDataReader reader) => new DataExchangeParameter<Guid>(id, reader.ReadGuidAttribute("Value")),
			["ExtDateTime"] = (int id, TextDataReader reader) => new DataExchangeParameter<DateTime>(id, reader.ReadDateTimeAttribute("Value")),
			["ExtByte"] = (int id, TextDataReader reader) => new DataExchangeParameter<byte>(id, reader.ReadByteAttribute("Value")),
			["ExtDouble"] = (int id, TextDataReader reader) => new DataExchangeParameter<double>(id, reader.ReadDoubleAttribute("Value")),
			["ExtBoolean"] = (int id, TextDataReader reader) => new DataExchangeParameter<bool>(id, reader.ReadBoolAttribute("Value")),
			["ExtSingle"] = (int id, TextDataReader reader) => new DataExchangeParameter<float>(id, reader.ReadFloatAttribute("Value")),
			["ExtDecimal"] = (int id, TextDataReader reader) => new DataExchangeParameter<decimal>(id, reader.ReadDecimalAttribute("Value")),
			["ExtInt16"] = (int id, TextDataReader reader) => new DataExchangeParameter<short>(id, reader.ReadShortAttribute("Value")),
			["ExtInt64"] = (int id, TextDataReader reader) => new DataExchangeParameter<long>(id, reader.ReadLongAttribute("Value")),
			["ExtBlob"] = (int id, TextDataReader reader) => new DataExchangeParameter<byte[]>(id, reader.ReadBytesAttribute("Value"))
		};

		/// <summary>
		/// In JSON the entry name comes from ReadForcedStartObjectName, so afterwards only the
		/// object end is read. In XML the name is peeked with GetNextName and the object is opened
		/// with the callback. Names missing from the map are skipped whole.
		/// </summary>
		private static void ReadParameters(List<DataExchangeParameter> parameters, TextDataReader reader)
		{
			if (!reader.ReadStartArray("Parameters"))
				return;

			while (reader.IsElement)
			{
				string name = reader.IsJson ? reader.ReadForcedStartObjectName() : reader.GetNextName();
				if (!_parametersMap.TryGetValue(name, out var create))
				{
					reader.Skip();
				}
				else
				{
					if(reader.IsJson)
					{
						ReadParameter(parameters, reader, create);
						reader.ReadEndObject();
					}
					else if (reader.ReadForcedStartObject(name, () => ReadParameter(parameters, reader, create)))
					{
						reader.ReadEndObject();
					}
				}
			}

			reader.ReadEndArray();
		}

		/// <summary>
		/// The Cert, Type and Guid attributes are read and their values dropped; only Id and the
		/// typed value are kept. A null factory adds a parameter that holds the id alone.
		/// </summary>
		private static void ReadParameter(List<DataExchangeParameter> parameters, TextDataReader reader, Func<int, TextDataReader, DataExchangeParameter> create)
		{
			int id = reader.ReadIntAttribute("Id");
			reader.ReadGuidAttribute("Cert");
			reader.ReadStringAttribute("Type");
			reader.ReadGuidAttribute("Guid");
			parameters.Add(create == null ? new DataExchangeParameter(id) : create(id, reader));
		}

		#endregion

		#region ViewSettings

		/// <summary>
		/// Settings objects may repeat after the header, and each one is added to the same
		/// reference.
		/// </summary>
		void ReadViewSettings(TextDataReader reader)
		{
			if (!reader.ReadStartArray("ReferenceSettings"))
				return;

			while (reader.IsObject("Reference"))
			{
				_token.ThrowIfCancellationRequested();
				var reference = ReadReferenceHeader(reader, new DataExchangeReferenceSettings(_file), "Reference");
				ReadExternalObjects(reader, reference);

				while (reader.IsObject("Settings"))
				{
					if (reader.ReadStartElement("Settings"))
					{
						ReadSettings(reader, reference);
						reader.ReadEndElement();
					}
				}

				reader.ReadEndObject();
				_file.GetReferenceSettings().Add(reference);
			}

			reader.ReadEndArray();
		}

		/// <summary>
		/// The entry is added before the start check. Its Guid comes from the attribute named Id.
		/// ConfigurationUseType falls back to DeniedForConfigurationList and AccessType to
		/// DeniedForUsers. Data stays a string.
		/// </summary>
		static void ReadSettings(TextDataReader reader, DataExchangeReferenceSettings reference)
		{
			var settings = new DataExchangeSettings();
			reference.GetSettings().Add(settings);

			if (!reader.ReadStartObject("Settings", () =>
			{
				settings.Guid = reader.ReadGuidAttribute("Id");
				settings.Name = reader.ReadStringAttribute("Name");
				settings.IsView = reader.ReadBoolAttribute("IsView");
				settings.GroupId = reader.ReadIntAttribute("GroupId");
				settings.ObjectId = reader.ReadIntAttribute("ObjectId");
				settings.FolderGuid = reader.ReadGuidAttribute("FolderGuid");
				settings.Application = reader.ReadStringAttribute("Application");
				settings.Interface = reader.ReadStringAttribute("Interface");
				settings.Context = reader.ReadStringAttribute("Context");
				settings.ConfigurationUseType = reader.ReadAttribute("ConfigurationUseType", ConfigurationUseType.DeniedForConfigurationList);
				settings.AccessType = reader.ReadAttribute("AccessType", SettingsViewAccessType.DeniedForUsers);
			}))
			{
				return;
			}

			ReadList(reader, "Configurations", settings.GetConfigurations(), "guid");
			ReadList(reader, "DefaultConfigurations", settings.GetDefaultConfigurations(), "guid");
			ReadList(reader, "Users", settings.GetUsers(), "guid");
			settings.Data = reader.ReadStringElement("Data");

			reader.ReadEndObject();
		}

		#endregion

		#region Read Stages

		/// <summary>
		/// The nesting is: the Stages element holds a Schemes element, which holds a SchemeData
		/// object with Schemes and Stages arrays, followed by an optional StageAccessGroups array.
		/// The ends are closed in reverse order.
		/// </summary>
		void ReadStages(TextDataReader reader)
		{
			if (!reader.ReadStartElement("Stages"))
				return;

			reader.ReadStartElement("Schemes");
			reader.ReadStartObject("SchemeData");

			if (reader.ReadStartArray("Schemes"))
			{
				while (reader.IsObject("Scheme"))
				{
					ReadSchemeStages(reader);
				}

				reader.ReadEndArray();
			}

			if (reader.ReadStartArray("Stages"))
			{
				while (reader.IsObject("Stage"))
				{
					ReadStage(reader);
				}

				reader.ReadEndArray();
			}

			reader.ReadEndObject();
			reader.ReadEndElement();

			if (reader.ReadStartArray("StageAccessGroups"))
			{
				while (reader.IsObject("StageAccessGroup"))
				{
					if (reader.ReadStartObject("StageAccessGroup", () => ReadStageAccessGroup(reader)))
						reader.ReadEndObject();
				}

				reader.ReadEndArray();
			}

			reader.ReadEndElement();
		}

		/// <summary>
		/// Each scheme holds its stage ids and its transitions, and the scheme is added after its
		/// object is closed.
		/// </summary>
		void ReadSchemeStages(TextDataReader reader)
		{
			var scheme = new DataExchangeSchemeStages();

			reader.ReadStartObject("Scheme", () =>
			{
				scheme.Name = reader.ReadStringAttribute("Name");
				scheme.Comment = reader.ReadStringAttribute("Comment");
			});

			ReadKey(reader, scheme);

			if (reader.ReadStartArray("Stages"))
			{
				while (reader.IsObject("SchemeStage"))
				{
					if (reader.ReadStartObject("SchemeStage", () => ReadSchemeStageId(reader, scheme)))
						reader.ReadEndObject();
				}

				reader.ReadEndArray();
			}

			if (reader.ReadStartArray("Transitions"))
			{
				while (reader.IsObject("Transition"))
				{
					if (reader.ReadStartObject("Transition", () => ReadTransition(reader, scheme)))
						reader.ReadEndObject();
				}

				reader.ReadEndArray();
			}

			reader.ReadEndObject();
			_file.GetSchemes().Add(scheme);
		}

		static void ReadSchemeStageId(TextDataReader reader, DataExchangeSchemeStages scheme)
		{
			// Only positive stage ids are kept, so an id of 0 or less is dropped.
			int stageId = reader.ReadIntAttribute("StageId");

			if (stageId > 0)
				scheme.GetStageIds().Add(stageId);
		}

		static void ReadTransition(TextDataReader reader, DataExchangeSchemeStages scheme)
		{
			var transition = new DataExchangeSchemeTransition();
			scheme.GetTransitions().Add(transition);

			transition.FromStageId = reader.ReadIntAttribute("FromStageId");
			transition.ToStageId = reader.ReadIntAttribute("ToStageId");
			transition.Automatic = reader.ReadBoolAttribute("Automatic");
			transition.Manual = reader.ReadBoolAttribute("Manual");
		}

		/// <summary>
		/// In JSON the key is read inside the callback, together with the attributes. In XML it is
		/// read afterwards as a child object.
		/// </summary>
		void ReadStage(TextDataReader reader)
		{
			var stage = new DataExchangeStage();

			reader.ReadStartObject("Stage", () =>
			{
				if (reader.IsJson)
					ReadKey(reader, stage);

				stage.Name = reader.ReadStringAttribute("Name");
				stage.Comment = reader.ReadStringAttribute("Comment");
			});

			if (reader.IsXml)
				ReadKey(reader, stage);

			reader.ReadEndObject();
			_file.GetStages().Add(stage);
		}

		void ReadStageAccessGroup(TextDataReader reader)
		{
			int stageId = reader.ReadIntAttribute("StageId");
			Guid accessGroupGuid = reader.ReadGuidAttribute("AccessGroupGuid");
			Guid userGuid = reader.ReadGuidAttribute("UserGuid");
			var stageAccessGroup = new DataExchangeStageAccessGroup(stageId, accessGroupGuid, userGuid);
			_file.GetStageAccesses().Add(stageAccessGroup);
		}

		#endregion

		#region Read Structure

		/// <summary>
		/// Each Reference holds optional catalog folder paths, then either a full Structure or a
		/// StructureIdentify set of key maps.
		/// </summary>
		void ReadStructure(TextDataReader reader)
		{
			if (!reader.ReadStartArray("References"))
				return;

			while (reader.IsObject("Reference"))
			{
				_token.ThrowIfCancellationRequested();
				var reference = ReadReferenceHeader(reader, new DataExchangeReference(_file), "Reference");

				if (reader.ReadStartArray("Catalog"))
				{
					while (reader.IsObject("Folder"))
					{
						bool cursor = reader.ReadForcedStartObject("Folder");
						string path = reader.ReadStringValue();
						reference.GetCatalogFolders().Add(path);

						if (cursor)
							reader.ReadEndObject();
					}

					reader.ReadEndArray();
				}

				switch (reader.GetNextName())
				{
					case "Structure":

						if (reader.ReadStartElement("Structure"))
						{
							ReadParameterGroup(reader, "ParameterGroups", reference.GetParameterGroups());
							reader.ReadEndElement();
						}
						break;
					case "StructureIdentify":

						if (reader.ReadStartElement("StructureIdentify"))
						{
							// The flag is set when any one reference uses the identify form and is
							// never cleared afterwards.
							_file.StructureIdentify = true;
							ReadKeys(reader, "ParameterGroups", reference.GetParameterGroupKeys());
							ReadKeys(reader, "Parameters", reference.GetParameterKeys());
							ReadKeys(reader, "Signatures", reference.GetSignatureTypeKeys());
							ReadKeys(reader, "Stages", reference.GetStageKeys());

							reader.ReadEndElement();
						}
						break;
				}

				reader.ReadEndObject();
				_file.GetReferences().Add(reference);
			}

			reader.ReadEndArray();
		}

		static void ReadParameterGroup(TextDataReader reader, string name, List<DataExchangeParameterGroup> parameterGroups)
		{
			if (!reader.ReadStartArray(name))
				return;

			while (reader.IsObject("ParameterGroup"))
			{
				ReadParameterGroup(reader, parameterGroups);
			}

			reader.ReadEndArray();
		}

		/// <summary>
		/// The group is added to the list before the start check. Each ParameterInfo is read in
		/// this order: type and attributes, key, list values, UserControl, RangeInfo, and then the
		/// data for extended or aliased parameters. Its type is decided inside the callback.
		/// </summary>
		static void ReadParameterGroup(TextDataReader reader, List<DataExchangeParameterGroup> parameterGroups)
		{
			var parameterGroup = new DataExchangeParameterGroup();
			parameterGroups.Add(parameterGroup);

			if (!reader.ReadStartObject("ParameterGroup", () => ReadParameterGroupCore(reader, parameterGroup)))
				return;

			ReadKey(reader, parameterGroup);

			if (reader.ReadStartArray("Parameters"))
			{
				while (reader.IsObject("ParameterInfo"))
				{
					DataExchangeParameterInfo parameterInfo = null;
					reader.ReadStartObject("ParameterInfo", () => ReadParameterInfoCore(reader, ref parameterInfo));
					ReadKey(reader, parameterInfo);

					if (reader.ReadStartArray("ListValues"))
					{
						while (reader.IsObject("ListValue"))
						{
							ReadListValue(reader, parameterInfo);
						}

						reader.ReadEndArray();
					}

					parameterInfo.UserControl = reader.ReadStringElement("UserControl");
					parameterInfo.RangeInfo = reader.ReadStringElement("RangeInfo");

					if (parameterInfo is DataExchangeExtendedParameterInfo extendedParameterInfo)
					{
						// XML lists the links directly, because the test is true whenever the
						// format is not JSON. JSON wraps them in an Aliases array, which is closed
						// only in that case.
						if (!reader.IsJson || reader.ReadStartArray("Aliases"))
						{
							while (reader.IsObject("ExtendedParameterReferenceLink"))
							{
								var link = new DataExchangeExtendedParameterReferenceLink();

								if (reader.ReadStartObject("ExtendedParameterReferenceLink", () => { }))
								{
									ReadExtendedKey(reader, link);
									ReadParameterKey(reader, link);
									ReadGroupKey(reader, link);
									ReadClassKey(reader, link);
									link.Alias = reader.ReadStringElement("Alias");
									link.Comment = reader.ReadStringElement("Comment");
									reader.ReadEndObject();

									extendedParameterInfo.GetExtendedParameterReferenceLinks().Add(link);
								}
							}

							if (reader.IsJson)
								reader.ReadEndArray();
						}
					}

					// The Alias object is optional. The master attribute key and ClassId come
					// after it in every case.
					if (parameterInfo is DataExchangeAliasedParameterInfo aliasedParameterInfo)
					{
						if (reader.ReadStartObject("Alias", () => { }))
						{
							var alias = new DataExchangeExtendedParameterReferenceLink();
							ReadExtendedKey(reader, alias);
							ReadParameterKey(reader, alias);
							ReadGroupKey(reader, alias);
							ReadClassKey(reader, alias);
							alias.Alias = reader.ReadStringElement("Alias");
							alias.Comment = reader.ReadStringElement("Comment");
							reader.ReadEndObject();
							aliasedParameterInfo.Alias = alias;
						}

						ReadParameterKey(reader, aliasedParameterInfo);
						aliasedParameterInfo.ClassId = reader.ReadIntElement("ClassId");
					}

					reader.ReadEndObject();
					parameterGroup.GetParameters().Add(parameterInfo);
				}

				reader.ReadEndArray();
			}

			if (reader.ReadStartArray("Indexes"))
			{
				while (reader.IsObject("Index"))
				{
					ReadIndex(reader, parameterGroup);
				}

				reader.ReadEndArray();
			}

			parameterGroup.Icon = reader.ReadBytesElement("Icon");

			if (reader.ReadStartArray("SignatureTypes"))
			{
				while (reader.IsObject("SignatureType"))
				{
					ReadSignatureType(reader, parameterGroup);
				}

				reader.ReadEndArray();
			}

			parameterGroup.SigningParametersData = reader.ReadStringElement("SigningParametersData");

			if (reader.ReadStartArray("EventHandlers"))
			{
				while (reader.IsObject("EventHandler"))
				{
					ReadEventHandler(reader, parameterGroup);
				}

				reader.ReadEndArray();
			}

			if (reader.ReadStartArray("UserEvents"))
			{
				while (reader.IsObject("Event"))
				{
					ReadEvent(reader, parameterGroup);
				}

				reader.ReadEndArray();
			}

			parameterGroup.UserControl = reader.ReadStringElement("UserControl");
			parameterGroup.SelectionPath = reader.ReadStringElement("SelectionPath");
			parameterGroup.ObjectFormat = reader.ReadStringElement("ObjectFormat");
			parameterGroup.SearchQueryLinkFilter = reader.ReadStringElement("SearchQueryLinkFilter");
			parameterGroup.SearchQueryLinkPathToFilter = reader.ReadStringElement("SearchQueryLinkPathToFilter");

			if (reader.IsObject("ObjectsInstancesData"))
			{
				ReadObjectInstancesData(reader, parameterGroup);
			}

			reader.ReadEndObject();
		}

		private static void ReadParameterGroupCore(TextDataReader reader, DataExchangeParameterGroup parameterGroup)
		{
			parameterGroup.TableName = reader.ReadStringAttribute("TableName");
			parameterGroup.LogData = reader.ReadBoolAttribute("LogData");
			parameterGroup.SupportsRevisions = reader.ReadBoolAttribute("SupportsRevisions");
			parameterGroup.SupportsExtendedParameters = reader.ReadBoolAttribute("SupportsExtendedParameters");
			parameterGroup.Caption = reader.ReadStringAttribute("Caption");
			parameterGroup.MasterGroupId = reader.ReadIntAttribute("MasterGroupId");
			parameterGroup.SlaveGroupId = reader.ReadIntAttribute("SlaveGroupId");
			// The attribute gives a group type id, which is mapped to its type object. A missing
			// attribute gives no kind (0), so no type object.
			parameterGroup.GroupType = ParameterGroupType.GetType(reader.ReadAttribute("GroupType", default(SelroLia.DOCs.Data.ParameterGroupType)));
			parameterGroup.Visibility = reader.ReadAttribute("Visibility", ParameterGroupVisibility.Visible);
			parameterGroup.Description = reader.ReadStringAttribute("Description");
			parameterGroup.DefaultParameterId = reader.ReadIntAttribute("DefaultParameterId");
			parameterGroup.HierarchyType = reader.ReadAttribute("HierarchyType", ReferenceHierarchyType.None);
			parameterGroup.SupportsClasses = reader.ReadBoolAttribute("SupportsClasses");
			parameterGroup.SupportsDesktop = reader.ReadBoolAttribute("SupportsDesktop");
			parameterGroup.SupportsRecycleBin = reader.ReadBoolAttribute("SupportsRecycleBin");
			parameterGroup.SupportsSystemObjects = reader.ReadBoolAttribute("SupportsSystemObjects");
			parameterGroup.CheckAccess = reader.ReadIntAttribute("CheckAccess");
			parameterGroup.SupportsEncryption = reader.ReadBoolAttribute("SupportsEncryption");
			parameterGroup.SupportsPrototype = reader.ReadBoolAttribute("SupportsPrototype");
			parameterGroup.LinkType = reader.ReadAttribute("LinkType", LinkType.Undefined);
			parameterGroup.LinkVisibility = reader.ReadAttribute("LinkVisibility", LinkVisibility.Invisible);
			parameterGroup.SupportsOrder = reader.ReadBoolAttribute("SupportsOrder");
			parameterGroup.SupportsMandatoryAccess = reader.ReadBoolAttribute("SupportsMandatoryAccess");
			parameterGroup.SupportsOwner = reader.ReadBoolAttribute("SupportsOwner");
			parameterGroup.SystemType = reader.ReadAttribute("SystemType", SystemObjectType.NotSystem);
			parameterGroup.SupportsSignature = reader.ReadBoolAttribute("SupportsSignature");
			parameterGroup.UseAllSignatureTypes = reader.ReadBoolAttribute("UseAllSignatureTypes");
			parameterGroup.PrivateFolderPrototypeId = reader.ReadIntAttribute("PrivateFolderPrototypeId");
			parameterGroup.SupportsStages = reader.ReadBoolAttribute("SupportsStages");
			parameterGroup.UniqueIndexId = reader.ReadIntAttribute("UniqueIndexId");
			parameterGroup.SchemeId = reader.ReadIntAttribute("SchemeId");
			parameterGroup.DefaultStageId = reader.ReadIntAttribute("DefaultStageId");
			parameterGroup.DoubleDirectionLink = reader.ReadBoolAttribute("DoubleDirectionLink");
			parameterGroup.AuthorAccessGroup = reader.ReadStringAttribute("AuthorAccessGroup");
			parameterGroup.CanChangeClass = reader.ReadBoolAttribute("CanChangeClass");
			parameterGroup.SupportsConfigurationSettings = reader.ReadBoolAttribute("SupportsConfigurationSettings");
			parameterGroup.SupportsActivityDates = reader.ReadBoolAttribute("SupportsActivityDates");
			parameterGroup.SupportsApplicability = reader.ReadBoolAttribute("SupportsApplicability");
			parameterGroup.SupportsDesignContexts = reader.ReadBoolAttribute("SupportsDesignContexts");
			parameterGroup.SupportsObjectsInstances = reader.ReadBoolAttribute("SupportsObjectsInstances");
			parameterGroup.IsObjectsInstancesImpl = reader.ReadBoolAttribute("IsObjectsInstancesImpl");
			parameterGroup.Configurator = reader.ReadGuidAttribute("Configurator");
			parameterGroup.TableNameGenerated = reader.ReadBoolAttribute("TableNameGenerated");
			parameterGroup.DefaultAccessLevel = reader.ReadIntAttribute("DefaultAccessLevel");
			parameterGroup.RevisionNamingRule = reader.ReadStringAttribute("RevisionNamingRule");
			parameterGroup.LinkRequired = reader.ReadAttribute("LinkRequired", LinkRequired.NotRequired);
			parameterGroup.IsAsymmetricLink = reader.ReadBoolAttribute("IsAsymmetricLink");
		}

		/// <summary>
		/// Only the first attribute is checked for a type marker: a name ending in :type, or type
		/// in any case. AliasedParameterInfo and ExtendedParameterInfo pick a subclass, and any
		/// other value throws NotSupportedException. With no marker, the plain
		/// DataExchangeParameterInfo is used.
		/// </summary>
		private static void ReadParameterInfoCore(TextDataReader reader, ref DataExchangeParameterInfo parameterInfo)
		{
			string attribute = reader.ReadNextAttributeName();

			if (attribute != null)
			{
				if (attribute.EndsWith(":type") || attribute.Equals("type", StringComparison.OrdinalIgnoreCase))
				{
					string value = reader.ReadStringAttribute(attribute);
					switch (value)
					{
						case "AliasedParameterInfo":
							parameterInfo = new DataExchangeAliasedParameterInfo();
							break;
						case "ExtendedParameterInfo":
							parameterInfo = new DataExchangeExtendedParameterInfo();
							break;
						default:
							throw new NotSupportedException(value);
					}
				}
			}

			if (parameterInfo == null)
				parameterInfo = new DataExchangeParameterInfo();

			parameterInfo.GroupId = reader.ReadIntAttribute("GroupId");
			parameterInfo.FieldName = reader.ReadStringAttribute("FieldName");
			// ParameterType is resolved from its id. Int is the fallback.
			parameterInfo.ParameterType = ParameterType.GetType(reader.ReadAttribute("ParameterType", SelroLia.DOCs.Data.ParameterTypeId.Int));
			parameterInfo.Caption = reader.ReadStringAttribute("Caption");
			parameterInfo.Comment = reader.ReadStringAttribute("Comment");
			parameterInfo.IsRequired = reader.ReadBoolAttribute("IsRequired");
			parameterInfo.DefaultValue = reader.ReadStringAttribute("DefaultValue");
			parameterInfo.IsVisible = reader.ReadBoolAttribute("IsVisible");
			parameterInfo.Nullable = reader.ReadBoolAttribute("Nullable");
			parameterInfo.EditType = reader.ReadAttribute("EditType", ParameterEditType.ChangeFromUIDenied);
			parameterInfo.Length = reader.ReadIntAttribute("Length");
			parameterInfo.Format = reader.ReadStringAttribute("Format");
			parameterInfo.IsIndexed = reader.ReadBoolAttribute("IsIndexed");
			parameterInfo.IsFullTextSearchEnabled = reader.ReadBoolAttribute("IsFullTextSearchEnabled");
			parameterInfo.ActivityStatus = reader.ReadAttribute("ActivityStatus", ParameterActivityStatus.AccessDenied);
			parameterInfo.UnitId = reader.ReadIntAttribute("UnitId");
			parameterInfo.UnitGuid = reader.ReadGuidAttribute("UnitGuid");
			parameterInfo.ListType = reader.ReadStringAttribute("ListType");
			parameterInfo.NomenclatureParameterID = reader.ReadIntAttribute("NomenclatureParameterID");
			parameterInfo.SystemType = reader.ReadAttribute("SystemType", SystemObjectType.NotSystem);
			parameterInfo.CalculationType = reader.ReadStringAttribute("CalculationType");
			parameterInfo.State = reader.ReadStringAttribute("State");
			parameterInfo.CertificateGuid = reader.ReadGuidAttribute("CertificateGuid");
			parameterInfo.NormalizedFieldName = reader.ReadStringAttribute("NormalizedFieldName");

			// ExtendedOptions, with Default as its fallback, and ValuesStorageId are read only for
			// extended parameters.
			if (parameterInfo is DataExchangeExtendedParameterInfo extendedParameterInfo)
			{
				extendedParameterInfo.ExtendedOptions = reader.ReadAttribute("ExtendedOptions", ExtendedParameterInfoOptions.Default);
				extendedParameterInfo.ValuesStorageId = reader.ReadIntAttribute("ValuesStorageId");
			}
		}

		/// <summary>
		/// The list value is added before the start check. Its Guid comes from the Key attribute,
		/// and Value and Icon are child elements.
		/// </summary>
		private static void ReadListValue(TextDataReader reader, DataExchangeParameterInfo parameterInfo)
		{
			var listValue = new DataExchangeParameterListValue();
			parameterInfo.GetListValues().Add(listValue);

			if (!reader.ReadStartObject("ListValue", () =>
			{
				listValue.Guid = reader.ReadGuidAttribute("Key");
				listValue.Name = reader.ReadStringAttribute("Name");
			}))
			{
				return;
			}

			listValue.Value = reader.ReadStringElement(_valueName);
			listValue.Icon = reader.ReadBytesElement("Icon");
			reader.ReadEndObject();
		}

		/// <summary>
		/// The index is added to the group after its object is closed. Its parameters are appended
		/// in file order.
		/// </summary>
		private static void ReadIndex(TextDataReader reader, DataExchangeParameterGroup parameterGroup)
		{
			var index = new DataExchangeIndex();

			reader.ReadStartObject("Index", () =>
			{
				index.GroupId = reader.ReadIntAttribute("GroupId");
				index.Name = reader.ReadStringAttribute("Name");
				index.UniqueKey = reader.ReadBoolAttribute("UniqueKey");
			});

			ReadKey(reader, index);

			if (reader.ReadStartArray("Parameters"))
			{
				while (reader.IsObject("Parameter"))
				{
					ReadParameterIndex(reader, index);
				}

				reader.ReadEndArray();
			}

			reader.ReadEndObject();
			parameterGroup.GetIndexes().Add(index);
		}

		static void ReadParameterIndex(TextDataReader reader, DataExchangeIndex index)
		{
			if (reader.ReadStartObject("Parameter", () => ReadParameterIndexCore(reader, index)))
				reader.ReadEndObject();
		}

		private static void ReadParameterIndexCore(TextDataReader reader, DataExchangeIndex index)
		{
			int id = reader.ReadIntAttribute("Id");
			bool checkDefaultValue = reader.ReadBoolAttribute("CheckDefaultValue");
			var pi = new DataExchangeIndexParameter(id, checkDefaultValue);
			index.GetParameters().Add(pi);
		}

		private static void ReadSignatureType(TextDataReader reader, DataExchangeParameterGroup parameterGroup)
		{
			var signatureType = new DataExchangeSignatureType();

			reader.ReadStartObject("SignatureType", () =>
			{
				signatureType.Name = reader.ReadStringAttribute("Name");
				signatureType.Description = reader.ReadStringAttribute("Description");
			});

			ReadKey(reader, signatureType);
			reader.ReadEndObject();
			parameterGroup.GetSignatureTypes().Add(signatureType);
		}

		/// <summary>
		/// The handler is added before the start check. Data is read as bytes only when the object
		/// opened.
		/// </summary>
		private static void ReadEventHandler(TextDataReader reader, DataExchangeParameterGroup parameterGroup)
		{
			var eventHandler = new DataExchangeParameterGroupEventHandler();
			parameterGroup.GetEventHandlers().Add(eventHandler);

			if (!reader.ReadStartObject("EventHandler", () =>
			{
				eventHandler.GroupId = reader.ReadIntAttribute("GroupId");
				eventHandler.ClassId = reader.ReadIntAttribute("ClassId");
				eventHandler.Type = reader.ReadStringAttribute("Type");
				eventHandler.EventId = reader.ReadIntAttribute("EventId");
				eventHandler.HandlerId = reader.ReadGuidAttribute("HandlerId");
				eventHandler.EntryPoint = reader.ReadStringAttribute("EntryPoint");
				eventHandler.Priority = reader.ReadIntAttribute("Priority");
				eventHandler.RunOnlyOnClient = reader.ReadBoolAttribute("RunOnlyOnClient");
				eventHandler.Disabled = reader.ReadBoolAttribute("Disabled");
			}))
			{
				return;
			}

			eventHandler.Data = reader.ReadBytesElement("Data");
			reader.ReadEndObject();
		}

		/// <summary>
		/// The event is added after its object is closed. ButtonData stays a string.
		/// </summary>
		private static void ReadEvent(TextDataReader reader, DataExchangeParameterGroup parameterGroup)
		{
			var userEvent = new DataExchangeParameterGroupEvent();

			reader.ReadStartObject("Event", () =>
			{
				userEvent.GroupId = reader.ReadIntAttribute("GroupId");
				userEvent.Name = reader.ReadStringAttribute("Name");
			});

			ReadKey(reader, userEvent);
			userEvent.ButtonData = reader.ReadStringElement("ButtonData");
			reader.ReadEndObject();
			parameterGroup.GetUserEvents().Add(userEvent);
		}

		/// <summary>
		/// The instances info is built and assigned inside the callback, so ObjectsInstances is set
		/// only when that callback runs.
		/// </summary>
		private static void ReadObjectInstancesData(TextDataReader reader, DataExchangeParameterGroup parameterGroup)
		{
			if (reader.ReadStartObject("ObjectsInstancesData", () =>
			{
				var info = new DataExchangeInstancesGroupInfo();
				info.MasterReferenceId = reader.ReadIntAttribute("MasterReferenceID");
				info.InstancesReferenceId = reader.ReadIntAttribute("InstancesReferenceID");
				info.LinkToObjectId = reader.ReadIntAttribute("LinkToObjectID");
				info.LinkToHierarchyId = reader.ReadIntAttribute("LinkToHierarchyID");
				info.InstanceMainClassId = reader.ReadIntAttribute("InstanceMainClassID");
				parameterGroup.ObjectsInstances = info;
			}))
			{
				reader.ReadEndObject();
			}
		}

		#endregion
	}
}
