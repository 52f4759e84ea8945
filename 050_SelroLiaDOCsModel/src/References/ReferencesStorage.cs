using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

using SelroLia.DOCs.Model.Internal;
using SelroLia.DOCs.Resources.Strings;

namespace SelroLia.DOCs.Model.References
{
	/// <summary>
	/// Хранилище справочников: один экземпляр каждого справочника на хранилище. Объекты, связанные с
	/// объектами справочника хранилища, загружаются в справочники того же хранилища, поэтому каждый
	/// объект загружается один раз.
	/// </summary>
	public sealed partial class ReferencesStorage : IDisposable
	{
		private readonly Dictionary<int, Reference> _references = new Dictionary<int, Reference>();
		private readonly object _sync = new object();

		/// <summary>
		/// Создаёт хранилище с настройками по умолчанию.
		/// </summary>
		public ReferencesStorage(ServerConnection connection)
			: this(connection, ReferencesStorageSettings.Default)
		{
		}

		/// <summary>
		/// Создаёт хранилище; readOnly – справочники хранилища только читаются.
		/// </summary>
		public ReferencesStorage(ServerConnection connection, bool readOnly)
			: this(connection, new ReferencesStorageSettings(false, readOnly, false, false, false, null, false, false))
		{
		}

		/// <summary>
		/// Создаёт хранилище с указанными настройками.
		/// </summary>
		public ReferencesStorage(ServerConnection connection, ReferencesStorageSettings settings)
		{
			Connection = connection ?? throw new ArgumentNullException(nameof(connection));
			Settings = settings ?? throw new ArgumentNullException(nameof(settings));
			Connection.ReferencesStorageCollection?.Add(this);
		}

		/// <summary>
		/// Идентификатор хранилища (свой у каждого экземпляра).
		/// </summary>
		public Guid Guid { get; } = Guid.NewGuid();

		/// <summary>
		/// Подключение, справочники которого хранятся.
		/// </summary>
		public ServerConnection Connection { get; }

		/// <summary>
		/// Настройки хранилища.
		/// </summary>
		public ReferencesStorageSettings Settings { get; }

		/// <summary>
		/// Пусто ли хранилище.
		/// </summary>
		public bool IsEmpty
		{
			get
			{
				lock (_sync)
					return _references.Count == 0;
			}
		}

		/// <summary>
		/// Освобождено ли хранилище.
		/// </summary>
		public bool IsDisposed { get; private set; }

		/// <summary>
		/// Справочники хранилища.
		/// </summary>
		public IReadOnlyCollection<Reference> References
		{
			get
			{
				lock (_sync)
					return _references.Values.ToList();
			}
		}

		/// <summary>
		/// Справочник с указанным номером. Если его нет в хранилище: при forLoad он создаётся и
		/// помещается в хранилище, иначе возвращается null. Справочника нет в каталоге: исключение
		/// или, без throwExceptionIfNotExists, null.
		/// </summary>
		/// <param name="referenceId">Номер справочника (его группы параметров).</param>
		/// <param name="forLoad">Создать справочник, если его нет в хранилище.</param>
		/// <param name="preferCache">Для статических справочников подключения – взять общий экземпляр.</param>
		/// <param name="throwExceptionIfNotExists">Бросать исключение, если справочника нет в каталоге.</param>
		public Reference Get(int referenceId, bool forLoad = true, bool preferCache = true, bool throwExceptionIfNotExists = true)
		{
			ValidateNotDisposed();

			lock (_sync)
			{
				if (_references.TryGetValue(referenceId, out Reference existing))
					return existing;
			}

			if (!forLoad)
				return null;

			var info = Connection.ReferenceCatalog.Find(referenceId);
			if (info == null)
			{
				if (throwExceptionIfNotExists)
					throw new InvalidOperationException(string.Format(Texts.ReferenceNotFoundFormat, referenceId));

				return null;
			}

			return GetOrCreate(info, preferCache);
		}

		/// <summary>
		/// Справочник с указанным глобальным идентификатором (см. <see cref="Get(int, bool, bool, bool)"/>).
		/// </summary>
		public Reference Get(Guid referenceGuid, bool forLoad = true, bool preferCache = true, bool throwExceptionIfNotExists = true)
		{
			ValidateNotDisposed();

			var info = Connection.ReferenceCatalog.Find(referenceGuid);
			if (info == null)
			{
				if (throwExceptionIfNotExists)
					throw new InvalidOperationException(string.Format(Texts.ReferenceNotFoundFormat, referenceGuid));

				return null;
			}

			lock (_sync)
			{
				if (_references.TryGetValue(info.Id, out Reference existing))
					return existing;
			}

			return forLoad ? GetOrCreate(info, preferCache) : null;
		}

