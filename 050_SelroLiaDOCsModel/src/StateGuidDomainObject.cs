namespace SelroLia.DOCs.Model
{
    /// <summary>
    /// Базовый класс доменного объекта, который может иметь состояния изменения.
    /// </summary>
    public abstract class StateGuidDomainObject : GuidDomainObject
    {
        /// <summary>
        /// Признак, указывающий, что объект добавлен.
        /// </summary>
        public bool IsAdded { get; internal set; } = false;

        /// <summary>
        /// Признак, указывающий, что объект изменен.
        /// </summary>
        public virtual bool IsModified { get; internal set; } = false;

        /// <summary>
        /// Признак, указывающий, что объект удален.
        /// </summary>
        public bool IsDeleted { get; internal set; } = false;

        /// <summary>
        /// Признак, указывающий, что объект изменен (добавлен, удален или модифицирован в текущем сеансе редактирования).
        /// </summary>
        public bool IsChanged => IsModified || IsDeleted || IsAdded;

        /// <summary>
        /// Clears all three flags together, so IsChanged becomes false afterwards.
        /// </summary>
        internal virtual void ResetState()
        {
            IsAdded = false;
            IsModified = false;
            IsDeleted = false;
        }
    }
}
