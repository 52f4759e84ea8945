using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;
using SelroLia.DOCs.Common.Helpers;
using SelroLia.DOCs.ShellExtension;
using SelroLia.DOCs.Model.FilePreview.Service;

namespace SelroLia.DOCs.Model.FilePreview.CADExchange
{
    /// <summary>
    /// Описывает входные данные для склейки файлов ГРБ в один файл с тем, чтобы в нём можно было выполнять поиск по тексту
    /// </summary>
    [Serializable]
    public class CombineFilesProvider
    {
        /// <summary>
        /// Module and class names passed to the viewer's plugin exchange in Execute; the receiving
        /// side looks the plugin up by these strings, so they must stay in step with it.
        /// </summary>
        private const string PluginModuleName = "SelroLia.FilePreview.Cad";
        private const string PluginClassName = "SelroLia.DOCsFilePreview.CADFilesCombiner";

        /// <summary>
        /// Backing field for PageTypes; the constructor sets it to one element with value zero, and
        /// the setter never lets it become null.
        /// </summary>
        private int[] _pageTypes;

        /// <summary>
        /// Создаёт входные данные для склейки грб файлов
        /// </summary>
        /// <param name="filesToCombine">Файлы для склейки</param>
        /// <param name="outputPath">Путь к выходному каталогу</param>
        /// <param name="shortDenotations">Сокращения заголовков стадий разработки (необязательно)</param>
        public CombineFilesProvider(IEnumerable<string> filesToCombine, string outputPath, string[] shortDenotations = null)
        {
            // Validation runs before any property is set, so a failed call leaves no half-built
            // object.
            if(String.IsNullOrWhiteSpace(outputPath))
            {
                throw new ArgumentException("outputPath");
            }

            if(filesToCombine == null)
            {
                throw new ArgumentNullException("filesToCombine");
            }

            // Blank and whitespace-only paths are dropped, not rejected; e.g. { "a.grb", " ", null
            // } keeps only "a.grb". The input is enumerated once here and stored as an array.
            string[] files = filesToCombine.Where(f => !String.IsNullOrWhiteSpace(f)).ToArray();

            // A list holding only blank entries counts as empty and is rejected the same way as an
            // empty one.
            if(files.Length == 0)
            {
                throw new ArgumentException("filesToCombine");
            }

            OutputPath = outputPath;
            FilesToCombine = files;
            // Embedded is the default, so GetLinkPath returns file paths unchanged unless a caller
            // turns this off.
            IsEmbedded = true;
            _pageTypes = new int[1];
            ShortDenotations = shortDenotations;
        }
            
        /// <summary>
        /// Выходной путь для склейки
        /// </summary>
        public string OutputPath { get; private set; }

        /// <summary>
        /// Список файлов для конкатенации
        /// </summary>
        public string[] FilesToCombine { get; private set; }

        /// <summary>
        /// Тип области документа (Бумажное пространство или пространство модели)
        /// </summary>
        public int[] PageTypes
        {
            get
            {
                return _pageTypes;
            }
            set
            {
                // Null assignments are ignored, so readers of PageTypes never get null.
                if(value != null)
                {
                    _pageTypes = value;
                }
            }
        }

        /// <summary>
        /// Использовать ссылки на исходные файлы (без копирования, по умолчанию копируется)
        /// </summary>
        [DefaultValue(true)]
        public bool IsEmbedded { get; set; }

        /// <summary>
        /// Сокращения заголовков стадий разработки
        /// </summary>
        public string[] ShortDenotations { get; private set; }
        
        /// <summary>
        ///  Сериализация
        /// </summary>
        public byte[] Serialize()
        {
            // The whole object, including the files list and flags, is written with
            // DataContractSerializer; Deserialize must use the same type to read it back.
            using(MemoryStream result = new MemoryStream())
            {
                var serializer = new DataContractSerializer(typeof(CombineFilesProvider));
                serializer.WriteObject(result, this);
                return result.ToArray();
            }
        }

        /// <summary>
        ///  Десериализация
        /// </summary>
        public static CombineFilesProvider Deserialize(byte[] data)
        {
            using(MemoryStream ms = new MemoryStream(data))
            {
                var serializer = new DataContractSerializer(typeof(CombineFilesProvider));
                return (CombineFilesProvider)serializer.ReadObject(ms);
            }
        }

        /// <summary>
        /// Выполняет склейку файлов
        /// </summary>
        /// <param name="connection">Соединение с толстым клиентом</param>
        public void Execute(ServerConnection connection)
        {
            // The previewer type is chosen by the "grb" extension alone, with empty object and
            // file identifiers.
            ServiceCallbackOwnerInfo term = new ServiceCallbackOwnerInfo(connection.ConnectionParameters)
            {
                Type = connection.FilePreviewers.GetFilePreviewType(Guid.Empty, Guid.Empty, "grb")
            };

            var callback = connection.ViewerService.GetCallback(term);
            // The serialized object is the only payload sent; the plugin rebuilds its input from
            // these bytes.
            callback.ExchangePluginData(PluginModuleName, PluginClassName, 0, this.Serialize());
        }

        /// <summary>
        /// Возвращает путь к файлу в каталоге склейки
        /// </summary>
        public string GetLinkPath(string file)
        {
            // When not embedded, the path is made relative to OutputPath so links resolve from the
            // combined file's folder.
            return IsEmbedded ? file : PathBuilder.RelativePath(OutputPath, file, true);
        }
    }
}
