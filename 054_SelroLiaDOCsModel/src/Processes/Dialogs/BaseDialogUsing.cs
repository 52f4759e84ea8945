using System;
using System.Collections.Generic;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;
using Strings = SelroLia.DOCs.Resources.Strings;

namespace SelroLia.DOCs.Model.Processes.Dialogs
{
    /// <summary>Базовый класс информации об использовании бланка.</summary>
    public abstract class BaseDialogUsing : IXmlSerializable
    {
        /// <summary>
        /// Once set, the flag stays true through the setter. Only SetChanged clears it.
        /// </summary>
        private bool _isChanged = false;

        internal abstract BaseDialogUsing Clone();

        /// <summary>
        /// Every usage must refer to a dialog. Guid and Name read from it with no null check.
        /// </summary>
        internal BaseDialogUsing(BaseDialogData dialog)
        {
            Dialog = dialog ?? throw new ArgumentNullException(nameof(dialog));
        }

        /// <summary>
        /// The copy shares the same dialog object. Derived copy constructors copy their own fields.
        /// </summary>
        internal BaseDialogUsing(BaseDialogUsing source)
        {
            Dialog = source.Dialog;
        }

        /// <summary>Возвращает идентификатор бланка.</summary>
        public Guid Guid
        {
            get { return Dialog.Guid; }
        }

        /// <summary>Возвращает название бланка.</summary>
        public string Name
        {
            get { return Dialog.Name; }
        }

        /// <summary>Возвращает описание бланка.</summary>
        public BaseDialogData Dialog
        {
            get;
        }

        /// <summary>Возвращает или задаёт значение, показывающее, был ли изменён объект.</summary>
        public bool IsChanged
        {
            get { return _isChanged; }
            internal set
            {
                if (_isChanged)
                    return;

                _isChanged = value;
            }
        }

        /// <summary>Возвращает значение, показывающее, находится ли данный объект в процессе редактирования.</summary>
        protected bool IsEditing { get; private set; }

        /// <summary>Объединение этого бланка с указанным набором.</summary>
        /// <param name="dialogs">Набор для объединения.</param>
        /// <returns>Объединение данного бланка с указанным набором.</returns>
        public abstract BaseDialogUsing Merge(IEnumerable<BaseDialogUsing> dialogs);

        /// <summary>
        /// The empty bodies let derived usings add XML content. Overrides call the base first so
        /// that shared data is handled in order.
        /// </summary>
        internal virtual void ReadXml(XmlReader reader)
        {
        }

        internal virtual void WriteXml(XmlWriter writer)
        {
        }

        /// <summary>Начинает редактирование информации об объекте.</summary>
        public void BeginChanges()
        {
            if (IsEditing)
                throw new InvalidOperationException(Strings.Messages.ObjectIsAlreadyEditingException);

            IsEditing = true;

            CacheChangeableData();
        }

        /// <summary>Производит кэширование изменяемых данных.</summary>
        protected virtual void CacheChangeableData()
        {
        }

        /// <summary>Восстанавливает изменяемые данные из кэша.</summary>
        protected virtual void RestoreChangeableData()
        {
        }

        /// <summary>Производит проверку внесения изменений в информацию об объекте.</summary>
        protected virtual bool VerifyChanges()
        {
            return false;
        }

        /// <summary>Завершает редактирование информации об объекте.</summary>
        public void EndChanges()
        {
            if (!IsEditing)
                throw new InvalidOperationException(Strings.Messages.ObjectIsNotEditingException);

            // The base VerifyChanges returns false, so without overrides EndChanges never marks
            // the object changed.
            if (HaveChanges())
                IsChanged = true;

            IsEditing = false;
        }

        /// <summary>Отменяет редактирование информации об объекте.</summary>
        public void CancelChanges()
        {
            if (!IsEditing)
                throw new InvalidOperationException(Strings.Messages.ObjectIsNotEditingException);

            // Keeps the sticky flag as it was before the restore, because the setter cannot lower
            // it.
            var isChanged = IsChanged;
            RestoreChangeableData();
            SetChanged(isChanged);

            IsEditing = false;
        }

        /// <summary>Возвражает значение, показывающее, были ли внесены изменения. Этот метод возвращает <see langword="true"/>, если был осуществлён вызов <see cref="BeginChanges"/>, но ещё не был вызван метод <see cref="EndChanges"/> или <see cref="CancelChanges"/>, а так же изменения действительно были внесены.</summary>
        public bool HaveChanges()
        {
            // Only a real difference from the cached snapshot counts here. Flags raised earlier
            // are ignored, unlike in BaseDialogData.
            return IsEditing && VerifyChanges();
        }

        internal void SetChanged(bool value)
        {
            _isChanged = value;
        }

        /// <summary>Возвращает строковое представление бланка.</summary>
        public override string ToString()
        {
            return Name;
        }

        /// <summary>
        /// A null schema is the usual return for IXmlSerializable, which calls the internal virtual
        /// readers and writers.
        /// </summary>
        XmlSchema IXmlSerializable.GetSchema()
        {
            return null;
        }

        void IXmlSerializable.ReadXml(XmlReader reader)
        {
            ReadXml(reader);
        }

        void IXmlSerializable.WriteXml(XmlWriter writer)
        {
            WriteXml(writer);
        }
    }
}
