namespace SelroLia.DOCs.Model.References
{
    /// <summary>
    /// Объект обладает способностью указывать готовности работы (задачи)
    /// </summary>
    public interface IProgressive
    {
        /// <summary>
        /// Current completion percent.
        /// </summary>
        double Percent { get; }

        /// <summary>
        /// True when the percent is calculated automatically rather than set by hand.
        /// </summary>
        bool AutoCalculation { get; }

        /// <summary>
        /// Проверить возможность изменения процента готовности
        /// Метод <see cref="IProgressive.ChangePercent(double)"/> отработает без ошибок
        /// </summary>
        bool CanChangePercent();

        /// <summary>
        /// Проверить возможность изменения способа расчета процента готовности
        /// Метод <see cref="IProgressive.ChangeAutoCalculation(bool)"/> отработает без ошибок
        /// </summary>
        bool CanChangeAutoCalculation();

        /// <summary>
        /// Call CanChangePercent first. It tells whether this call will succeed without error.
        /// </summary>
        void ChangePercent(double percent);

        /// <summary>
        /// Call CanChangeAutoCalculation first. It tells whether this call will succeed without
        /// error.
        /// </summary>
        void ChangeAutoCalculation(bool autoCalculation);

        /// <summary>
        /// Recomputes the completion percent.
        /// </summary>
        void RecalculateProgress();
    }
}
