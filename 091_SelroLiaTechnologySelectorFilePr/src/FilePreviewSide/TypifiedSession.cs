/*
 * Session base that ties a session to one SessionData subtype. Data is read back as TSessionData,
 * and ChangeData ignores data of any other type.
 */
using System;

namespace SelroLia.Technology.SelectorFilePreviewPlugin.FilePreviewSide
{
    internal abstract class TypifiedSession<TSessionData> : Session
        where TSessionData : SessionData
    {
        public TypifiedSession(Guid sessionId, object control, TSessionData data, CallbackWrapper callback)
            : base(sessionId, control, data, callback)
        {
        }

        public new TSessionData Data
        {
            // This returns null when the stored data is null.
            get { return base.Data as TSessionData; }
        }

        public override void ChangeData(SessionData data)
        {
            // Null or data of another type fails the is test and is dropped without any error.
            if (data is TSessionData)
                base.ChangeData(data);
        }

        public void ChangeData(TSessionData data)
        {
            this.ChangeData((SessionData)data);
        }

        /// <summary>
        /// These are empty defaults, so subclasses override only the hooks they need.
        /// </summary>
        protected override void StartImpl()
        {
        }

        protected override void EndImpl()
        {
        }
    }
}
