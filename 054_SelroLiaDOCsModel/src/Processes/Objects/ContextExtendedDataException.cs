/*
 * Reports an error met while reading a parameter of a reference object. The message names the
 * object chain and the parameter, and the inner exception is the deepest relevant one from the
 * given chain. StackTrace and Source are overridden to null, so the message and inner exception
 * carry the details.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using SelroLia.DOCs.Common;
using SelroLia.DOCs.Common.Helpers;
using SelroLia.DOCs.Model.Macros;
using SelroLia.DOCs.Model.References;

namespace SelroLia.DOCs.Model.Processes.Objects
{
    public sealed class ContextExtendedDataException : Exception
    {
        #region Конструкторы

        internal ContextExtendedDataException( ReferenceObject obj, Guid parameterGuid, Exception innerException )
            : base( GetMessage( obj, parameterGuid ), GetLastInnerException( innerException ) )
        {
            Object = obj;
            ParameterGuid = parameterGuid;
        }

        #endregion

        #region Свойства открытые

        public ReferenceObject Object { get; }

        public Guid ParameterGuid { get; }

        public override string StackTrace => null;

        public override string Source => null;

        #endregion

        #region Методы приватные статические

        private static string GetMessage( ReferenceObject obj, Guid parameterGuid )
        {
            return string.Format(
                Resources.Strings.Texts.ObjectParameterErrorFormat,
                Environment.NewLine,
                GetObjectDescription( obj ),
                GetParameterDescription( obj, parameterGuid ) );
        }

        /// <summary>
        /// Walks from the object up through MasterObject until a master is reached, then reverses
        /// the list, so the master is printed first and the given object last, one per line.
        /// </summary>
        private static string GetObjectDescription( ReferenceObject obj )
        {
            if ( obj == null )
                return null;

            var result = new List<string>();

            while ( obj != null )
            {
                result.Add( $"'{obj}' [{(global::SelroLia.DOCs.Resources.Strings.Texts.Class)}: {obj.Class.Name} / Guid: {obj.Guid}]" );

                if ( obj.IsMaster )
                    break;

                obj = obj.MasterObject;
            }
            result.Reverse();

            return string.Join( Environment.NewLine, result );
        }

        /// <summary>
        /// Looks the GUID up among the reference's one-to-one parameters; when found, the name is
        /// shown with the GUID, otherwise only the GUID text.
        /// </summary>
        private static string GetParameterDescription( ReferenceObject obj, Guid parameterGuid )
        {
            string parameterName = null;

            if ( obj != null )
            {
                var parameterInfo = obj.Reference.ParameterGroup.OneToOneParameters.Find( parameterGuid );
                if ( parameterInfo != null )
                    parameterName = parameterInfo.Name;
            }

            if ( parameterName != null )
                return $"'{parameterName}' [{(global::SelroLia.DOCs.Resources.Strings.Texts.ParameterText)} / Guid: {parameterGuid}]";
            else
                return parameterGuid.ToString(); ;
        }

        /// <summary>
        /// Descends the InnerException chain to its deepest exception, except that an
        /// InnerMacroException carrying a code fragment stops the descent: the fragment is copied
        /// onto its direct inner exception, which is returned, or the macro exception itself is
        /// returned if it has none. Example: Exception, then InnerMacroException with code, then X,
        /// then Y returns X with the code in its Data.
        /// </summary>
        private static Exception GetLastInnerException( Exception exception )
        {
            if ( exception == null )
                return null;

            if ( exception is InnerMacroException )
            {
                // A missing or non-string Data value counts as no code, and the descent goes on as
                // for any other exception.
                string code = exception.Data[ExceptionHelper.CodeFragmentKey] as string;
                if ( !string.IsNullOrEmpty( code ) )
                {
                    if ( exception.InnerException != null )
                    {
                        exception.InnerException.Data[ExceptionHelper.CodeFragmentKey] = code;
                        return exception.InnerException;
                    }

                    return exception;
                }
            }

            if ( exception.InnerException != null )
            {
                return GetLastInnerException( exception.InnerException );
            }

            return exception;
        }

        #endregion
    }
}
