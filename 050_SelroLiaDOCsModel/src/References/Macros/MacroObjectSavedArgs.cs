using SelroLia.DOCs.Model.Structure;

namespace SelroLia.DOCs.Model.References.Macros
{
    /// <summary>
    /// Аргументы изменения справочника "Макросы"
    /// </summary>
    public sealed class MacroObjectSavedArgs : ObjectChangedEventArgs
    {
        /// <summary>
        /// Создаёт новый объект MacroObjectSavedArgs
        /// </summary>
        /// <param name="referenceObject">Сохранённый объект</param>
        internal MacroObjectSavedArgs(ReferenceObject referenceObject) : base(referenceObject)
        {
        }

        /// <summary>
        /// Возвращает тип изменения
        /// </summary>
        public override ObjectChangeType Type => ObjectChangeType.Special;

        /// <summary>
        /// Возвращает объект, вызвавший событие
        /// </summary>
        public override object Sender => Object;

        /// <inheritdoc/>
        internal override bool CanRaiseObjectChanged(Reference reference)
        {
            // Событие может быть вызвано только из справочника-владельца
            return false;
        }

        /// <inheritdoc/>
        internal override void RaiseObjectChanged(Reference reference)
        {
        }
    }
}
