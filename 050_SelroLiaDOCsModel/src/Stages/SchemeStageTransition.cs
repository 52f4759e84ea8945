using SelroLia.DOCs.Resources;

namespace SelroLia.DOCs.Model.Stages
{
    /// <summary>
    /// Переход из одного этапа в другой в рамках схемы жизненного цикла.
    /// </summary>
    public class SchemeStageTransition
    {
        internal SchemeStageTransition(SchemeStage fromStage, SchemeStage toStage, bool isAutomatic, bool isManual)
        {
            FromStage = fromStage;
            ToStage = toStage;
            IsAutomatic = isAutomatic;
            IsManual = isManual;
        }

        /// <summary>
        /// Начальный этап жизненного цикла в схеме.
        /// </summary>
        public SchemeStage FromStage { get; }

        /// <summary>
        /// Конечный этап жизненного цикла в схеме.
        /// </summary>
        public SchemeStage ToStage { get; }

        /// <summary>
        /// Следует ли выполнять данный переход сервером автоматически
        /// </summary>
        public bool IsAutomatic { get; }

        /// <summary>
        /// Следует ли выполнять данный переход сервером вручную
        /// </summary>
        public bool IsManual { get; }

        /// <summary>
        /// Добавлен ли переход в схему.
        /// </summary>
        public bool IsAdded { get; internal set; }

        /// <summary>
        /// Был ли переход удален из схемы.
        /// </summary>
        public bool IsDeleted { get; internal set; }

        /// <summary>
        /// Удаляет переход из схемы.
        /// </summary>
        public void Delete()
        {
            // Delete runs only in edit mode, because DeleteTransition calls ValidateChanging. It
            // sets IsDeleted only if the transition was actually removed.
            if (!IsDeleted)
                IsDeleted = FromStage.DeleteTransition( this );
        }

        /// <summary>
        /// Сбрасывает внутреннее состояние перехода.
        /// </summary>
        internal void ResetState()
        {
            // Called after a save or a rollback, so the transition counts as saved and present.
            IsAdded = IsDeleted = false;
        }
    }
}
