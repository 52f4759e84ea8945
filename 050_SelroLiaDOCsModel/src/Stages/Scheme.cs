using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

using SelroLia.DOCs.Data;
using SelroLia.DOCs.Data.Stages;
using SelroLia.DOCs.Model.Licensing;

using SchemeData = SelroLia.DOCs.Data.Stages.Scheme;
using SchemeStageData = SelroLia.DOCs.Data.Stages.SchemeStage;
using StageTransitionData = SelroLia.DOCs.Data.Stages.Transition;
using SelroLia.DOCs.Resources;
using Strings = SelroLia.DOCs.Resources.Strings;

namespace SelroLia.DOCs.Model.Stages
{
    /// <summary>
    /// Схема жизненного цикла.
    /// </summary>
    public class Scheme : StateGuidDomainObject
    {
        private int _id;
        private Guid _guid;
        private string _name;
        private string _comment;
        private readonly List<SchemeStage> _stages;
        private EditData _editData;

        /// <summary>
        /// Создает новую схему жизненного цикла для работы в текущем подключении. Схема добавляется в перечень схем жизненного цикла объектов данных. После вызова конструктора необходимо добавить этапы в схему, указать начальный этап и завершить редактирование схемы вызовом метода EndChanges(). В результате свойство Id будет содержать идентификатор схемы. Эта схема жизненного цикла станет доступной для назначения в документы, папки или подразделы
        /// </summary>
        /// <remarks>
        /// <para>Процесс создания схемы:</para>
        /// <list type="bullet">
        /// <item>Создайте экземпляр класса</item>
        /// <item>Заполните обязательные для создания атрибуты схемы: вызовите метод BeginChanges, укажите значение свойства Name, добавьте этапы в схему, укажите начальный этап (свойство InitialStage) последовательности этапов, вызовите метод EndChanges</item>
        /// </list>
        /// <para>Далее могут выполняться различные действия над схемой:</para>
        /// <list type="bullet">
        /// <item>Модификация атрибутов схемы и добавление/удаление этапов</item>
        /// <item>Удаление схемы из текущего подключения</item>
        /// </list>
        /// <para>Прежде, чем выполнить какие-либо изменения, необходимо вызвать метод BeginChanges.</para>
        /// <para>Для сохранения изменений в центральной базе данных используйте метод EndChanges. Перед сохранением необходимо задать имя схемы с помощью свойства Name, а также указать начальный этап последовательности этапов - свойство InitialStage.</para>
        /// <para>Для отмены изменений используйте метод CancelChanges.</para>
        /// <para>Для проверки вхождения схемы в режим редактирования можно использовать свойство Changing.</para>
        /// <para>Для удаления схемы из текущего подключения используйте метод Delete.</para>
        /// </remarks>
        [Obsolete("Use new Scheme(connection)")]
		public Scheme() : this( ServerGateway.Connection )
        {
        }

