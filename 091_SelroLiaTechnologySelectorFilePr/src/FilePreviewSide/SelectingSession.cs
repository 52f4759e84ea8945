/*
 * Keeps the CAD object selection of an interactive CAD control in step across selecting sessions
 * that share one session id and open the same document file name, compared case-insensitively.
 * Starting a session subscribes to the control's selection and custom events and copies the
 * current selection of the first matching started session. Each selection change is turned into
 * search strings, pushed to the sibling sessions and reported through the callback when the
 * control's version passes the check. A per-session flag marks the session that is pushing, so it
 * skips reapplying its own selection.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

using SelroLia.DOCs.Common;
using SelroLia.DOCs.Model.FilePreview.CADInteraction;

namespace SelroLia.Technology.SelectorFilePreviewPlugin.FilePreviewSide
{
    /// <summary>
    /// Carries one of two things: the object types a selection session may pick, or a request to
    /// announce the current selection again.
    /// </summary>
    internal sealed class SelectingSessionData : SessionData
    {
        /// <summary>
        /// Restriction mode: the types are passed to BeginSelectionSession, and the announce flag
        /// stays false.
        /// </summary>
        public SelectingSessionData(CADObjectTypes[] allowSelectingTypes)
        {
            AllowSelectingTypes = allowSelectingTypes;
            InitializeSelectionChangedMessage = false;
        }

        /// <summary>
        /// Announce mode: no type restriction; when the flag is true, ChangeData treats this data
        /// as a one-off command and does not store it.
        /// </summary>
        public SelectingSessionData(bool intializeSelectionChangedMessage)
        {
            AllowSelectingTypes = null;
            InitializeSelectionChangedMessage = intializeSelectionChangedMessage;
        }

        public bool InitializeSelectionChangedMessage { get; }
        public CADObjectTypes[] AllowSelectingTypes { get; }
    }

    /// <summary>
    /// Сессия отслеживания текущего выбранного элемента
    /// </summary>
    internal sealed class SelectingSession : TypifiedSession<SelectingSessionData>
    {
        /// <summary>
        /// True only while this session loops over its siblings. The loop also reaches this
        /// session, and the flag makes its SetSelectedObject* calls do nothing, so the selection
        /// that started the sync is not overwritten.
        /// </summary>
        private bool AmISyncSelectionRequester;

        public SelectingSession(Guid sessionId, object control, SelectingSessionData data, CallbackWrapper callback) : base(sessionId, control, data, callback)
        {
        }

        /// <summary>
        /// Null when Control is not an IInteractiveCADControl, which is why the lifecycle methods
        /// check it before doing anything.
        /// </summary>
        public IInteractiveCADControl InteractiveCADControl
        {
            get { return Control as IInteractiveCADControl; }
        }

        protected override void StartImpl()
        {
            // Without a live control the session starts without any event subscriptions.
            if (InteractiveCADControl == null || InteractiveCADControl.IsInternalControlDisposed)
            {
                return;
            }

            // With null Data no selection session is begun, but the event handlers are still
            // attached.
            if (Data != null)
            {
                InteractiveCADControl.BeginSelectionSession(Data.AllowSelectingTypes);
            }

            // EndImpl detaches these same two handlers.
            InteractiveCADControl.SelectedObjectChanged += OnSelectedObjectChanged;
            InteractiveCADControl.CADControlCustomEvent += OnCADControlCustomEvent;

            //при запуске синхронизируем начальную выборку элемента между сессиями для одного и того же CAD-документа
            //(каждая сессия связана с КОНКРЕТНЫМ документом)
            var firstSession = OwnerCollection.Where(item => item.SessionId == SessionId &&
                                                             item.IsStarted &&
                                                             item is SelectingSession &&
                                                             (item as SelectingSession).InteractiveCADControl != null &&
                                                             !(item as SelectingSession).InteractiveCADControl.IsInternalControlDisposed &&
                                                             (item as SelectingSession).InteractiveCADControl.Document != null &&
                                                             string.Compare((item as SelectingSession).InteractiveCADControl.Document.FileName, InteractiveCADControl.Document.FileName, true) == 0).FirstOrDefault();

            // The first match is the source. Its search strings are resolved again against this
            // control's own document, since each control holds its own object instances.
            if (firstSession != null)
            {
                var items = new List<string>();
                foreach (var item in ((SelectingSession)firstSession).InteractiveCADControl.SelectedObjects)
                {
                    if (item != null && !string.IsNullOrEmpty(item.SearchString))
                    {
                        items.Add(item.SearchString);
                    }
                }

                // The flag is false here, so the copy is applied. Strings that cannot be resolved
                // are dropped, and if none resolve, the selection is cleared.
                SetSelectedObjectCollection(items.ToArray());
            }
        }

        protected override void EndImpl()
        {
            // If the control is already disposed, the handlers are left attached and the selection
            // session is not ended.
            if (InteractiveCADControl == null || InteractiveCADControl.IsInternalControlDisposed)
            {
                return;
            }

            InteractiveCADControl.SelectedObjectChanged -= OnSelectedObjectChanged;
            InteractiveCADControl.CADControlCustomEvent -= OnCADControlCustomEvent;

            // Ended only after unsubscribing, so the handlers are not run while the selection
            // session closes.
            InteractiveCADControl.EndSelectionSession();
        }

        /// <summary>
        /// data must be a SelectingSessionData, because the cast below assumes it.
        /// </summary>
        public override void ChangeData(SessionData data)
        {
            if (InteractiveCADControl == null || InteractiveCADControl.IsInternalControlDisposed)
            {
                return;
            }

            // Announce-mode data only triggers a re-announce. The stored Data keeps its
            // AllowSelectingTypes.
            if (data != null && ((SelectingSessionData)data).InitializeSelectionChangedMessage)
            {
                InitializeSelectionChanged();
                return;
            }

            // Any other data goes through normal replacement in the base class.
            base.ChangeData(data);
        }

        protected override void OnSessionDataChanged(SessionData oldData, SessionData newData)
        {
            if (InteractiveCADControl == null || InteractiveCADControl.IsInternalControlDisposed)
            {
                return;
            }

            // Restarts selection with the new allowed types; null data ends selection instead.
            if (Data != null)
            {
                InteractiveCADControl.BeginSelectionSession(Data.AllowSelectingTypes);
            }
            else
            {
                InteractiveCADControl.EndSelectionSession();
            }
        }

        /// <summary>
        /// Сообщает DOCs информацию о начальном выбранном элементе
        /// </summary>
        public void InitializeSelectionChanged()
        {
            // Non-empty search strings are gathered first. For example, objects with strings "A"
            // and "" give ["A"].
            var items = new List<string>();
            foreach (var item in InteractiveCADControl.SelectedObjects)
            {
                if (item != null && !string.IsNullOrEmpty(item.SearchString))
                {
                    items.Add(item.SearchString);
                }
            }

            // Siblings receive the strings even when the message below is not sent.
            SyncSelectionCollectionBySessionId(items.ToArray());

            var version = InteractiveCADControl.GetVersion();
            // Only the single SelectedObject goes into the message, not the whole collection.
            if (InteractiveCADVersionChecker.Check(version))
            {
                Callback.SendMessage(new SelectedObjectChangedMessage(SessionId, InteractiveCADControl.SelectedObject));
            }
        }

        /// <summary>
        /// Single-object version of the collection sync, using the same sibling filter.
        /// </summary>
        private void SyncSelectionBySessionId(string modelObjectSearchString)
        {
            try
            {
                // Set before the loop so this session's own entry is skipped. The finally block
                // resets it even if a sibling throws.
                AmISyncSelectionRequester = true;

                foreach (var item in OwnerCollection)
                {
                    if (item is SelectingSession &&
                        item.SessionId == SessionId &&
                        (item as SelectingSession).InteractiveCADControl != null &&
                        !(item as SelectingSession).InteractiveCADControl.IsInternalControlDisposed &&
                        (item as SelectingSession).InteractiveCADControl.Document != null &&
                        string.Compare((item as SelectingSession).InteractiveCADControl.Document.FileName, InteractiveCADControl.Document.FileName, true) == 0)
                    {
                        ((SelectingSession)item).SetSelectedObject(modelObjectSearchString);
                    }
                }
            }
            finally
            {
                AmISyncSelectionRequester = false;
            }
        }

        private void SyncSelectionCollectionBySessionId(string[] modelObjectSearchStringCollection)
        {
            try
            {
                // Same guard as the single-object sync. Siblings have their own flag, which is
                // false, so they apply the change.
                AmISyncSelectionRequester = true;

                foreach (var item in OwnerCollection)
                {
                    if (item is SelectingSession &&
                        item.SessionId == SessionId &&
                        (item as SelectingSession).InteractiveCADControl != null &&
                        !(item as SelectingSession).InteractiveCADControl.IsInternalControlDisposed &&
                        (item as SelectingSession).InteractiveCADControl.Document != null &&
                        string.Compare((item as SelectingSession).InteractiveCADControl.Document.FileName, InteractiveCADControl.Document.FileName, true) == 0)
                    {
                        ((SelectingSession)item).SetSelectedObjectCollection(modelObjectSearchStringCollection);
                    }
                }
            }
            finally
            {
                AmISyncSelectionRequester = false;
            }
        }

        /// <summary>
        /// A null or whitespace string clears the selection. Otherwise the result of FindCADObject
        /// is assigned as it is, null included.
        /// </summary>
        private void SetSelectedObject(string modelObjectSearchString)
        {
            if (!AmISyncSelectionRequester)
            {
                if (!string.IsNullOrWhiteSpace(modelObjectSearchString))
                {
                    InteractiveCADControl.SelectedObject = InteractiveCADControl.Document.FindCADObject(modelObjectSearchString);
                }
                else
                {
                    InteractiveCADControl.SelectedObject = null;
                }
            }
        }

        /// <summary>
        /// Example: ["A", " ", "Z"] where "Z" is not in the document gives [A]. If nothing
        /// resolves, null is assigned rather than an empty list.
        /// </summary>
        private void SetSelectedObjectCollection(string[] modelObjectSearchStringCollection)
        {
            if (!AmISyncSelectionRequester)
            {
                var items = new List<CADObjectInfo>();
                foreach (var item in modelObjectSearchStringCollection)
                {
                    if (!string.IsNullOrWhiteSpace(item))
                    {
                        var cadObject = InteractiveCADControl.Document.FindCADObject(item);
                        if (cadObject != null)
                        {
                            items.Add(cadObject);
                        }
                    }
                }

                InteractiveCADControl.SelectedObjects = items.Count > 0 ? items : null;
            }
        }

        /// <summary>
        /// Обработчик события, когда изменился текущий выбранный объект в CAD-контроле.
        /// Реагирует каждая сессия и средствами свойства SessionId синхронизируется выборка.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnSelectedObjectChanged(object sender, SelectedObjectChangedEventArgs e)
        {
            // The selection is read from the sender, the control that raised the event, but the
            // message carries e.SelectedObject.
            var items = new List<string>();
            foreach (var item in (sender as IInteractiveCADControl).SelectedObjects)
            {
                if (item != null && !string.IsNullOrEmpty(item.SearchString))
                {
                    items.Add(item.SearchString);
                }
            }

            SyncSelectionCollectionBySessionId(items.ToArray());

            var version = InteractiveCADControl.GetVersion();
            if (InteractiveCADVersionChecker.Check(version))
            {
                Callback.SendMessage(new SelectedObjectChangedMessage(SessionId, e.SelectedObject));
            }
        }

        /// <summary>
        /// Обработчик события, вызван какой-либо функции в FilePreview
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnCADControlCustomEvent(object sender, CADControlCustomEventArgs e)
        {
            // Null when EventData is not a CADObjectInfo. The null is still logged and sent.
            var coubObject = e.EventData as CADObjectInfo;

            // Each event appends a diagnostic entry to a file in the temp folder. The writer is
            // disposed before the message goes out.
            using (var logWriter = new LogWriter())
            {
                var logFilePath = Path.Combine(Path.GetTempPath(), "SelroLia.TechologySelector.log");

                logWriter.InitializeFileMode(logFilePath, writeApplicationInfo: false);
                logWriter.Write($"STEP 3. SelectingSession.OnCADControlCustomEvent\r\nCallback: {(Callback == null ? "NULL" : "defined")}\r\nCadObjectInfo: {(coubObject == null ? "NULL" : coubObject.ToString())}");
            }

            var version = InteractiveCADControl.GetVersion();

            // The message is sent only when the version check passes, the same gate used for
            // selection messages.
            if (InteractiveCADVersionChecker.Check(version))
            {
                Callback.SendMessage(new TestFilePreviewConnectionMessage(SessionId, coubObject));
            }

        }
    }
}
