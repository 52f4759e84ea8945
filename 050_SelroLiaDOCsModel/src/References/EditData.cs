using System;
using SelroLia.DOCs.Model.References.Files;
using SelroLia.DOCs.Model.References.Objects;
using SelroLia.DOCs.Model.References.Users;
using SelroLia.DOCs.Model.Structure;
using SelroLia.DOCs.Resources.Strings;

namespace SelroLia.DOCs.Model.References
{
    using System.Collections.Generic;
    using Strings = SelroLia.DOCs.Resources.Strings;

    /// <summary>
    /// Editing state of one object: the copies applied to it and the guard against overlapping edit
    /// steps.
    /// </summary>
    internal class EditData
    {
        public EditData()
        {
            Copies = new List<EditingObjectCopy>();
            PreventChange = false;
            ChangingLock = LockType.None;

            AttachToMasterObject = false;
        }

        /// <summary>
        /// Копии объекта, которые применялись для изменения состояния объекта 
        /// Содержорают данные об изменениях и о действиях, которые их породили
        /// </summary>
        public List<EditingObjectCopy> Copies { get; set; }

        /// <summary>
        /// Вид права доступа к объекту.
        /// Права доступа устанавливается в StartChanges() и действует, пока не будет вызван CompleteChangesObject() или CancelChanges()
        /// В случае, если kind = StandAlone, то StartChanges() и CompleteChangesObject() можно не вызывать, можно сразу вызывать ApplyChanges()
        /// а CancelChanges() может вызываться только до ApplyChanges()!!!
        /// </summary>
        public bool StandAloneChanging { get; set; }

        /// <summary>
        /// Set to false in the constructor.
        /// </summary>
        public bool PreventChange { get; set; }

        /// <summary>
        /// Копия ли объект
        /// </summary>
        public bool IsCopy { get; set; }

        /// <summary>
        /// Объект, который меняем
        /// </summary>
        public ReferenceObject ChangingObject { get; set; }
        public ComplexHierarchyLink HierarchyLink { get; set; }

        /// <summary>
        /// Идентификатор прототипа для нового объекта
        /// </summary>
        public int PrototypeId { get; set; }

        /// <summary>
        /// для добавления новых объектов - если задано, то новый объект добавляется с копированием описаний выбранного объекта
        /// </summary>
        public ReferenceObject Prototype { get; set; }

        /// <summary>
        /// если это добавление объекта в иерархическую таблицу - указание родителя создаваемого объекта
        /// или если это полиморфная ссылка, то класс объекта
        /// </summary>
        public ReferenceObject NewParent { get; set; }

        /// <summary>
        /// для отмены транзакции
        /// </summary>
        public ReferenceObjectSaveSet SaveSet { get; set; }

        public List<ComplexHierarchyLink> Links { get; set; }

        /// <summary>
        /// для групповых операций - ссылка на сессию
        /// </summary>
        public EditSession EditSession { get; set; }

        public enum LockType
        {
            None,   // нет блокировки
            BeginChanges,
            EndChanges,
            ApplyChanges,
            CancelChanges
        }

        public LockType ChangingLock { get; set; }

        /// <summary>
        /// Является ли текущая сессия редактирования сессией инициализации прототипа или родителя нового объекта
        /// </summary>
        public bool Initializing { get; set; }

        /// <summary>
        /// Является ли редактирование созданием копии объекта, включаемой в создаваемый мастер-объект
        /// </summary>
        public bool IsCopiedWithMaster { get; set; }

        /// <summary>
        /// Нужно ли привязать текущий объект к мастер-объекту при сохранении изменений созданного объекта
        /// </summary>
        public bool AttachToMasterObject { get; set; }

        /// <summary>
        /// Restores the previous lock when disposed, so locks nest and unwind in reverse order.
        /// </summary>
        private class LockSession : IDisposable
        {
            public EditData Owner;
            public LockType PrevLock;

            public void Dispose()
            {
                Owner.Unlock(PrevLock);
            }
        }

        /// <summary>
        /// Edit steps are not allowed while saving or cancelling. During BeginChanges only
        /// BeginChanges and ApplyChanges are allowed, plus EndChanges once more than one copy
        /// exists. Dispose the result to restore the previous lock.
        /// </summary>
        public IDisposable Lock(LockType type)
        {
            switch (ChangingLock)
            {
                case LockType.ApplyChanges:
                case LockType.EndChanges:
                    throw new InvalidOperationException(Strings.Messages.WrongChangingObjectDuringSaving);
                case LockType.CancelChanges:
                    throw new InvalidOperationException(Strings.Messages.WrongChangingObjectDuringCancellingChanges);
                case LockType.BeginChanges:
                    if (type != LockType.BeginChanges && type != LockType.ApplyChanges && (type != LockType.EndChanges || Copies.Count <= 1))
                        throw new InvalidOperationException(Strings.Messages.WrongCompleteEditingDuringInitializationEditing);
                    break;
            }

            LockSession session = new LockSession();
            session.Owner = this;
            session.PrevLock = ChangingLock;
            ChangingLock = type;
            return session;
        }

        private void Unlock(LockType type)
        {
            ChangingLock = type;
        }
    }

    internal class EditingObjectCopy
    {
        internal ReferenceObject ReferenceObject { get; }

        internal EditingObjectCopy(ReferenceObject referenceObject)
        {
            ReferenceObject = referenceObject;
            UndoActions = new List<Undo.UndoAction>();
        }

        internal List<Undo.UndoAction> UndoActions { get; }

        /// <summary>
        /// Lets a ReferenceObject be added straight to Copies; each conversion creates a new copy
        /// with its own empty undo list.
        /// </summary>
        public static implicit operator EditingObjectCopy(ReferenceObject referenceObject)
        {
            return new EditingObjectCopy(referenceObject);
        }
    }
}
