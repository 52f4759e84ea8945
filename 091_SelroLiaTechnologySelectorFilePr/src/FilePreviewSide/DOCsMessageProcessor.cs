using System.Windows.Forms;

using SelroLia.DOCs.Model.FilePreview.CADInteraction;
using SelroLia.Technology.SelectorFilePreviewPlugin.Common;
using SelroLia.Technology.SelectorFilePreviewPlugin.DOCsSide;
using SelroLia.Technology.SelectorFilePreviewPlugin.FilePreviewSide.Sessions.Measures;

namespace SelroLia.Technology.SelectorFilePreviewPlugin.FilePreviewSide
{
    /// <summary>
    /// Обработчик входящих сообщений со стороны DOCs.
    /// </summary>
    internal static class DOCsMessageProcessor
    {
        private static readonly SessionCollection sessions = new SessionCollection();

        /// <summary>
        /// Обрабатывает входящие сообщение со стороны DOCs.
        /// </summary>
        /// <param name="message">Входящее сообщение со стороны DOCs</param>
        /// <param name="control">Контрол данных FilePreview для которого обрабатывается входящие сообщения</param>
        /// <param name="callback">Обертка для обратного вызова для реализации отправки сообщение на сторону DOCs</param>
        public static void ProcessMessage(BaseDOCsMessage message, object control, CallbackWrapper callback)
        {
            if (message == null || control == null)
            {
                return;
            }

            var formControl = control as Control;
            if (formControl != null && formControl.IsDisposed)
            {
                return;
            }

            var newSession = SessionCreator.CreateSession(message, control, callback);
            if (newSession == null)
            {
                return;
            }            
            if (!sessions.Add(newSession))//если сессия уже содержится - сравниваем newSession и foundSession еще раз
            {
                var foundSession = sessions.GetSessionByControl(control);

                if (foundSession.GetType() != newSession.GetType())
                {
                    foundSession.End();
                    sessions.Remove(foundSession);
                    sessions.Add(newSession);
                    newSession.Start();
                    return;
                }
                else
                {
                    foundSession.ChangeData(newSession.Data);
                }
            }
            else
            {
                newSession.Start();
                return;
            }
        }

        /// <summary>
        /// Создает сессии взаимодействия между DOCs и FilePreview.
        /// Каждая сессия наследуется от <see cref="Session" />
        /// </summary>
        private static class SessionCreator
        {
            /// <summary>
            /// Создает сессию по полученным данным с DOCs, к ней же привязываются входные данные.
            /// </summary>
            /// <param name="message">Входящее сообщение с данными</param>
            /// <param name="control">Контрол данных FilePreview (сейчас работает только с <see cref="IInteractiveCADControl" />)</param>
            /// <param name="callback">Обратный вызов к DOCs</param>
            public static Session CreateSession(BaseDOCsMessage message, object control, CallbackWrapper callback)
            {
                if (control is IInteractiveCADControl)
                {
                    if (message is ChangeSelectingFilterMessage)
                    {
                        return new SelectingSession(message.SessionId, control, ExtractData<SelectingSessionData>(message), callback);
                    }
                    if (message is InitializeSelectedObjectChangedMessageMessage)
                    {
                        return new SelectingSession(message.SessionId, control, ExtractData<SelectingSessionData>(message), callback);
                    }
                    if (message is SubscribeObjectMeasuredMessage)
                    {
                        return new ObjectMeasuringSession(message.SessionId, control, ExtractData<MeasuringSessionData>(message), callback);
                    }
                }

                return null;
            }

            /// <summary>
            /// Извлекает полученные данные с DOCs и сохраняет их в данные для сессии
            /// </summary>
            /// <typeparam name="TSessionData">Данные для сесии</typeparam>
            /// <param name="message">Входящее сообщение с DOCs</param>
            private static TSessionData ExtractData<TSessionData>(BaseDOCsMessage message) where TSessionData : SessionData
            {
                SessionData result = null;
                if (message is ChangeSelectingFilterMessage)
                {
                    result = new SelectingSessionData(((ChangeSelectingFilterMessage)message).AllowSelectingTypes);
                }

                if (message is InitializeSelectedObjectChangedMessageMessage)
                {
                    result = new SelectingSessionData(true);//запрашиваем только текущий выбранный элемент
                }

                return result as TSessionData;
            }
        }
    }
}