		/// <summary>
		/// Справочник по описанию каталога; если описания нет – null или, при throwOnError,
		/// исключение.
		/// </summary>
		public Reference Get(ReferenceInfo info, bool throwOnError = true)
		{
			ValidateNotDisposed();

			if (info == null)
			{
				if (throwOnError)
					throw new ArgumentNullException(nameof(info));

				return null;
			}

			return GetOrCreate(info, true);
		}

		/// <summary>
		/// Справочник указанного типа (специальный справочник системы); с autoLoadAndCache он
		/// создаётся, если его ещё нет, и остаётся в хранилище, без него – только уже имеющийся
		/// (или null).
		/// </summary>
		public TReference Get<TReference>(bool autoLoadAndCache = true) where TReference : Reference
		{
			return (TReference)Get(ReferenceManager.GetReferenceGuid<TReference>(), autoLoadAndCache, true, true);
		}

		public ValueTask<TReference> GetAsync<TReference>(bool autoLoadAndCache = true, CancellationToken token = default) where TReference : Reference
		{
			token.ThrowIfCancellationRequested();
			return new ValueTask<TReference>(Get<TReference>(autoLoadAndCache));
		}

		/// <summary>
		/// Справочник указанного типа, если он уже есть в хранилище; иначе null.
		/// </summary>
		public TReference Find<TReference>() where TReference : Reference
		{
			return (TReference)Get(ReferenceManager.GetReferenceGuid<TReference>(), false, true, false);
		}

		/// <summary>
		/// Справочник указанного типа, в котором находятся указанные объекты (справочник первого из
		/// них, если его нет – справочник типа из хранилища).
		/// </summary>
		public TReference Get<TReference>(params ReferenceObject[] objects) where TReference : Reference
		{
			var referenceId = objects?.FirstOrDefault(o => o != null)?.Reference.Id;
			return referenceId.HasValue ? (TReference)Get(referenceId.Value) : Get<TReference>();
		}

		/// <summary>
		/// Справочник указанного типа с идентификатором данного; если в хранилище его нет, при
		/// addReference в хранилище входит данный справочник, иначе хранилище создаёт свой.
		/// </summary>
		public TReference Get<TReference>(TReference reference, bool addReference) where TReference : Reference
		{
			ValidateNotDisposed();

			lock (_sync)
			{
				if (_references.TryGetValue(reference.Id, out Reference existing))
					return (TReference)existing;

				if (addReference)
				{
					if (reference.LinkInfo == null && !reference.IsStatic)
						reference.Storage = this;

					_references.Add(reference.Id, reference);
					return reference;
				}
			}

			return (TReference)Get(reference.Id);
		}

		public ValueTask<Reference> GetAsync(ReferenceInfo info, bool throwOnError = true, CancellationToken token = default)
		{
			token.ThrowIfCancellationRequested();
			return new ValueTask<Reference>(Get(info, throwOnError));
		}

		public ValueTask<Reference> GetAsync(int referenceId, bool forLoad = true, CancellationToken token = default)
		{
			token.ThrowIfCancellationRequested();
			return new ValueTask<Reference>(Get(referenceId, forLoad));
		}

		private Reference GetOrCreate(ReferenceInfo info, bool preferCache)
		{
			lock (_sync)
			{
				if (_references.TryGetValue(info.Id, out Reference existing))
					return existing;

				// A static reference of the connection serves every storage as it is.
				if (preferCache && info.IsStatic)
					return info.CreateReference();

				var reference = info.CreateReference();
				if (reference.LinkInfo == null && !reference.IsStatic)
					reference.Storage = this;

				_references.Add(info.Id, reference);
				Settings.OnReferenceLoaded?.Invoke(reference);
				return reference;
			}
		}

		/// <summary>
		/// Убирает справочник из хранилища.
		/// </summary>
		public bool Remove(Reference reference)
		{
			if (reference == null)
				return false;

			lock (_sync)
			{
				if (!_references.TryGetValue(reference.Id, out Reference stored) || !ReferenceEquals(stored, reference))
					return false;

				_references.Remove(reference.Id);
			}

			if (ReferenceEquals(reference.Storage, this))
				reference.Storage = null;

			return true;
		}

		/// <summary>
		/// Raised when the storage starts to clear (also on disposal), before its references leave it.
		/// </summary>
		public event Action<ReferencesStorage> BeforeClear;

		/// <summary>
		/// Очищает хранилище.
		/// </summary>
		public void Clear()
		{
			BeforeClear?.Invoke(this);

			List<Reference> references;
			lock (_sync)
			{
				references = _references.Values.ToList();
				_references.Clear();
			}

			foreach (var reference in references)
			{
				if (ReferenceEquals(reference.Storage, this))
					reference.Storage = null;
			}
		}

		private void ValidateNotDisposed()
		{
			if (IsDisposed)
				throw new ObjectDisposedException(nameof(ReferencesStorage));
		}

		public void Dispose()
		{
			if (IsDisposed)
				return;

			Clear();
			IsDisposed = true;
			Connection.ReferencesStorageCollection?.Remove(this);
		}
	}
}