        /// <summary>
        /// Создает новую схему жизненного цикла для работы в указанном подключении. Схема добавляется в перечень схем жизненного цикла объектов данных. После вызова конструктора необходимо добавить этапы в схему, указать начальный этап и завершить редактирование схемы вызовом метода EndChanges(). В результате свойство Id будет содержать идентификатор схемы. Эта схема жизненного цикла станет доступной для назначения в документы, папки или подразделы
        /// </summary>
        /// <param name="connection">Подключение к серверу, в котором будет создана схема. Не может быть null</param>
        /// <remarks>
        /// <para>Процесс создания схемы:</para>
        /// <list type="bullet">
        /// <item>Создайте экземпляр класса</item>
        /// <item>Заполните обязательные для создания атрибуты схемы: вызовите метод BeginChanges, укажите значение свойства Name, добавьте этапы в схему, укажите начальный этап (свойство InitialStage) последовательности этапов, вызовите метод EndChanges</item>
        /// </list>
        /// <para>Далее могут выполняться различные действия над схемой:</para>
        /// <list type="bullet">
        /// <item>Модификация атрибутов схемы и добавление/удаление этапов</item>
        /// <item>Удаление схемы из текущего подключения</item>
        /// </list>
        /// <para>Прежде, чем выполнить какие-либо изменения, необходимо вызвать метод BeginChanges.</para>
        /// <para>Для сохранения изменений в центральной базе данных используйте метод EndChanges. Перед сохранением необходимо задать имя схемы с помощью свойства Name, а также указать начальный этап последовательности этапов - свойство InitialStage.</para>
        /// <para>Для отмены изменений используйте метод CancelChanges.</para>
        /// <para>Для проверки вхождения схемы в режим редактирования можно использовать свойство Changing.</para>
        /// <para>Для удаления схемы из текущего подключения используйте метод Delete.</para>
        /// </remarks>
        public Scheme( ServerConnection connection)
        {
			// A null connection is rejected here, before the license check, so the check below
			// never runs against a null connection.
			Connection = connection ?? throw new ArgumentNullException( "connection" );

			// Creating a scheme needs the Configuration license; without it no instance is built
			// at all.
			if (!Connection.HasLicense( LicenseFunction.Configuration ))
				throw new InvalidOperationException( Strings.Messages.NoLicenseToEditStages );

            _id = 0;
            _guid = Guid.NewGuid();
            _name = string.Empty;
            _comment = string.Empty;
            _stages = new List<SchemeStage>();
            // A new scheme starts already in edit mode with a change counter of 1, so BeginChanges
            // is not required before the first EndChanges.
            _editData = new EditData( this );
            // IsAdded marks a scheme not yet saved; EndChanges takes the server key's Id only
            // while this flag is set, and Delete skips the server call for it.
            IsAdded = true;
        }

        /// <summary>
        /// Builds a scheme from server data. Stages missing from the stages dictionary are skipped,
        /// and transitions that touch a skipped stage are dropped with them.
        /// </summary>
        internal Scheme(ServerConnection connection, SchemeData source, Dictionary<int, Stage> stages)
        {
			// This constructor does no null or license check, because loading a scheme only reads
			// it.
			Connection = connection;

            _id = source.Key.Id;
            _guid = source.Key.Guid;
            _name = source.Name;
            _comment = source.Comment;
            // Keying by StageId collapses duplicate stage entries into one SchemeStage; the last
            // entry wins.
            var stagesById = new Dictionary<int, SchemeStage>( source.Stages.Count );
            foreach (SchemeStageData ss in source.Stages)
            {
                Stage stage;
                if (stages.TryGetValue( ss.StageId, out stage ))
                    stagesById[ ss.StageId ] = new SchemeStage( this, stage, false );
            }
            _stages = stagesById.Values.ToList();
            foreach (StageTransitionData t in source.Transitions)
            {
                SchemeStage fromStage, toStage;
                if (stagesById.TryGetValue( t.FromStageId, out fromStage ) && stagesById.TryGetValue( t.ToStageId, out toStage ))
                {
                    // Loaded transitions keep IsAdded false, so they are sent only if they are
                    // later deleted.
                    var transition = new SchemeStageTransition( fromStage, toStage, t.Automatic, t.Manual );
                    fromStage.AddTransition( transition );
                }
            }
        }

		/// <summary>
		/// Подключение, через которое был загружен данный объект или к которому он был добавлен.
		/// </summary>
		public ServerConnection Connection { get; }

		/// <summary>
		/// Идентификатор схемы.
		/// </summary>
		public override int Id
        {
            get { return _id; }
        }

        /// <summary>
        /// Глобальный идентификатор схемы.
        /// </summary>
        public override Guid Guid
        {
            get { return _guid; }
        }

        /// <summary>
        /// Имя схемы. Максимально возможная длина: 255 символов.
        /// </summary>
        public string Name
        {
            get { return _name; }
            set
            {
                // A null name is stored as an empty string, so Name never returns null.
                if (value == null)
                    value = string.Empty;

                // Assigning the current value does not set IsModified, so EndChanges may have
                // nothing to save.
                if (Name != value)
                {
                    _name = value;
                    IsModified = true;
                }
            }
        }

