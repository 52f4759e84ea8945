/*
 * Saves one object to a file and loads typed objects back from it with NetDataContractSerializer,
 * which writes .NET type information into the XML so that each read method can cast the result
 * directly. Each instance is tied to one file, addressed as a directory, a backslash and a file
 * name, and each call opens, uses and closes its own stream. The read methods differ in what they
 * return when the file or its content cannot be read: two give a new empty collection, the others
 * give null, and each catches a different set of exceptions.
 */
using System;
using System.IO;
using System.Runtime.Serialization;
using SelroLia.DOCs.Data;
using SelroLia.DOCs.DatabaseObjects.Import;

namespace SelroLia.DOCs.Converter
{
	using Legacy;

	internal class XmlFileSerializer
	{
		private string _fileName;
		/// <summary>
		/// Only the one-argument constructor leaves this at the system temp folder; the
		/// two-argument constructor replaces it.
		/// </summary>
		private string _pathName = Path.GetTempPath();

		public XmlFileSerializer( string fileName,string PathName )
		{
			_fileName = fileName;
			_pathName = PathName;
		}
        public XmlFileSerializer(string fileName)
        {
            _fileName = fileName;
        }
		public void Write(  object Writeoject, FileMode filemode, FileAccess fileaccess, FileShare fileshare )
		{
			// The path is joined with a literal backslash rather than Path.Combine; with
			// FileMode.Create an existing file is overwritten.
			FileStream stream = File.Open(string.Format("{0}\\{1}",_pathName, _fileName), filemode, fileaccess, fileshare);
			NetDataContractSerializer serial = new NetDataContractSerializer();
			serial.WriteObject(stream, Writeoject);
			stream.Close();
		}

		public ReferenceClassesInfo ReadClasses(FileMode filemode)
		{
			ReferenceClassesInfo ReferenceClasses = new ReferenceClassesInfo();
			try
			{
				// A missing file gives an empty ReferenceClassesInfo rather than null; any other
				// failure, including a cast to the wrong type, reaches the caller.
				FileStream stream = new FileStream(string.Format("{0}\\{1}", _pathName, _fileName), filemode);
				NetDataContractSerializer serial = new NetDataContractSerializer();
				ReferenceClasses = (ReferenceClassesInfo)serial.ReadObject(stream);
				stream.Close();
			}
			catch (FileNotFoundException)
			{
			}
			return ReferenceClasses;
		}

		public ParameterGroupCollection ReadGroups(FileMode filemode)
		{
			ParameterGroupCollection ReferenceClasses = new ParameterGroupCollection();
			try
			{
				FileStream stream = new FileStream(string.Format("{0}\\{1}", _pathName, _fileName), filemode);
				NetDataContractSerializer serial = new NetDataContractSerializer();
				ReferenceClasses = (ParameterGroupCollection)serial.ReadObject(stream);
				stream.Close();
			}
			catch (FileNotFoundException)
			{
			}
			return ReferenceClasses;
		}


		public ImportContext ReadContext(FileMode filemode)
		{
			// Unlike ReadClasses and ReadGroups, a missing file gives null here, so callers must
			// check the result.
			ImportContext ReferenceClasses = null;
			try
			{
				FileStream stream = new FileStream(string.Format("{0}\\{1}", _pathName, _fileName), filemode);
				NetDataContractSerializer serial = new NetDataContractSerializer();
				ReferenceClasses = (ImportContext)serial.ReadObject(stream);
				stream.Close();
			}
			catch (FileNotFoundException)
			{
			}
			return ReferenceClasses;
		}

        public PreviousVersionFileServers ReadPreviousVersionFileServers(FileMode filemode)
        {
            PreviousVersionFileServers list = null;
            try
            {
                FileStream stream = new FileStream(string.Format("{0}\\{1}", _pathName, _fileName), filemode);
                NetDataContractSerializer serial = new NetDataContractSerializer();
                list = (PreviousVersionFileServers)serial.ReadObject(stream);
                stream.Close();
            }
            catch { }
            return list;
        }

        public PreviousVersionArchivators ReadPreviousVersionArchivators(FileMode filemode)
        {
            PreviousVersionArchivators list = null;
            try
            {
                  // Only a missing file or unreadable serialized content maps to null; a cast to
                  // the wrong type still throws.
                  FileStream stream = new FileStream(string.Format("{0}\\{1}", _pathName, _fileName), filemode);
                  NetDataContractSerializer serial = new NetDataContractSerializer();
                  list = (PreviousVersionArchivators)serial.ReadObject(stream);
                  stream.Close();
                    
            }
            catch (SerializationException) {}
            catch(FileNotFoundException){}

            return list;
        }

        public ImportedRefrenceList ReadPreviousImportedRefrenceList(FileMode filemode)
        {
            ImportedRefrenceList list = null;
            try
            {
                string path = string.Format("{0}\\{1}", _pathName, _fileName);
                // Returns null without opening a stream; the FileNotFoundException catch still
                // covers the file vanishing between this check and the open.
                if (!File.Exists(path))
                    return list;
                FileStream stream = new FileStream(path, filemode);
                NetDataContractSerializer serial = new NetDataContractSerializer();
                list = (ImportedRefrenceList)serial.ReadObject(stream);
                stream.Close();
            }
            catch (SerializationException) { }
            catch (FileNotFoundException) { }

            return list;
        }
	}
}
