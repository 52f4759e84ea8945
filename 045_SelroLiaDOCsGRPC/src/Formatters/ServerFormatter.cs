/*
 * Base for per-service formatters that create or bind a gRPC server definition. The static
 * constructor builds the formatter for T once per closed type through ServerFormatterResolver. If
 * building throws, an ErrorServerFormatter<T> holding the exception is stored instead, so a
 * failure surfaces through Default rather than as a type initialisation error.
 */
namespace SelroLia.DOCs.GRPC.Formatters
{
    using System;
    
    using Grpc.Core;
    
    using SelroLia.DOCs.GRPC.Communication;
    using SelroLia.DOCs.GRPC.InstanceHolder;
    using SelroLia.DOCs.RPC.Generator;
    using SelroLia.DOCs.RPC.Server;
    
    public abstract class ServerFormatter<T> : IServerFormatter
    {
        public static ServerFormatter<T> Default { get; }

        static ServerFormatter()
        {
            object value;
            try
            {
                value = ServerFormatterResolver.GetBuiltinFormatter<T>();
            }
            catch (Exception error)
            {
                value = new ErrorServerFormatter<T>(error);
            }

            Default = (ServerFormatter<T>)value;
        }

        public ServerFormatter()
        {
        }

        public abstract ServerServiceDefinition CreateServerDefinition(
            SessionCache sessions,
            ServerBuildSettings settings,
            IChannelsHolder channelsHolder);

        public abstract void Bind(
            SessionCache sessions,
            ServerBuildSettings settings,
            ServiceBinderBase binder,
            IChannelsHolder channelsHolder);
    }
}
