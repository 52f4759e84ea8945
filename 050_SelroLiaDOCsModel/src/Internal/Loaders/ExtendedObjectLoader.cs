using System;
using System.Collections.Generic;
using System.Linq;
using SelroLia.DOCs.Data;
using SelroLia.DOCs.Data.Search;
using SelroLia.DOCs.Model.References;
using SelroLia.DOCs.Model.Parameters;
using SelroLia.DOCs.Model.Search;
using SelroLia.DOCs.Model.Structure;
using Filter = SelroLia.DOCs.Model.Search.Filter;

namespace SelroLia.DOCs.Model.Internal.Loaders
{
	/// <summary>
	/// Загрузчик расширенных данных переданного объекта
	/// </summary>
	internal class ExtendedObjectLoader : ObjectLoader
	{
		private readonly LoadSettingsFilter _filter;
		private readonly int _count;

		/// <summary>
		/// Создает экземпляр <see cref="ExtendedObjectLoader"/>
		/// </summary>
		public ExtendedObjectLoader(ReferenceObject @object)
			: base(@object)
		{
			// The filter selects objects by their system ObjectId, so the server returns extended
			// data only for objects that already exist.
			var filter = new Filter(Object.Reference.ParameterGroup);
			filter.Terms.AddTerm(Object.Reference.ParameterGroup[SystemParameterType.ObjectId],
					ComparisonOperator.Equal, Object.SystemFields.Id);
			_filter = filter.ToLoadSettingsFilter();
			_count = 1;
		}

		/// <summary>
		/// Создает экземпляр <see cref="ExtendedObjectLoader"/>
		/// </summary>
		public ExtendedObjectLoader(List<ReferenceObject> objects)
			: base(objects[0])
		{
			var filter = new Filter(Object.Reference.ParameterGroup);
			filter.Terms.AddTerm(Object.Reference.ParameterGroup[SystemParameterType.ObjectId],
			                     ComparisonOperator.IsOneOf, objects.Select(obj => obj.SystemFields.Id).ToArray());
			_filter = filter.ToLoadSettingsFilter();
			// The requested portion size equals the number of ids, so a single request returns all
			// of them.
			_count = objects.Count;
		}

		/// <summary>
		/// Фильтр по которму запрашиваются данные
		/// </summary>
		public override LoadSettingsFilter Filter
		{
			get { return _filter; }
		}

		/// <summary>
		/// Запрашивает расширенные данные объекта с указанными настройками
		/// </summary>
		/// <param name="loadSettings">Настройки процесса загрузки</param>
		public void Load(LoadSettings loadSettings)
		{
			// The call goes to base.LoadNext because this class's own override throws.
			base.LoadNext(loadSettings, _count, 0);
		}

		/// <summary>
		/// Запрашивает расширенные данные объекта с указанными настройками
		/// </summary>
		/// <param name="loadSettings">Настройки процесса загрузки</param>
		/// <param name="count">Количество объектов в порции, которую формирует сервер (0 - все)</param>
		/// <param name="offset">Начальный отступ</param>
		public override void LoadNext(LoadSettings loadSettings, int count, int offset = 0)
		{
			throw new NotImplementedException("Use Load(LoadSettings loadSettings) instead");
		}

		/// <summary>
		/// Конвертер ответа сервера
		/// </summary>
		/// <param name="loadSettings">Настройки процесса загрузки</param>
		protected override ObjectConverter CreateConverter(LoadSettings loadSettings)
		{
			return new ExtendedObjectConverter(Object, loadSettings);
		}

		#region ExtendedObjectConverter

		/// <summary>
		/// Конвертер получаемого от сервера результата запроса расширенных данных
		/// </summary>
		private class ExtendedObjectConverter : ObjectConverter
		{
			#region Overrides of ObjectConverter
			/// <summary>
			/// Создает экземпляр конвертера <see cref="ExtendedObjectConverter"/>
			/// </summary>
			public ExtendedObjectConverter(ReferenceObject parentObject, LoadSettings loadSettings)
				: base(parentObject, loadSettings)
			{
			}

			/// <summary>
			/// Возвращает загруженные с сервера данные
			/// </summary>
			protected override ReferenceObject CreateObjectCore(TableMapping table, int row, ReferenceObject parentObject, LoadSettings loadSettings)
			{
				var objectId = table.GetObjectId(row);
				// Only objects already in the cache are updated. A row whose object is missing
				// from the cache is skipped by returning null, and no new object is created.
				var obj = parentObject.Reference.Cache.GetObject(objectId);
				if (obj == null)
					return null;
				
				var parameters = (ReferenceObjectParameters)obj.ParameterValues;
				foreach (var pair in table.Parameters)
				{
					// Loaded values are written into the existing cached instance, so anyone who
					// already holds that object sees the new data.
					parameters.UpdateParameter(pair.Key, pair.Value.GetWrappedValue(row));
				}

				SetCheckedRelations(table, row, obj);

				return obj;
			} 
			#endregion
		}

		#endregion
	}
}