        /// <summary>
        /// Произвольный комментарий к схеме.
        /// </summary>
        public string Comment
        {
            get { return _comment; }
            set
            {
                // A null comment is stored as an empty string, and assigning the current value
                // does not set IsModified.
                if (value == null)
                    value = string.Empty;

                if (Comment != value)
                {
                    _comment = value;
                    IsModified = true;
                }
            }
        }

        /// <summary>
        /// Перечень этапов жизненного цикла в схеме.
        /// </summary>
        public ReadOnlyCollection<SchemeStage> Stages
        {
            get { return _stages.AsReadOnly(); }
        }

        /// <summary>
        /// Добавляет указанный этап в текущую схему.
        /// </summary>
        /// <param name="stage">Этап, который следует добавить. Этап должен быть загружен в Connection на данный момент!</param>
        /// <returns>SchemeStage, представляющий добавленный этап</returns>
        /// <exception cref="System.ArgumentNullException">stage равен null</exception>
        /// <exception cref="System.ArgumentException">Этап уже был добавлен в текущую схему</exception>
        public SchemeStage AddStage(Stage stage )
        {
            // Throws unless the scheme is in edit mode.
            ValidateChanging();

            if (stage == null)
                throw new ArgumentNullException( "stage" );

			// Only a stage that is already saved and not deleted can be added, because its Id is
			// sent to the server.
			if (stage.IsAdded || stage.IsDeleted)
				throw new ArgumentException( string.Format( Strings.Messages.StageDoesNotExistError, stage ), "stage" );

			// The check compares Stage references, so the same stage cannot appear twice in one
			// scheme.
			if (_stages.FirstOrDefault(s => s.Stage == stage) != null)
                throw new ArgumentException( string.Format( Strings.Messages.SchemeContainsStageError, stage ), "stage" );

            var schemeStage = new SchemeStage( this, stage );
            _stages.Add( schemeStage );

            IsModified = true;
            return schemeStage;
        }

        /// <summary>
        /// Removing a stage also deletes every transition in other stages that leads to or from it.
        /// </summary>
        internal bool DeleteStage(SchemeStage stage)
        {
            ValidateChanging();

            bool deleted = _stages.Remove( stage );
            if (deleted)
            {
                foreach (SchemeStage otherStage in _stages)
                    otherStage.OnStageDeleted( stage );

                // A stage added in this session is simply dropped. Only a saved stage is recorded
                // for a server-side delete.
                if (!stage.IsAdded)
                {
                    IsModified = true;
                    _editData.DeletedStages.Add( stage );
                }
            }

            return deleted;
        }

        /// <summary>
        /// Переводит схему в режим редактирования (добавление, редактирование, удаление этапов схемы жизненного цикла). В этом режиме можно вносить любые измения в схему.
        /// </summary>
        public void BeginChanges()
        {
            // A deleted scheme, including a new one whose edit was cancelled, cannot enter edit
            // mode again.
            if (IsDeleted)
                throw new InvalidOperationException();

            // Nested BeginChanges calls only raise the counter. Each one must be matched by
            // EndChanges or CancelChanges, and only the outermost call saves or rolls back.
            if (Changing)
            {
                ++_editData.ChangeCounter;
                return;
            }

			// The license is checked only on the outermost BeginChanges, not on nested calls.
			if (!Connection.HasLicense( LicenseFunction.Configuration ))
				throw new InvalidOperationException( Strings.Messages.NoLicenseToEditStages );

            // EditData captures the current Name and Comment so that CancelChanges can restore
            // them.
            _editData = new EditData( this );
        }

