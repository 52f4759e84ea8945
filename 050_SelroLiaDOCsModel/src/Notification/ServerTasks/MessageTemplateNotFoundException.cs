/*
 * Signals a missing message template with a message taken from resources, optionally carrying a
 * stack trace captured by whoever builds it.
 */
using System;

using SelroLia.DOCs.Resources.Strings;

namespace SelroLia.DOCs.Model.Notification.ServerTasks
{
    public class MessageTemplateNotFoundException : InvalidOperationException
    {

        private readonly string _stackTrace;

        public MessageTemplateNotFoundException() : base(Messages.MessageTemplateNotFound)
        { }

        internal MessageTemplateNotFoundException(string stackTrace) : base(Messages.MessageTemplateNotFound)
        {
            this._stackTrace = stackTrace;
        }

        /// <summary>
        /// The supplied trace is reported when one was given, because an exception that is created
        /// but never thrown has no runtime stack trace of its own.
        /// </summary>
        public override string StackTrace => this._stackTrace ?? base.StackTrace;

    }
}
