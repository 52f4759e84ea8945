/*
 * Hands out the file, conversion queue, typical representation and nomenclature references over
 * one server connection, creating each on first access and reusing it afterwards. RefreshAll
 * refreshes only the references already created, so users such as the file savers share the cached
 * reference state until a refresh.
 */
using SelroLia.DOCs.Model;
using SelroLia.DOCs.Model.References;
using SelroLia.DOCs.Model.References.ConversionTaskQueue;
using SelroLia.DOCs.Model.References.Files;
using SelroLia.DOCs.Model.References.Nomenclature;
using SelroLia.DOCs.References.TypicalRepresentations;

namespace SelroLia.DOCs.FileConversionService.Services
{
	/// <summary>
	/// Фабрика ссылок для структуры по работе с файлами
	/// </summary>
	internal class ReferenceFactory
	{
		private FileReference _fileReference;
		private ConversionTaskQueueReference _conversionTaskQueueReference;
		private TypicalRepresentationsReference _typicalRepresentationsReference;
		private NomenclatureReference _nomenclatureReference;
		/// <summary>
		/// Shared by every reference this factory creates.
		/// </summary>
		private readonly ServerConnection _connection;

		/// <summary>
		/// The connection is stored as given; no reference is opened until a property is read.
		/// </summary>
		public ReferenceFactory(ServerConnection connection)
		{
			_connection = connection;
		}

		/// <summary>
		/// Справочник файлов
		/// </summary>
		public FileReference FileReference
		{
			get
			{
				// Created lazily on first read; later reads return the same instance.
				if (_fileReference == null)
				{
					_fileReference = new FileReference(_connection);
				}
				return _fileReference;
			}
		}

		/// <summary>
		/// Справочник очереди преобразований
		/// </summary>
		public ConversionTaskQueueReference ConversionTaskQueueReference
		{
			get
			{
				if (_conversionTaskQueueReference == null)
				{
					_conversionTaskQueueReference = new ConversionTaskQueueReference(_connection);
				}
				return _conversionTaskQueueReference;
			}
		}

		/// <summary>
		/// Справочник типовых представлений
		/// </summary>
		public TypicalRepresentationsReference TypicalRepresentationsReference
		{
			get
			{
				if (_typicalRepresentationsReference == null)
				{
					_typicalRepresentationsReference = new TypicalRepresentationsReference(_connection);
				}
				return _typicalRepresentationsReference;
			}
		}

		/// <summary>
		/// Справочник номенклатуры
		/// </summary>
		public NomenclatureReference NomenclatureReference
		{
			get
			{
				if (_nomenclatureReference == null)
				{
					_nomenclatureReference = new NomenclatureReference(_connection);
				}
				return _nomenclatureReference;
			}
		}

		/// <summary>
		/// Обновление всех созданных ссылок в фабрике
		/// </summary>
		public void RefreshAll()
		{
			// The null-conditional calls skip references never requested, so nothing is created
			// just to be refreshed.
			_fileReference?.Refresh();
			_conversionTaskQueueReference?.Refresh();
			_typicalRepresentationsReference?.Refresh();
			_nomenclatureReference?.Refresh();
		}
	}
}
