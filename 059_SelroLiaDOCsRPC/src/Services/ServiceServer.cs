/*
 * Base for service implementations with overridable error handling: OnError returns a
 * ServiceDetailException for a failed method instead of throwing it, and LogError does nothing
 * unless overridden.
 */
using System;
using SelroLia.DOCs.Common.Errors;
using SelroLia.DOCs.Common.Helpers;
using SelroLia.DOCs.RPC.Exceptions;

namespace SelroLia.DOCs.RPC.Services
{
    public abstract class ServiceServer
    {
        protected ServiceServer()
        {
        }

        public virtual ServiceDetailException OnError(Exception exception, String methodName)
        {
            // The error is built from the exception's string form, not from the exception object
            // itself.
            var minimized = ExceptionHelper.ExceptionToString(exception, null, null, true, true, true);
            var error = new RethrowErrorData(minimized);
            var ex = new ServiceDetailException(methodName, error, null);
            return ex;
        }

        public virtual void LogError(Exception exception)
        {

        }
    }
}
