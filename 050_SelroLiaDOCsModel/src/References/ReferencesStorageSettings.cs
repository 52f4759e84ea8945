using System;

namespace SelroLia.DOCs.Model.References
{
	/// <summary>
	/// Настройки хранилища справочников.
	/// </summary>
	public sealed class ReferencesStorageSettings
	{
		/// <summary>
		/// Настройки по умолчанию.
		/// </summary>
		public static ReferencesStorageSettings Default => new ReferencesStorageSettings(false, false, false, false, false, null, false, false);

		public ReferencesStorageSettings(
			bool autoDispose,
			bool readOnly,
			bool capturePreviousState,
			bool loadDataFromCacheIfPossible,
			bool haveServerModifiedObjects,
			Action<Reference> onReferenceLoaded,
			bool cacheAtModifiedDisposedItems,
			bool cacheReferencesCatalog)
		{
			AutoDispose = autoDispose;
			ReadOnly = readOnly;
			CapturePreviousState = capturePreviousState;
			LoadDataFromCacheIfPossible = loadDataFromCacheIfPossible;
			HaveServerModifiedObjects = haveServerModifiedObjects;
			OnReferenceLoaded = onReferenceLoaded;
			CacheAtModifiedDisposedItems = cacheAtModifiedDisposedItems;
			CacheReferencesCatalog = cacheReferencesCatalog;
		}

		/// <summary>Хранилище освобождается вместе с его владельцем.</summary>
		public bool AutoDispose { get; }

		/// <summary>Справочники хранилища только читаются.</summary>
		public bool ReadOnly { get; }

		/// <summary>Сохранять состояние объектов до изменения.</summary>
		public bool CapturePreviousState { get; }

		/// <summary>Брать данные из кэша, если возможно.</summary>
		public bool LoadDataFromCacheIfPossible { get; }

		/// <summary>Объекты хранилища могут быть изменены на сервере.</summary>
		public bool HaveServerModifiedObjects { get; }

		/// <summary>Вызывается при создании справочника хранилища.</summary>
		public Action<Reference> OnReferenceLoaded { get; }

		/// <summary>Кэшировать изменённые объекты при освобождении.</summary>
		public bool CacheAtModifiedDisposedItems { get; }

		/// <summary>Кэшировать каталог справочников.</summary>
		public bool CacheReferencesCatalog { get; }

		/// <summary>Заполнять все параметры объекта при его создании.</summary>
		public bool InitAllParametersWhenCreate { get; set; } = true;

		/// <summary>Проверять иерархию (зацикливание, повторы) при изменении связей.</summary>
		public bool CheckHierarchyWhenChanging { get; set; } = true;
	}
}
