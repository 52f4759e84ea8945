using System;

using SelroLia.Technology.SelectorFilePreviewPlugin.Common;

namespace SelroLia.Technology.SelectorFilePreviewPlugin.FilePreviewSide
{
    /// <summary>
    /// Пустая сессия для работы с FilePreview без взаимодействия по событиям
    /// </summary>
    internal class EmptySession : Session
    {
        public EmptySession(Guid sessionId, object control)
            : base(sessionId, control, null, null)
        {
        }

        protected override void StartImpl()
        {
        }

        protected override void EndImpl()
        {
        }
    }
}
