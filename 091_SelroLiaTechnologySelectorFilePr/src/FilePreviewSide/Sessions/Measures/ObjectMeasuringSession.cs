/*
 * Forwards measurement events from an interactive CAD control. Start subscribes to
 * ObjectsMeasured, each event is sent through the callback as an ObjectsMeasuredMessage, and End
 * unsubscribes again. The overrides of ChangeData, ToString and OnSessionDataChanged only defer to
 * the base.
 */
using System;
using SelroLia.DOCs.Model.FilePreview.CADInteraction;

namespace SelroLia.Technology.SelectorFilePreviewPlugin.FilePreviewSide.Sessions.Measures
{
    internal class ObjectMeasuringSession : TypifiedSession<MeasuringSessionData>
    {
        public ObjectMeasuringSession(Guid sessionId, object control, MeasuringSessionData data, CallbackWrapper callback)
            : base(sessionId, control, data, callback)
        {
        }

        /// <summary>
        /// This is null when the control is not an IInteractiveCADControl.
        /// </summary>
        public IInteractiveCADControl InteractiveCadControl => this.Control as IInteractiveCADControl;

        public override void ChangeData(SessionData data)
        {
            base.ChangeData(data);
        }

        public override string ToString()
        {
            return base.ToString();
        }

        protected override void OnSessionDataChanged(SessionData oldData, SessionData newData)
        {
            base.OnSessionDataChanged(oldData, newData);
        }

        protected override void StartImpl()
        {
            InteractiveCadControl.ObjectsMeasured += InteractiveControl_ObjectsMeasured;
        }

        private void InteractiveControl_ObjectsMeasured(object sender, ObjectsMeasuredEventArgs e)
        {
            // Events from a control that reports a version below 17.0 are dropped and not sent.
            if (InteractiveCadControl.GetVersion().Version < new Version(17, 0))
                return;

            Callback.SendMessage(new ObjectsMeasuredMessage(SessionId, e));
        }

        protected override void EndImpl()
        {
            // Unsubscribing is skipped when the control is missing or its inner control is already
            // disposed.
            if (InteractiveCadControl == null || InteractiveCadControl.IsInternalControlDisposed)
                return;

            InteractiveCadControl.ObjectsMeasured -= InteractiveControl_ObjectsMeasured;
        }
    }
}
