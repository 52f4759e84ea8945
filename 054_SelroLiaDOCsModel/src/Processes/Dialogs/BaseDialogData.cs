using System;
using System.Xml.Serialization;
using SelroLia.DOCs.Common;
using SelroLia.DOCs.Common.Helpers;
using SelroLia.DOCs.Model.Parameters;
using SelroLia.DOCs.Model.References;
using SelroLia.DOCs.Model.References.Procedures;
using SelroLia.DOCs.Model.Processes.Objects;
using SelroLia.DOCs.Model.Processes.Variables;
using Strings = SelroLia.DOCs.Resources.Strings;

namespace SelroLia.DOCs.Model.Processes.Dialogs
{
    /// <summary>Базовый класс информации о диалоге.</summary>
    public abstract class BaseDialogData
    {
        /// <summary>
        /// Once set, the changed flag stays true through the IsChanged setter. Only SetChanged can
        /// clear it.
        /// </summary>
        private bool _isChanged = false;

        private string _name;
        private string _nameCache;

        private string _formulaVisible;
        private string _formulaVisibleCache;

        /// <summary>Создаёт бланк с указанными данными.</summary>
        protected BaseDialogData(Guid guid, string name, string formulaVisible)
        {
            Guid = guid;
            _name = name;
            _formulaVisible = formulaVisible;
            // Has no effect here, because the flag starts false and the setter cannot lower it.
            IsChanged = false;
        }

        /// <summary>Возвращает строку - тип бланка.</summary>
        public abstract string TypeName
        {
            get;
        }

        /// <summary>Возвращает или задаёт видимость по умолчанию.</summary>
        [XmlIgnore]
        public bool IsVisibleByDefault { get; set; } = true;

        /// <summary>Возвращает идентификатор бланка.</summary>
        public Guid Guid
        {
            get;
        }

        /// <summary>Возвращает флаг внесения изменений в информацию о данном объекте.</summary>
        public bool IsChanged
        {
            get { return _isChanged; }
            internal set
            {
                // The flag is sticky: a later false never resets a recorded change.
                if (_isChanged)
                    return;

                _isChanged = value;
            }
        }

        /// <summary>Возвращает флаг редактирования информации об объекте.</summary>
        public bool IsEditing
        {
            get;
            private set;
        }

        /// <summary>Возвращает или задаёт название диалога.</summary>
        public string Name
        {
            get { return _name; }
            set
            {
                // Assigning the same value does not mark the object changed.
                if (_name == value)
                    return;

                _name = value;
                IsChanged = true;
            }
        }

        /// <summary>Возвращает или задаёт условие видимости.</summary>
        public string FormulaVisible
        {
            get { return _formulaVisible; }
            set
            {
                if (_formulaVisible == value)
                    return;

                _formulaVisible = value;
                IsChanged = true;
            }
        }

        /// <summary>Возвращает иконку.</summary>
        [XmlIgnore]
        public virtual IconImage Icon
        {
            get { return IconImage.Get("Windows_small"); }
        }

        /// <summary>Начинает редактирование информации об объекте.</summary>
        public void BeginChanges()
        {
            // Editing does not nest. A second BeginChanges before End or Cancel throws.
            if (IsEditing)
                throw new InvalidOperationException(Strings.Messages.ObjectIsAlreadyEditingException);

            IsEditing = true;

            // The snapshot is taken after IsEditing is set, so overrides see the object in editing
            // state.
            CacheChangeableData();
        }

        /// <summary>Производит кэширование изменяемых данных.</summary>
        protected virtual void CacheChangeableData()
        {
            _nameCache = _name;
            _formulaVisibleCache = _formulaVisible;
        }

        /// <summary>Восстанавливает изменяемые данные из кэша.</summary>
        protected virtual void RestoreChangeableData()
        {
            _name = _nameCache;
            _formulaVisible = _formulaVisibleCache;
        }

        /// <summary>Производит проверку внесения изменений в информацию об объекте.</summary>
        protected virtual bool VerifyChanges()
        {
            // This base check reports a change only when both the name and the formula differ.
            // Derived classes combine it with their own checks using OR.
            return _nameCache != _name &&
                _formulaVisibleCache != _formulaVisible;
        }

        /// <summary>Производит фиксирование изменений в информации об объекте. Данный метод можно переопределить в наследующем классе.</summary>
        protected virtual void EndChangesData()
        {
        }

        /// <summary>Завершает редактирование информации об объекте.</summary>
        public void EndChanges()
        {
            if (!IsEditing)
                throw new InvalidOperationException(Strings.Messages.ObjectIsNotEditingException);

            // The change is computed before EndChangesData runs, while the cached values still
            // describe the state at the start of editing.
            if (HaveChanges())
                IsChanged = true;

            EndChangesData();
            IsEditing = false;
        }

        /// <summary>Отменяет редактирование информации об объекте.</summary>
        public void CancelChanges()
        {
            if (!IsEditing)
                throw new InvalidOperationException(Strings.Messages.ObjectIsNotEditingException);

            // The flag is saved and put back so that restoring old values does not change the
            // sticky changed state.
            var isChanged = IsChanged;
            RestoreChangeableData();
            // SetChanged is used because the setter cannot lower the flag.
            SetChanged(isChanged);

            IsEditing = false;
        }

        /// <summary>Возвражает значение, показывающее, были ли внесены изменения. Этот метод возвращает <see langword="true"/>, если был осуществлён вызов <see cref="BeginChanges"/>, но ещё не был вызван метод <see cref="EndChanges"/> или <see cref="CancelChanges"/>, а так же изменения действительно были внесены.</summary>
        public bool HaveChanges()
        {
            // Unlike BaseDialogUsing, this also counts a flag raised by any setter during the
            // edit, or one raised earlier.
            return IsEditing && (_isChanged || VerifyChanges());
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
    }
}