        /// <summary>
        /// Сохраняет изменения в центральной базе данных и переводит схему в обычный режим.
        /// </summary>
        public bool EndChanges()
        {
            ValidateChanging();

            // The return value reports whether there were changes. A nested call returns it too,
            // but saves nothing.
            bool result = IsChanged;

            // Only the outermost EndChanges, with the counter at 1, writes to the server.
            if (_editData.ChangeCounter == 1)
            {
                if (result)
                {
                    var data = new SchemeData
                    {
                        Key = GetServerKey(),
                        Name = _name,
                        Comment = _comment,
                        Stages = new List<SchemeStageData>(),
                        Transitions = new List<StageTransitionData>()
                    };

                    // One request carries everything: new stages, new transitions, removed
                    // transitions and removed stages. Loaded stages that were not changed are not
                    // listed.
                    foreach (SchemeStage stage in _stages)
                    {
                        if (stage.IsAdded)
                        {
                            data.Stages.Add( new SchemeStageData
                            {
                                StageId = stage.Stage.Id,
                                Action = EditAction.Add
                            } );
                        }

                        foreach (SchemeStageTransition transition in stage.Transitions)
                        {
                            // Transitions that touch a deleted stage are left out; the server is
                            // expected to handle them when the stage delete is sent.
                            if (!transition.FromStage.IsDeleted && !transition.ToStage.IsDeleted && transition.IsAdded)
                            {
                                data.Transitions.Add( new StageTransitionData
                                {
                                    FromStageId = transition.FromStage.Stage.Id,
                                    ToStageId = transition.ToStage.Stage.Id,
                                    Automatic = transition.IsAutomatic,
                                    Manual = transition.IsManual,
                                    Action = EditAction.Add
                                } );
                            }
                        }

                        // Removed transitions are sent with the Delete action and without the
                        // Automatic or Manual flags.
                        if (stage.DeletedTransitions != null)
                        {
                            foreach (SchemeStageTransition transition in stage.DeletedTransitions)
                            {
                                if (!transition.FromStage.IsDeleted && !transition.ToStage.IsDeleted)
                                {
                                    data.Transitions.Add( new StageTransitionData
                                    {
                                        FromStageId = transition.FromStage.Stage.Id,
                                        ToStageId = transition.ToStage.Stage.Id,
                                        Action = EditAction.Delete
                                    } );
                                }
                            }
                        }
                    }

                    foreach (SchemeStage stage in _editData.DeletedStages)
                        data.Stages.Add( new SchemeStageData { StageId = stage.Stage.Id, Action = EditAction.Delete } );

                    // If SaveScheme throws, ResetState is not reached, so the scheme stays in edit
                    // mode with its changes and the save can be retried or cancelled.
                    GuidKey key = Connection.Server.SaveScheme( data );
                    // The Id is taken from the server only for a new scheme; an existing scheme
                    // keeps its Id.
                    if (IsAdded)
                        _id = key.Id;
                }

                // After a successful save, the added and deleted flags are cleared without
                // restoring any values.
                ResetState( false );
            }
            else
                --_editData.ChangeCounter;

            return result;
        }

        /// <summary>
        /// Асинхронно сохраняет изменения в центральной базе данных и переводит схему в обычный режим.
        /// </summary>
		public async Task<bool> EndChangesAsync( CancellationToken cancellationToken = default )
		{
			// Same steps as EndChanges, but the save call is awaited. The scheme stays in edit
			// mode until the save completes; on cancellation or error it is left unchanged.
			ValidateChanging();

			bool result = IsChanged;

			if ( _editData.ChangeCounter == 1 )
			{
				if ( result )
				{
					var data = new SchemeData
					{
						Key = GetServerKey(),
						Name = _name,
						Comment = _comment,
						Stages = new List<SchemeStageData>(),
						Transitions = new List<StageTransitionData>()
					};

					foreach ( SchemeStage stage in _stages )
					{
						if ( stage.IsAdded )
						{
							data.Stages.Add( new SchemeStageData
							{
								StageId = stage.Stage.Id,
								Action = EditAction.Add
							} );
						}

						foreach ( SchemeStageTransition transition in stage.Transitions )
						{
							if ( !transition.FromStage.IsDeleted && !transition.ToStage.IsDeleted && transition.IsAdded )
							{
								data.Transitions.Add( new StageTransitionData
								{
									FromStageId = transition.FromStage.Stage.Id,
									ToStageId = transition.ToStage.Stage.Id,
									Automatic = transition.IsAutomatic,
									Manual = transition.IsManual,
									Action = EditAction.Add
								} );
							}
						}

						if ( stage.DeletedTransitions != null )
						{
							foreach ( SchemeStageTransition transition in stage.DeletedTransitions )
							{
								if ( !transition.FromStage.IsDeleted && !transition.ToStage.IsDeleted )
								{
									data.Transitions.Add( new StageTransitionData
									{
										FromStageId = transition.FromStage.Stage.Id,
										ToStageId = transition.ToStage.Stage.Id,
										Action = EditAction.Delete
									} );
								}
							}
						}
					}

					foreach ( SchemeStage stage in _editData.DeletedStages )
						data.Stages.Add( new SchemeStageData { StageId = stage.Stage.Id, Action = EditAction.Delete } );

					// ConfigureAwait(false) means the rest of the method may run on a thread-pool
					// thread.
					GuidKey key = await Connection.Server.SaveSchemeAsync( data, cancellationToken ).ConfigureAwait( false );
					if ( IsAdded )
						_id = key.Id;
				}

				ResetState( false );
			}
			else
				--_editData.ChangeCounter;

			return result;
		}

