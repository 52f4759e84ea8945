using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

using SelroLia.DOCs.Resources;
using Strings = SelroLia.DOCs.Resources.Strings;

namespace SelroLia.DOCs.Model.Stages
{
    /// <summary>
    /// Этап жизненного цикла в схеме.
    /// </summary>
    public class SchemeStage : GuidDomainObject, IEnumerable<SchemeStageTransition>
    {
        private readonly List<SchemeStageTransition> _transitions;
        private List<SchemeStageTransition> _deletedTransitions;

        internal SchemeStage(Scheme scheme, Stage stage)
            : this( scheme, stage, true )
        {
        }

        /// <summary>
        /// setAdded is false for stages loaded from the server and true for stages added by the
        /// user.
        /// </summary>
        internal SchemeStage(Scheme scheme, Stage stage, bool setAdded)
        {
            Scheme = scheme;
            Stage = stage;
            _transitions = new List<SchemeStageTransition>();
            _deletedTransitions = new List<SchemeStageTransition>();

            IsAdded = setAdded;
        }

        /// <summary>
        /// Идентификатор этапа жизненного цикла в схеме.
        /// </summary>
        public override int Id
        {
            get { return Stage.Id; }
        }

        /// <summary>
        /// Глобальный идентификатор этапа жизненного цикла.
        /// </summary>
        public override Guid Guid
        {
            get { return Stage.Guid; }
        }

        /// <summary>
        /// Схема жизненного цикла.
        /// </summary>
        public Scheme Scheme { get; }

        /// <summary>
        /// Объект Stage, задающий параметры этапа жизненного цикла.
        /// </summary>
        public Stage Stage { get; }

        /// <summary>
        /// Добавлен ли этап в схему.
        /// </summary>
        public bool IsAdded { get; private set; }

        /// <summary>
        /// Был ли этап удален из схемы пользователем или на сервере.
        /// </summary>
        public bool IsDeleted { get; private set; }

        /// <summary>
        /// Сбрасывает внутреннее состояние переходов.
        /// </summary>
        internal void ResetState( bool rollback )
        {
            // On rollback, removed transitions are restored and transitions added in this session
            // are dropped.
            if (rollback && _deletedTransitions != null)
            {
                _transitions.AddRange( _deletedTransitions );
                // ToArray takes a copy first, because the loop removes items from _transitions.
                foreach (SchemeStageTransition transition in _transitions.Where( t => t.IsAdded ).ToArray())
                    _transitions.Remove( transition );
            }

            _deletedTransitions = new List<SchemeStageTransition>();
            _transitions.ForEach( t => t.ResetState() );

            // After a reset, the stage counts as saved and present, whether or not there was a
            // rollback.
            IsAdded = IsDeleted = false;
        }

        internal void OnStageDeleted(SchemeStage stage)
        {
            // A copy is iterated because transition.Delete removes items from _transitions.
            foreach (SchemeStageTransition transition in _transitions.ToArray())
            {
                if (transition.FromStage == stage || transition.ToStage == stage)
                    transition.Delete();
            }
        }

        /// <summary>
        /// Перечень переходов со схемы к другим этапам в текущей схеме.
        /// </summary>
        public ReadOnlyCollection<SchemeStageTransition> Transitions
        {
            get { return _transitions.AsReadOnly(); }
        }

        /// <summary>
        /// Список следующих этапов
        /// </summary>
        /// <returns>Список этапов в схеме, в которые определены переходы</returns>
        public List<SchemeStage> GetNextStages()
        {
            return _transitions.Select( t => t.ToStage ).ToList();
        }

        /// <summary>
        /// Добавляет новый переход из текущего этапа в другой указанный.
        /// </summary>
        /// <param name="stage">Этап, в который следует добавить переход. Этап должен быть добавлен в текущую схему жизненного цикла.</param>
        /// <param name="isAutomatic">Следует ли выполнять данный переход сервером автоматически</param>
        /// <param name="isManual">Следует ли выполнять данный переход сервером вручную</param>
        /// <returns>SchemeStageTransition, представляющий добавленный переход</returns>
        public SchemeStageTransition AddTransition(SchemeStage stage, bool isAutomatic, bool isManual)
        {
            Scheme.ValidateChanging();

            if (stage == null)
                throw new ArgumentNullException( "stage" );

            // Both stages must belong to this scheme, and the target must not have been removed
            // from it.
            if (stage.Scheme != Scheme || stage.IsDeleted)
                throw new ArgumentException( string.Format( Strings.Messages.StageIsNotInSchemeError, stage, Scheme ), "stage" );

            // A transition from a stage to itself is rejected. Only one transition is allowed
            // toward any given target.
            if (stage.Stage == Stage)
                throw new ArgumentException( string.Format( Strings.Messages.CanNotCreateTransitionToSameStageError, "stage" ) );
            if (_transitions.FirstOrDefault( t => t.ToStage == stage ) != null)
                throw new ArgumentException( string.Format( Strings.Messages.TransitionExistsError, Stage, stage ), "stage" );

            // IsAdded is set so that EndChanges sends this transition as an insert.
            var transition = new SchemeStageTransition( this, stage, isAutomatic, isManual ) { IsAdded = true };
            _transitions.Add( transition );

            Scheme.IsModified = true;
            return transition;
        }

        internal void AddTransition(SchemeStageTransition transition)
        {
            _transitions.Add( transition );
        }

        internal bool DeleteTransition(SchemeStageTransition transition)
        {
            Scheme.ValidateChanging();

            bool deleted = _transitions.Remove( transition );
            // A transition added in this session just disappears. A saved one is recorded so its
            // delete can be sent to the server.
            if (deleted && !transition.IsAdded)
            {
                Scheme.IsModified = true;
                _deletedTransitions.Add( transition );
            }

            return deleted;
        }

        internal List<SchemeStageTransition> DeletedTransitions
        {
            get { return _deletedTransitions; }
        }

        /// <summary>
        /// Удаляет этап из схемы, если он был добавлен в схему методом Scheme.AddStage
        /// </summary>
        public void Delete()
        {
            // IsDeleted is set only if the scheme actually removed the stage.
            if (!IsDeleted)
                IsDeleted = Scheme.DeleteStage( this );
        }

        /// <summary>
        /// Возвращает хэш-код данного экземпляра класса.
        /// </summary>
        public override int GetHashCode()
        {
            // A scheme not yet saved has Id 0, so its hash is just the stage Id. For example,
            // stage 5 in scheme 3 hashes to 5 ^ 3 = 6.
            return Id ^ Scheme.Id;
        }

        /// <summary>
        /// Сравнивает два этапа жизненного цикла в схеме
        /// Схемы равны, если равны уникальные идентификаторы этапов и схем
        /// </summary>
        public override bool Equals(object obj)
        {
            var stage = obj as SchemeStage;

            if (stage == null)
                return base.Equals( obj );

            // Two unsaved schemes both have Id 0, so stages with the same Id in two such schemes
            // compare equal.
            return Id == stage.Id && Scheme.Id == stage.Scheme.Id;
        }

        /// <summary>
        /// Возвращает имя этапа жизненного цикла в схеме.
        /// </summary>
        public override string ToString()
        {
            return Stage.ToString();
        }

        public IEnumerator<SchemeStageTransition> GetEnumerator()
        {
            return _transitions.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}
