/*
 * Writes a trace-level structured log entry for each completed RPC call, with a condensed stack
 * trace. ProcessStackTrace walks the recorded frames, drops those from framework, RPC and gRPC
 * internals, and marks where frames were dropped. If any frame is a ResponseReader MoveNextAsync
 * call, the whole entry is discarded instead.
 */
using System;
using System.Diagnostics;
using System.Text;

using Microsoft.Extensions.Logging;

using SelroLia.DOCs.Common.Extensions;
using SelroLia.DOCs.RPC.Client;

namespace SelroLia.DOCs.Model.Internal.Connection
{
    internal sealed class StructuredCallHandlerLogger : CallHandlerLogger
    {
        private readonly ILogger _logger;

        public StructuredCallHandlerLogger( ILogger logger )
        {
            _logger = logger;
        }

        public override bool RecordStackTrace => true;

        /// <summary>
        /// The stack is processed first because it decides whether the entry is logged at all;
        /// parameters are joined with ", " into one string.
        /// </summary>
        public override void OnComplete( LogData log )
        {
            var stackTrace = ProcessStackTrace( log.StackTrace, out var igoreLogData );
            if( igoreLogData )
                return;

            _logger.LogTrace( "{StartTime}, {Duration}, {MethodName}, {Parameters}, {Exception}, {StackTrace}",
                log.StartTime,
                log.Duration,
                log.MethodName,
                String.Join( ", ", log.Parameters ),
                log.Exception,
                stackTrace );
        }

        /// <summary>
        /// A frame without a declaring type is skipped, while a type with no namespace is kept; the
        /// namespace checks are plain prefix matches.
        /// </summary>
        private static bool SkipStackFrame( EnhancedStackFrame frame )
        {
            var type = frame.MethodInfo.DeclaringType;
            if( type == null )
                return true;

            if( type.Name == "TaskSyncCall" )
                return true;

            var namespaceName = type.Namespace;
            if( namespaceName == null )
                return false;

            return namespaceName.StartsWith( "System" ) ||
                   namespaceName.StartsWith( "MS" ) ||
                   namespaceName.StartsWith( "SelroLia.DOCs.RPC" ) ||
                   namespaceName.StartsWith( "SelroLia.DOCs.GRPC" ) ||
                   namespaceName.StartsWith( "Grpc.Core.Internal" );
        }

        /// <summary>
        /// Matches MoveNextAsync by method name only, on declaring types that pass IsInherit
        /// against the open generic ResponseReader&lt;&gt;.
        /// </summary>
        private static bool IgnoreLogData( EnhancedStackFrame frame )
        {
            var type = frame.MethodInfo.DeclaringType;
            if( type == null )
                return false;

            return type.IsInherit( typeof( ResponseReader<> ) ) && frame.MethodInfo.MethodBase.Name == nameof( ResponseReader<string>.MoveNextAsync );
        }

        /// <summary>
        /// The first kept frame, and each kept frame after one or more skipped ones, gets the
        /// prefix "...at "; a frame right after a kept frame gets "   at ", and kept frames are
        /// joined by newlines. Example: frames System.A, App.B, App.C, System.D, App.E give "...at
        /// B", "   at C", "...at E" on three lines.
        /// </summary>
        private static string ProcessStackTrace( in StackTrace stackTrace, out bool igoreLogData )
        {
            igoreLogData = false;

            var enhancedStackTrace = new EnhancedStackTrace( stackTrace );
            var stringBuilder = new StringBuilder( 255 );

            var frames = (EnhancedStackFrame[])enhancedStackTrace.GetFrames();
            var framesLength = frames.Length;

            var isAppendLine = false;
            var appendPreLine = true;

            for( var i = 0; i < framesLength; ++i )
            {
                var frame = frames[ i ];
                // The ignore check comes before the skip check, so it also sees frames that
                // SkipStackFrame would drop.
                if( IgnoreLogData( frame ) )
                {
                    igoreLogData = true;
                    return String.Empty;
                }

                if( SkipStackFrame( frame ) )
                {
                    appendPreLine = true;
                    continue;
                }

                if( isAppendLine )
                {
                    stringBuilder.Append( Environment.NewLine );
                }
                else
                {
                    isAppendLine = true;
                }

                if( appendPreLine )
                {
                    stringBuilder.Append( "...at " );
                }
                else
                {
                    stringBuilder.Append( "   at " );
                }

                frame.MethodInfo.Append( stringBuilder );
                appendPreLine = false;
            }

            return stringBuilder.ToString();
        }
    }
}