		/// <summary>
		/// Отменяет все сделанные изменения в схеме и переводит схему в обычный режим.
		/// </summary>
		public void CancelChanges()
        {
            ValidateChanging();

            // Cancelling at the outermost level: a scheme never saved is marked deleted, while a
            // saved scheme gets back its name, comment, stages and transitions.
            if (_editData.ChangeCounter == 1)
            {
                if (IsAdded)
                    IsDeleted = true;
                else
                    ResetState( true );
            }
            else
                --_editData.ChangeCounter;
        }

        /// <summary>
        /// Удаляет схему из центральной базы данных.
        /// </summary>
        /// <returns>true, если схема была удалена или если схема ранее была создана и еще не сохранялась методом EndChanges, иначе false</returns>
        /// <exception cref="System.InvalidOperationException">Схема в режиме редактирования. Для удаления схемы необходимо выйти из режима редактирования вызовом метода EndChanges или CancelChanges</exception>
        public bool Delete()
        {
            if (IsDeleted)
                return true;

			if ( Changing )
				throw new InvalidOperationException( Strings.Messages.CanNotDeleteSchemeInEditModeError );

			if ( !Connection.HasLicense( LicenseFunction.Configuration ) )
				throw new InvalidOperationException( Strings.Messages.NoLicenseToEditStages );

			// A new scheme that was never saved is deleted locally, without a server call.
			// Otherwise IsDeleted takes the server's answer, so false leaves the scheme in place.
			return IsDeleted = IsAdded || Connection.Server.DeleteScheme( _id );
        }

        /// <summary>
        /// Асинхронно удаляет схему из центральной базы данных.
        /// </summary>
        /// <returns>true, если схема была удалена или если схема ранее была создана и еще не сохранялась методом EndChanges, иначе false</returns>
        /// <exception cref="System.InvalidOperationException">Схема в режиме редактирования. Для удаления схемы необходимо выйти из режима редактирования вызовом метода EndChanges или CancelChanges</exception>
        public async Task<bool> DeleteAsync( CancellationToken cancellationToken = default )
        {
            if (IsDeleted)
                return true;

			if ( Changing )
				throw new InvalidOperationException( Strings.Messages.CanNotDeleteSchemeInEditModeError );

			if ( !Connection.HasLicense( LicenseFunction.Configuration ) )
				throw new InvalidOperationException( Strings.Messages.NoLicenseToEditStages );

			// Same as Delete: only a scheme that was already saved is sent to the server.
			bool deleted = IsAdded;
            if (!deleted )
                deleted = await Connection.Server.DeleteSchemeAsync( _id, cancellationToken ).ConfigureAwait( false );

            return IsDeleted = deleted;
        }

