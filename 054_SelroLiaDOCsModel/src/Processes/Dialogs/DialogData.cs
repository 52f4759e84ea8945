/*
 * Adds an XML layout to the dialog data and ties it to the collection the dialog belongs to. The
 * layout is snapshotted, restored and compared in the edit cycle alongside the base name and
 * visibility formula. GetLayoutXml lets derived classes return a processed layout instead of the
 * stored one.
 */
using System;
using SelroLia.DOCs.Model.Processes.Variables;
using Strings = SelroLia.DOCs.Resources.Strings;

namespace SelroLia.DOCs.Model.Processes.Dialogs
{
    /// <summary>Класс информации о диалоге.</summary>
    public class DialogData : BaseDialogData
    {
        private string _layoutData;
        /// <summary>
        /// Protected so derived classes can snapshot a layout held elsewhere, as CommonDialogData
        /// does.
        /// </summary>
        protected string _layoutDataCache;

        /// <summary>Создаёт новый экземпляр класса <see cref="DialogData"/>.</summary>
        public DialogData(DialogDataCollection dialogs)
            : this(dialogs, Guid.NewGuid(), string.Empty, null)
        {
        }

        protected DialogData(DialogDataCollection dialogs, Guid guid, string name, string formulaVisible)
            : base(guid, name, formulaVisible)
        {
            Dialogs = dialogs;
        }

        internal DialogData(DialogDataCollection dialogs, Guid guid, string name, string formulaVisible, string layoutData)
            : this(dialogs, guid, name, formulaVisible)
        {
            _layoutData = layoutData;
        }

        /// <summary>
        /// Chains straight to the base, so it sets Dialogs itself; the dialog gets Guid.Empty and
        /// an empty name instead of a new identifier.
        /// </summary>
        internal DialogData(DialogDataCollection dialogs, string layoutData)
              : base(Guid.Empty, string.Empty, null)
        {
            Dialogs = dialogs;
            _layoutData = layoutData;
        }

        /// <summary>Возвращает строку - тип бланка.</summary>
        public override string TypeName
        {
            get { return Strings.Texts.Users; }
        }

        /// <summary>Возвращает список данных о бланках.</summary>
        public DialogDataCollection Dialogs
        {
            get;
        }

        /// <summary>Возвращает или задаёт XML-представление макета бланка.</summary>
        public virtual string LayoutXml
        {
            get { return _layoutData; }
            set
            {
                // Setting an equal value does not mark the dialog changed.
                if (_layoutData == value)
                    return;

                _layoutData = value;
                IsChanged = true;
            }
        }

        /// <summary>Возвращает XML-представление макета бланка.</summary>
        public virtual string GetLayoutXml(Model.References.Procedures.ProcedureReferenceObject procedure, ProcessVariableCollection variables)
        {
            // Ignores both arguments and returns the stored layout as is.
            return _layoutData;
        }

        /// <summary>Производит кэширование изменяемых данных.</summary>
        protected override void CacheChangeableData()
        {
            base.CacheChangeableData();
            _layoutDataCache = _layoutData;
        }

        /// <summary>Восстанавливает изменяемые данные из кэша.</summary>
        protected override void RestoreChangeableData()
        {
            base.RestoreChangeableData();
            _layoutData = _layoutDataCache;
        }

        /// <summary>Производит проверку внесения изменений в информацию об объекте.</summary>
        protected override bool VerifyChanges()
        {
            // A layout that differs from its snapshot counts as a change even when the base
            // reports none.
            return base.VerifyChanges() ||
                _layoutDataCache != _layoutData;
        }
    }
}