        /// <summary>
        /// Возвращает, находится ли текущая схема в режиме редактирования.
        /// </summary>
        public bool Changing
        {
            // Edit mode is defined by EditData being present. ResetState sets it to null.
            get { return _editData != null; }
        }

        internal void ValidateChanging()
        {
            if (!Changing)
                throw new InvalidOperationException( Strings.Messages.BeginChangesNotCalledInSchemeError );
        }

        internal void ResetState( bool rollback )
        {
            if (rollback)
            {
                // Rollback puts back the deleted stages and removes the added ones. Stage order in
                // the list may change as a result.
                _name = _editData.Name;
                _comment = _editData.Comment;

                _stages.AddRange( _editData.DeletedStages );
                foreach (SchemeStage stage in _stages.Where( s => s.IsAdded ).ToArray())
                    _stages.Remove( stage );
            }

            // EditData must be cleared before the stages reset, whether or not there is a
            // rollback.
            _editData = null;
            _stages.ForEach( s => s.ResetState( rollback ) );
            ResetState();
        }

        /// <summary>
        /// Возвращает имя схемы.
        /// </summary>
        public override string ToString()
        {
            return Name;
        }

        /// <summary>
        /// Получить все схемы жизненного цикла.
        /// </summary>
        [Obsolete( "Use GetSchemes(connection)" )]
        public static List<Scheme> GetSchemes()
        {
			return GetSchemes( ServerGateway.Connection, null );
		}

		/// <summary>
		/// Получить все схемы.
		/// </summary>
		public static List<Scheme> GetSchemes(ServerConnection connection)
		{
			if (connection == null)
				throw new ArgumentNullException( "connection" );

			return GetSchemes( connection, null );
        }

		/// <summary>
		/// Асинхронно получить все схемы.
		/// </summary>
		public static ValueTask<List<Scheme>> GetSchemesAsync( ServerConnection connection, CancellationToken token = default )
		{
			if ( connection == null )
				throw new ArgumentNullException( nameof( connection ) );

			return GetSchemesAsync( connection, null, token );
		}

		internal static Scheme GetScheme( ServerConnection connection, int id )
		{
			// An Id unknown to the server returns null, not an exception.
			return GetSchemes( connection, new List<int>(1) { id } ).FirstOrDefault();
		}

		internal static async ValueTask<Scheme> GetSchemeAsync( ServerConnection connection, int id, CancellationToken token = default )
		{
			return ( await GetSchemesAsync( connection, new List<int>(1) { id }, token ).ConfigureAwait( false ) ).FirstOrDefault();
		}

		/// <summary>
		/// A null ids list asks the server for all schemes. ToDictionary throws if the server
		/// returns a stage Id twice.
		/// </summary>
		internal static List<Scheme> GetSchemes( ServerConnection connection, List<int> ids )
		{
			var response = connection.Server.GetSchemes( ids );

			Dictionary<int, Stage> stagesById = response.Stages.Select( s => new Stage( connection, s ) ).ToDictionary( stage => stage.Id );

			return response.Schemes.Select( s => new Scheme( connection, s, stagesById ) ).ToList();
		}

		internal static async ValueTask<List<Scheme>> GetSchemesAsync( ServerConnection connection, List<int> ids, CancellationToken token = default)
		{
			var response = await connection.Server.GetSchemesAsync(ids, token).ConfigureAwait(false);

			Dictionary<int, Stage> stagesById = response.Stages.Select(s => new Stage(connection, s)).ToDictionary(stage => stage.Id);

			return response.Schemes.Select( s => new Scheme(connection, s, stagesById) ).ToList();
		}

		/// <summary>
		/// State saved at the outermost BeginChanges. It lives only while the scheme is in edit
		/// mode.
		/// </summary>
		private sealed class EditData
        {
            public readonly string Name;
            public readonly string Comment;
            public int ChangeCounter;
            public readonly List<SchemeStage> DeletedStages;

            public EditData(Scheme scheme)
            {
                DeletedStages = new List<SchemeStage>();

                Name = scheme.Name;
                Comment = scheme.Comment;
                ChangeCounter = 1;
            }
        }
    }
}
