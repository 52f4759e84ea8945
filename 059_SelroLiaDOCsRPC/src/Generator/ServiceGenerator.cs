/*
 * Turns a service description string into C# source text that declares an abstract client class
 * and an abstract server class for that service. Build switches the process default and current
 * thread cultures to ru-ru, runs BuildCore, and then restores all four culture settings. BuildCore
 * parses the text into ServiceData and writes the usings, the namespace and the open client class.
 * It then sends each operation, by its OperationType, to a builder that appends client members to
 * one StringBuilder and server members to another. BuildServerPart closes the client class and
 * appends the server class with the collected server text, so server members reach the output only
 * through that final step.
 */
namespace SelroLia.DOCs.RPC.Generator
{
    #region Using Directives

    using System;
    using System.Globalization;
    using System.Linq;
    using System.Text;
    using System.Threading;

    using SelroLia.DOCs.Common.Extensions;
    using SelroLia.DOCs.RPC.Services;

    #endregion

    /// <summary>
    /// Генератор серверных и клиентских частей сервиса.
    /// </summary>
    public static class ServiceGenerator
    {
        #region Static Members

        /// <summary>
        /// Возвращает серверную и клиентскую часть сервиса преобразованного в файл.
        /// </summary>
        /// <param name="service">Сервис.</param>
        /// <exception cref="ArgumentNullException"><paramref name="service"/> - <see langword="null"/>.</exception>
        public static string Build(string service)
        {
            // Empty strings are rejected too, and both cases raise ArgumentNullException before
            // any culture setting is touched, so nothing needs restoring on this path.
            if (String.IsNullOrEmpty(service))
            {
                throw new ArgumentNullException(nameof(service));
            }

            // All four culture settings are captured first so the finally block can put back
            // exactly what was there. The two DefaultThreadCurrent values are process-wide and are
            // null when no default was ever set, in which case null is restored.
            CultureInfo defaultThreadCurrentCulture = CultureInfo.DefaultThreadCurrentCulture;
            CultureInfo defaultThreadCurrentUICulture = CultureInfo.DefaultThreadCurrentUICulture;
            CultureInfo currentCulture = Thread.CurrentThread.CurrentCulture;
            CultureInfo currentUICulture = Thread.CurrentThread.CurrentUICulture;
            // One culture object serves all four settings, so string comparison and formatting
            // during generation follow ru-ru. The sorting of usings in BuildBeginPart and the
            // culture-sensitive StartsWith check for "remarks:" both run under it.
            CultureInfo newCulture = new CultureInfo("ru-ru");

            // The process defaults apply to any thread that starts without an explicit culture
            // while generation runs, not only to the calling thread.
            CultureInfo.DefaultThreadCurrentCulture = newCulture;
            CultureInfo.DefaultThreadCurrentUICulture = newCulture;
            Thread.CurrentThread.CurrentCulture = newCulture;
            Thread.CurrentThread.CurrentUICulture = newCulture;

            // BuildCore's result is returned only after the finally block has restored the
            // cultures, and an exception from parsing or from an unsupported operation type still
            // passes through the restore.
            try
            {
                return BuildCore(service);
            }
            finally
            {
                // Restoring the defaults before the thread values mirrors the order in which they
                // were set; each setting is independent, so all four must be written back.
                CultureInfo.DefaultThreadCurrentCulture = defaultThreadCurrentCulture;
                CultureInfo.DefaultThreadCurrentUICulture = defaultThreadCurrentUICulture;
                Thread.CurrentThread.CurrentCulture = currentCulture;
                Thread.CurrentThread.CurrentUICulture = currentUICulture;
            }
        }

        /// <summary>
        /// Expects Build to have set the culture. The order of the phases matters: BuildBeginPart
        /// leaves the client class open, the per-operation builders run in between, and
        /// BuildServerPart closes it.
        /// </summary>
        private static string BuildCore(string service)
        {
            // Parsing of the raw service text happens inside ServiceData; everything after this
            // reads its properties and writes through data.Builder and data.ServerBuilder.
            ServiceData data = new ServiceData(service);

            // A blank or whitespace-only service comment falls back to the service name, so the
            // generated summaries quote the name instead.
            string serviceComment = String.IsNullOrWhiteSpace(data.ServiceComment) ? data.ServiceInfo.Name : data.ServiceComment;
            // Stays null unless a line beginning with "remarks:" is found, in which case both
            // class headers get a remarks element.
            string serviceCommentRemarks = null;

            // Only a line feed triggers the split. A single-line comment is used whole, even if it
            // begins with "remarks:".
            if (serviceComment.Contains('\n'))
            {
                // Splitting on both '\r' and '\n' with empty entries removed handles CRLF and LF
                // text alike. Each remaining line either sets the remarks or replaces the title,
                // so the last line of each kind wins. For example, "Orders\r\nremarks:
                // beta\r\nOrder service" yields the title "Order service" and the remarks "beta".
                // If every line is a remarks line, the title keeps the original multi-line text.
                foreach (string value in serviceComment.Split(new[] { '\n', '\r' }, StringSplitOptions.RemoveEmptyEntries))
                {
                    if (value.StartsWith("remarks:"))
                    {
                        // Only whitespace right after the prefix is removed; trailing spaces stay
                        // in the remarks text.
                        serviceCommentRemarks = value.Substring("remarks:".Length).TrimStart();
                    }
                    else
                    {
                        serviceComment = value;
                    }
                }
            }

            // Writes the sorted usings, the file-scoped namespace and the open client class
            // header, with the constructor and Info property when this is the main part.
            BuildBeginPart(data, data.Builder, serviceComment, serviceCommentRemarks);

            // Operations are emitted in the order ServiceData lists them, and each builder writes
            // both the client and the server text for its operation, so members appear in the same
            // order in both classes.
            foreach (OperationData operation in data.Operations)
            {
                switch (operation.OperationType)
                {
                    case OperationType.Unary:
                        BuildUnaryOperation(operation);
                        break;

                    case OperationType.ClientStreaming:
                        BuildClientStreamingOperation(operation);
                        break;

                    case OperationType.ServerStreaming:
                        BuildServerStreamingOperation(operation);
                        break;

                    case OperationType.DuplexStreaming:
                        BuildDuplexStreamingOperation(operation);
                        break;

                    case OperationType.Notify:
                        BuildNotifyOperation(operation);
                        break;

                    case OperationType.Feedback:
                        BuildFeedbackOperation(operation);
                        break;

                    case OperationType.RequestMessage:
                        BuildRequestMessageOperation(operation);
                        break;

                    case OperationType.ResponseMessage:
                        BuildResponseMessageOperation(operation);
                        break;

                    case OperationType.DuplexMessage:
                        BuildDuplexMessageOperation(operation);
                        break;

                    // Any OperationType without a case aborts the whole generation with
                    // NotSupportedException carrying the value's EnumToString text, and no partial
                    // output is returned.
                    default:
                        throw new NotSupportedException(operation.OperationType.EnumToString());
                }
            }

            // Runs after all operations so that data.ServerBuilder already holds every server
            // member when it is copied into the result.
            BuildServerPart(
                data.Builder,
                data.ServerBuilder,
                serviceComment,
                serviceCommentRemarks,
                data.ServiceInfo,
                data.Partial,
                data.IsMain);

            // The returned string is the whole file: usings, namespace, client class and server
            // class.
            return data.Builder.ToString();
        }

        /// <summary>
        /// For a unary call, the client gets a synchronous virtual wrapper plus an abstract async
        /// method, or a single abstract synchronous method for one-way operations. The server gets
        /// one abstract method that takes ServerCallContext.
        /// </summary>
        private static void BuildUnaryOperation(OperationData data)
        {
            StringBuilder builder = data.Builder;
            StringBuilder serverBuilder = data.ServerBuilder;

            // The literal "void" is the only result type treated as having no value; it turns
            // ValueTask<T> into plain ValueTask in the async signatures.
            bool resultVoid = data.ResultType == "void";

            data.BuildStartMethodComment(builder, false, false, false, true);

            // One-way operations get no Async variant and no TaskSyncCall wrapper; their
            // synchronous signature is abstract and keeps the declared result type.
            if (data.IsOneWay)
            {
                builder
                    .Append("    [IsOneWayOperation]\r\n")
                    .Append("    [AttachedTo(nameof(")
                    .Append(data.ServiceName).Append("Server.")
                    .Append(data.MethodName)
                    .Append("))]\r\n")
                    .Append("    public abstract ").Append(data.ResultType).Append(' ')
                    .Append(data.MethodName).Append('(')
                    .Append(data.ParameterString).Append("ClientCallContext context = null);");
            }
            else
            {
                // ParameterString is written directly before the context parameter, so it must be
                // empty or end with its own separator. The defaulted context parameter stays last,
                // as C# requires for optional parameters.
                builder
                    .Append("    [AttachedTo(nameof(")
                    .Append(data.ServiceName).Append("Server.")
                    .Append(data.MethodName)
                    .Append("))]\r\n")
                    .Append("    public virtual ").Append(data.ResultType).Append(' ').Append(data.MethodName)
                    .Append('(').Append(data.ParameterString).Append("ClientCallContext context = null)\r\n")
                    .Append("        => TaskSyncCall.Execute(").Append(data.MethodName).Append("Async, ");

                // Only the parameter names (the second tuple item) are forwarded, each followed by
                // ", ". For example, the names id and name give "TaskSyncCall.Execute(GetAsync,
                // id, name, context);".
                foreach ((string _, string parameterName, string _) in data.Parameters)
                {
                    builder.Append(parameterName).Append(", ");
                }

                builder.Append("context);\r\n\r\n");

                data.BuildMethodComment(builder, false, false, false, true);

                builder
                    .Append("    [AttachedTo(nameof(")
                    .Append(data.ServiceName).Append("Server.")
                    .Append(data.MethodName)
                    .Append("))]\r\n")
                    .Append("    public abstract ValueTask");

                // With ResultType "int" this writes "ValueTask<int> GetAsync("; with "void" it
                // writes just "ValueTask GetAsync(".
                if (resultVoid)
                {
                    builder.Append(' ');
                }
                else
                {
                    builder.Append('<').Append(data.ResultType).Append("> ");
                }

                builder.Append(data.MethodName).Append("Async(")
                    .Append(data.ParameterString).Append("ClientCallContext context = null);");
            }

            // Server members go to the separate server builder, whose content BuildServerPart
            // appends after the client class.
            data.BuildStartMethodComment(serverBuilder, false, false, false, true);

            // The server keeps the one-way marker but, unlike the client, still declares an
            // asynchronous ValueTask method.
            if (data.IsOneWay)
            {
                serverBuilder.Append("    [IsOneWayOperation]\r\n");
            }

            // Each server member attaches to its client counterpart through
            // nameof(<Service>Client.<Method>), mirroring the client's reference to the server
            // class.
            serverBuilder
                .Append("    [AttachedTo(nameof(")
                .Append(data.ServiceName).Append("Client.")
                .Append(data.MethodName)
                .Append("))]\r\n")
                .Append("    public abstract ValueTask");

            if (resultVoid)
            {
                serverBuilder.Append(' ');
            }
            else
            {
                serverBuilder.Append('<').Append(data.ResultType).Append("> ");
            }

            // ParameterStringWithoutDefaults is used because server signatures end with a required
            // ServerCallContext, and C# does not allow an optional parameter before a required
            // one.
            serverBuilder.Append(data.MethodName).Append('(')
                .Append(data.ParameterStringWithoutDefaults).Append("ServerCallContext context);");
        }

        /// <summary>
        /// For client streaming, the client gets an abstract factory for a StreamingCall, and the
        /// server reads requests from a RequestReader and returns one result.
        /// </summary>
        private static void BuildClientStreamingOperation(OperationData data)
        {
            StringBuilder builder = data.Builder;
            StringBuilder serverBuilder = data.ServerBuilder;

            // The request element type is the first item of the first parameter, so the operation
            // needs at least one parameter. Further parameters are not written into either
            // signature.
            string requestType = data.Parameters[0].Item1;

            data.BuildStartMethodComment(builder, false, false, false, true);

            builder
                .Append("    [AttachedTo(nameof(")
                .Append(data.ServiceName).Append("Server.")
                .Append(data.MethodName)
                .Append("))]\r\n")
                .Append("    public abstract StreamingCall<").Append(requestType).Append(", ").Append(data.ResultType).Append("> ")
                .Append(data.MethodName)
                .Append("(ClientCallContext context = null);");

            data.BuildStartMethodComment(serverBuilder, true, false, false, true);

            serverBuilder
                .Append("    [AttachedTo(nameof(")
                .Append(data.ServiceName).Append("Client.")
                .Append(data.MethodName)
                .Append("))]\r\n")
                .Append("    public abstract ValueTask<").Append(data.ResultType).Append("> ")
                .Append(data.MethodName).Append("(RequestReader<").Append(requestType).Append("> request, ServerCallContext context);");
        }

        /// <summary>
        /// For server streaming, the client receives a ResponseReader, either synchronously or
        /// through ValueTask. The server writes results into a ResponseWriter and returns plain
        /// ValueTask.
        /// </summary>
        private static void BuildServerStreamingOperation(OperationData data)
        {
            StringBuilder builder = data.Builder;
            StringBuilder serverBuilder = data.ServerBuilder;

            data.BuildStartMethodComment(builder, false, false, false, true);

            builder
                .Append("    [AttachedTo(nameof(")
                .Append(data.ServiceName).Append("Server.")
                .Append(data.MethodName)
                .Append("))]\r\n")
                .Append("    public virtual ResponseReader<").Append(data.ResultType).Append("> ").Append(data.MethodName)
                .Append('(').Append(data.ParameterString).Append("ClientCallContext context = null)\r\n")
                .Append("        => TaskSyncCall.Execute(").Append(data.MethodName).Append("Async, ");

            // The forwarded argument list is built the same way as for unary calls: each parameter
            // name followed by ", ", then the context.
            foreach ((string _, string parameterName, string _) in data.Parameters)
            {
                builder.Append(parameterName).Append(", ");
            }

            builder.Append("context);\r\n\r\n");

            data.BuildMethodComment(builder, false, false, false, true);

            builder
                .Append("    [AttachedTo(nameof(")
                .Append(data.ServiceName).Append("Server.")
                .Append(data.MethodName)
                .Append("))]\r\n")
                .Append("    public abstract ValueTask<ResponseReader<").Append(data.ResultType).Append(">> ").Append(data.MethodName)
                .Append("Async(").Append(data.ParameterString).Append("ClientCallContext context = null);");

            // The separator before the server member is written explicitly here: one line break
            // for the first operation and a blank line otherwise.
            serverBuilder.Append(data.IsFirstOperation ? "\r\n" : "\r\n\r\n");

            data.BuildMethodComment(serverBuilder, false, true, false, true);

            // Request parameters come first without defaults, then the ResponseWriter, then
            // ServerCallContext. The declared result type becomes the writer's element type rather
            // than a return value.
            serverBuilder
                .Append("    [AttachedTo(nameof(")
                .Append(data.ServiceName).Append("Client.")
                .Append(data.MethodName)
                .Append("))]\r\n")
                .Append("    public abstract ValueTask ").Append(data.MethodName).Append('(')
                .Append(data.ParameterStringWithoutDefaults).Append("ResponseWriter<").Append(data.ResultType).Append("> response, ServerCallContext context);");
        }

        /// <summary>
        /// For duplex streaming, the client gets an abstract DuplexStreamingCall factory that takes
        /// only the context. The server gets a RequestReader and a ResponseWriter in one ValueTask
        /// method.
        /// </summary>
        private static void BuildDuplexStreamingOperation(OperationData data)
        {
            StringBuilder builder = data.Builder;
            StringBuilder serverBuilder = data.ServerBuilder;

            // As with client streaming, the first parameter's type is the request element type,
            // and other parameters are ignored.
            string requestType = data.Parameters[0].Item1;

            data.BuildStartMethodComment(builder, false, false, false, true);

            builder
                .Append("    [AttachedTo(nameof(")
                .Append(data.ServiceName).Append("Server.")
                .Append(data.MethodName)
                .Append("))]\r\n")
                .Append("    public abstract DuplexStreamingCall<").Append(requestType).Append(", ").Append(data.ResultType).Append("> ")
                .Append(data.MethodName)
                .Append("(ClientCallContext context = null);");

            data.BuildStartMethodComment(serverBuilder, true, true, false, true);

            serverBuilder
                .Append("    [AttachedTo(nameof(")
                .Append(data.ServiceName).Append("Client.")
                .Append(data.MethodName)
                .Append("))]\r\n")
                .Append("    public abstract ValueTask ").Append(data.MethodName)
                .Append("(RequestReader<").Append(requestType).Append("> request, ResponseWriter<").Append(data.ResultType).Append("> response, ServerCallContext context);");
        }

        /// <summary>
        /// A notify operation becomes a client event, raised through a protected Raise method, and
        /// a server NotifyWriter property assigned by a hidden Setup method.
        /// </summary>
        private static void BuildNotifyOperation(OperationData data)
        {
            StringBuilder builder = data.Builder;
            StringBuilder serverBuilder = data.ServerBuilder;

            bool resultVoid = data.ResultType == "void";
            // The member name is the text after position MethodIndex in the raw operation,
            // trimmed. For example, with Operation "notify Changed" and MethodIndex 6,
            // Substring(7, 14 - 6 - 1) gives "Changed". MethodName is not used in this method.
            string property = data.Operation.Substring(data.MethodIndex + 1, data.Operation.Length - data.MethodIndex - 1).Trim();

            // Notify members write their own leading separator: a line break for the first
            // operation and a blank line otherwise.
            builder.Append(data.IsFirstOperation ? "\r\n" : "\r\n\r\n")
                .Append("    protected void Raise").Append(property).Append('(');

            if (!resultVoid)
            {
                builder.Append(data.ResultType).Append(" data");
            }

            // A void result makes Raise parameterless and passes EventArgs.Empty; otherwise the
            // data argument is passed on. The null-conditional call means raising with no
            // subscribers does nothing.
            builder
                .Append(")\r\n")
                .Append("        => ").Append(property).Append("?.Invoke(this, ").Append(resultVoid ? "EventArgs.Empty" : "data").Append(");\r\n\r\n");

            data.BuildMethodComment(builder, false, false, false, false);

            // A void result gives plain EventHandler; any other result type gives EventHandler<T>,
            // with T as the payload type.
            builder
                .Append("    public event EventHandler");

            if (!resultVoid)
            {
                builder.Append('<').Append(data.ResultType).Append('>');
            }

            builder
                .Append(' ').Append(property).Append(';');

            // Setup is hidden from designers and IntelliSense, and the generated body rejects a
            // null writer with ArgumentNullException before assigning the property.
            serverBuilder.Append(data.IsFirstOperation ? "\r\n" : "\r\n\r\n")
                .Append("    /// <summary>Для внутреннего использования</summary>\r\n")
                .Append("    [Browsable(false), EditorBrowsable(EditorBrowsableState.Never)]\r\n")
                .Append("    public void Setup").Append(property).Append("(NotifyWriter");

            if (!resultVoid)
            {
                serverBuilder.Append('<').Append(data.ResultType).Append('>');
            }

            serverBuilder
                .Append(" notify)\r\n")
                .Append("        => ").Append(property).Append(" = notify ?? throw new ArgumentNullException(nameof(notify));\r\n\r\n");

            data.BuildMethodComment(serverBuilder, false, false, false, false);

            // The private setter means only code inside the class, such as Setup, can assign the
            // writer.
            serverBuilder
                .Append("    public NotifyWriter");

            if (!resultVoid)
            {
                serverBuilder.Append('<').Append(data.ResultType).Append('>');
            }

            serverBuilder
                .Append(' ').Append(property).Append(" { get; private set; }");
        }

        /// <summary>
        /// A feedback operation works like notify but returns a value. The client raises a
        /// TaskEventHandler event and gets back a ValueTask result, and the server holds a
        /// FeedbackWriter set through Setup.
        /// </summary>
        private static void BuildFeedbackOperation(OperationData data)
        {
            StringBuilder builder = data.Builder;
            StringBuilder serverBuilder = data.ServerBuilder;

            // The first parameter supplies the request type, so at least one parameter is
            // required. Unlike notify, the member name here is MethodName.
            string requestType = data.Parameters[0].Item1;

            // When no handler is attached, the null-conditional Invoke yields null, and "??
            // default" returns a default ValueTask<TResult>, which is already completed with the
            // result type's default value.
            builder.Append(data.IsFirstOperation ? "\r\n" : "\r\n\r\n")
                .Append("    protected ValueTask<").Append(data.ResultType).Append("> Raise").Append(data.MethodName).Append('(').Append(requestType).Append(" data)\r\n")
                .Append("        => ").Append(data.MethodName).Append("?.Invoke(this, data) ?? default;\r\n\r\n");

            data.BuildMethodComment(builder, false, false, false, false);

            builder
                .Append("    public event TaskEventHandler").Append('<').Append(requestType).Append(", ").Append(data.ResultType).Append("> ")
                .Append(data.MethodName).Append(';');

            // The writer parameter is named notify here as well, and the generated body throws
            // ArgumentNullException for a null argument.
            serverBuilder.Append(data.IsFirstOperation ? "\r\n" : "\r\n\r\n")
                .Append("    /// <summary>Для внутреннего использования</summary>\r\n")
                .Append("    [Browsable(false), EditorBrowsable(EditorBrowsableState.Never)]\r\n")
                .Append("    public void Setup").Append(data.MethodName).Append("(FeedbackWriter<").Append(requestType).Append(", ").Append(data.ResultType).Append('>');

            serverBuilder
                .Append(" notify)\r\n")
                .Append("        => ").Append(data.MethodName).Append(" = notify ?? throw new ArgumentNullException(nameof(notify));\r\n\r\n");

            data.BuildMethodComment(serverBuilder, false, false, false, false);

            // The private setter keeps assignment inside the class, with Setup as the generated
            // way in.
            serverBuilder
                .Append("    public FeedbackWriter<").Append(requestType).Append(", ").Append(data.ResultType).Append("> ").Append(data.MethodName).Append(" { get; private set; }");
        }

        /// <summary>
        /// A request message sends a Stream alongside ordinary parameters. Both client methods and
        /// the server method put the stream after the parameters and before the context.
        /// </summary>
        private static void BuildRequestMessageOperation(OperationData data)
        {
            StringBuilder builder = data.Builder;
            StringBuilder serverBuilder = data.ServerBuilder;

            bool resultVoid = data.ResultType == "void";

            data.BuildStartMethodComment(builder, false, false, true, true);

            // ParameterStringWithoutDefaults is needed on the client too, because the required
            // Stream parameter follows the ordinary ones. The stream is named StreamName, or
            // "stream" when that is null.
            builder
                .Append("    [AttachedTo(nameof(")
                .Append(data.ServiceName).Append("Server.")
                .Append(data.MethodName)
                .Append("))]\r\n")
                .Append("    public virtual ").Append(data.ResultType).Append(' ').Append(data.MethodName)
                .Append('(').Append(data.ParameterStringWithoutDefaults).Append("Stream ").Append(data.StreamName ?? "stream").Append(", ClientCallContext context = null)\r\n")
                .Append("        => TaskSyncCall.Execute(").Append(data.MethodName).Append("Async, ");

            foreach ((string _, string parameterName, string _) in data.Parameters)
            {
                builder.Append(parameterName).Append(", ");
            }

            // The stream name passed here must match the one in the signature, which is why every
            // signature and call repeats the same StreamName ?? "stream" expression.
            builder.Append(data.StreamName ?? "stream").Append(", context);\r\n\r\n");

            data.BuildMethodComment(builder, false, false, true, true);

            builder
                .Append("    [AttachedTo(nameof(")
                .Append(data.ServiceName).Append("Server.")
                .Append(data.MethodName)
                .Append("))]\r\n")
                .Append("    public abstract ValueTask");

            if (resultVoid)
            {
                builder.Append(' ');
            }
            else
            {
                builder.Append('<').Append(data.ResultType).Append("> ");
            }

            builder.Append(data.MethodName).Append("Async(")
                .Append(data.ParameterStringWithoutDefaults).Append("Stream ").Append(data.StreamName ?? "stream")
                .Append(", ClientCallContext context = null);");

            // The server mirrors the client's async signature but takes ServerCallContext with no
            // default.
            data.BuildStartMethodComment(serverBuilder, false, false, true, true);

            serverBuilder
                .Append("    [AttachedTo(nameof(")
                .Append(data.ServiceName).Append("Client.")
                .Append(data.MethodName)
                .Append("))]\r\n")
                .Append("    public abstract ValueTask");

            if (resultVoid)
            {
                serverBuilder.Append(' ');
            }
            else
            {
                serverBuilder.Append('<').Append(data.ResultType).Append("> ");
            }

            serverBuilder.Append(data.MethodName).Append('(')
                .Append(data.ParameterStringWithoutDefaults).Append("Stream ").Append(data.StreamName ?? "stream")
                .Append(", ServerCallContext context);");
        }

        /// <summary>
        /// A response message returns data as a Stream when the result type is "void", and as
        /// Message&lt;T&gt; otherwise. The client gets sync and async forms, and the server gets
        /// one async method.
        /// </summary>
        private static void BuildResponseMessageOperation(OperationData data)
        {
            StringBuilder builder = data.Builder;
            StringBuilder serverBuilder = data.ServerBuilder;

            bool resultVoid = data.ResultType == "void";

            data.BuildStartMethodComment(builder, false, false, false, true);

            builder
                .Append("    [AttachedTo(nameof(")
                .Append(data.ServiceName).Append("Server.")
                .Append(data.MethodName)
                .Append("))]\r\n")
                .Append("    public virtual ");

            // Here "void" does not mean no result; it selects a raw Stream as the returned value.
            if (resultVoid)
            {
                builder.Append("Stream");
            }
            else
            {
                builder.Append("Message<").Append(data.ResultType).Append('>');
            }

            builder.Append(' ').Append(data.MethodName)
                .Append('(').Append(data.ParameterString).Append("ClientCallContext context = null)\r\n")
                .Append("        => TaskSyncCall.Execute(").Append(data.MethodName).Append("Async, ");

            foreach ((string _, string parameterName, string _) in data.Parameters)
            {
                builder.Append(parameterName).Append(", ");
            }

            builder.Append("context);\r\n\r\n");

            data.BuildMethodComment(builder, false, false, false, true);

            builder
                .Append("    [AttachedTo(nameof(")
                .Append(data.ServiceName).Append("Server.")
                .Append(data.MethodName)
                .Append("))]\r\n")
                .Append("    public abstract ValueTask<");

            // The async return type is ValueTask<Stream> or ValueTask<Message<T>>, so unlike unary
            // calls this method always produces the generic ValueTask.
            if (resultVoid)
            {
                builder.Append("Stream");
            }
            else
            {
                builder.Append("Message<").Append(data.ResultType).Append('>');
            }

            builder.Append("> ").Append(data.MethodName)
                .Append("Async(")
                .Append(data.ParameterString).Append("ClientCallContext context = null);");

            // As with server streaming, the separator is written explicitly before
            // BuildMethodComment.
            serverBuilder.Append(data.IsFirstOperation ? "\r\n" : "\r\n\r\n");

            data.BuildMethodComment(serverBuilder, false, false, false, true);

            serverBuilder
                .Append("    [AttachedTo(nameof(")
                .Append(data.ServiceName).Append("Client.")
                .Append(data.MethodName)
                .Append("))]\r\n")
                .Append("    public abstract ValueTask<");

            if (resultVoid)
            {
                serverBuilder.Append("Stream");
            }
            else
            {
                serverBuilder.Append("Message<").Append(data.ResultType).Append('>');
            }

            // The server method returns the same Stream or Message<T> wrapper as the client's
            // async method and takes ServerCallContext last.
            serverBuilder.Append("> ").Append(data.MethodName)
                .Append('(')
                .Append(data.ParameterStringWithoutDefaults)
                .Append("ServerCallContext context);");
        }

        /// <summary>
        /// A duplex message combines both directions: a Stream goes in after the ordinary
        /// parameters, and a Stream or Message&lt;T&gt; comes back. This holds for the client sync,
        /// client async and server signatures.
        /// </summary>
        private static void BuildDuplexMessageOperation(OperationData data)
        {
            StringBuilder builder = data.Builder;
            StringBuilder serverBuilder = data.ServerBuilder;

            bool resultVoid = data.ResultType == "void";

            data.BuildStartMethodComment(builder, false, false, true, true);

            builder
                .Append("    [AttachedTo(nameof(")
                .Append(data.ServiceName).Append("Server.")
                .Append(data.MethodName)
                .Append("))]\r\n")
                .Append("    public virtual ");

            if (resultVoid)
            {
                builder.Append("Stream");
            }
            else
            {
                builder.Append("Message<").Append(data.ResultType).Append('>');
            }

            // Defaults are dropped for the same reason as in request messages: the Stream
            // parameter is required and follows the ordinary parameters.
            builder.Append(' ').Append(data.MethodName)
                .Append('(').Append(data.ParameterStringWithoutDefaults).Append("Stream ").Append(data.StreamName ?? "stream").Append(", ClientCallContext context = null)\r\n")
                .Append("        => TaskSyncCall.Execute(").Append(data.MethodName).Append("Async, ");

            foreach ((string _, string parameterName, string _) in data.Parameters)
            {
                builder.Append(parameterName).Append(", ");
            }

            builder.Append(data.StreamName ?? "stream").Append(", context);\r\n\r\n");

            data.BuildMethodComment(builder, false, false, true, true);

            builder
                .Append("    [AttachedTo(nameof(")
                .Append(data.ServiceName).Append("Server.")
                .Append(data.MethodName)
                .Append("))]\r\n")
                .Append("    public abstract ValueTask<");

            if (resultVoid)
            {
                builder.Append("Stream");
            }
            else
            {
                builder.Append("Message<").Append(data.ResultType).Append('>');
            }

            builder.Append("> ").Append(data.MethodName)
                .Append("Async(")
                .Append(data.ParameterStringWithoutDefaults).Append("Stream ").Append(data.StreamName ?? "stream")
                .Append(", ClientCallContext context = null);");

            // The server form returns ValueTask<Stream> or ValueTask<Message<T>> and takes the
            // parameters, the stream and ServerCallContext.
            data.BuildStartMethodComment(serverBuilder, false, false, true, true);

            serverBuilder
                .Append("    [AttachedTo(nameof(")
                .Append(data.ServiceName).Append("Client.")
                .Append(data.MethodName)
                .Append("))]\r\n")
                .Append("    public abstract ValueTask<");

            if (resultVoid)
            {
                serverBuilder.Append("Stream");
            }
            else
            {
                serverBuilder.Append("Message<").Append(data.ResultType).Append('>');
            }

            serverBuilder.Append("> ").Append(data.MethodName)
                .Append('(')
                .Append(data.ParameterStringWithoutDefaults).Append("Stream ").Append(data.StreamName ?? "stream")
                .Append(", ServerCallContext context);");
        }

        /// <summary>
        /// Writes the head of the file and leaves the client class brace open, so BuildServerPart
        /// must run later to close it.
        /// </summary>
        private static void BuildBeginPart(ServiceData data, StringBuilder builder, string serviceComment, string serviceCommentRemarks)
        {
            // Usings are sorted with the default string comparer, which is culture-sensitive and
            // so follows the ru-ru culture set by Build. Each entry is written as it is, with only
            // ";" appended.
            foreach (string use in  data.Usings.OrderBy(s => s))
            {
                builder.Append(use).Append(";\r\n");
            }

            // The namespace is written in file-scoped form ("namespace X;"), so the output needs a
            // C# version that supports that syntax.
            builder
                .Append("\r\nnamespace ").Append(data.ServiceInfo.Namespace)
                .Append(";\r\n\r\n")
                .Append("/// <summary>Клиентская часть сервиса \"").Append(serviceComment).Append("\"</summary>");

            if (!String.IsNullOrEmpty(serviceCommentRemarks))
            {
                builder.Append("\r\n/// <remarks>").Append(serviceCommentRemarks).Append("</remarks>");
            }

            // StringBuilder.Append with a null string appends nothing, so a non-partial class gets
            // just "public abstract class".
            builder
                .Append("\r\npublic abstract")
                .Append(data.Partial ? " partial" : null)
                .Append(" class ").Append(data.ServiceInfo.Name).Append("Client : ServiceClient\r\n{");

            // Only the main part declares the constructor and the static Info, so other parts of a
            // partial class don't redeclare them.
            if (data.IsMain)
            {
                builder
                    .Append("\r\n    protected ").Append(data.ServiceInfo.Name).Append("Client(ClientSettings settings) : base(settings) { }\r\n")
                    .Append("\r\n    /// <summary>Описание сервиса</summary>\r\n")
                    .Append("    public static ServiceInfo Info { get; } = new ServiceInfo(\"")
                    .Append(data.ServiceInfo.Namespace).Append("\", \"")
                    .Append(data.ServiceInfo.Name).Append("\", InstanceMode.")
                    .Append(data.ServiceInfo.InstanceMode.EnumToString());

                // TransferMode.None is left out of the ServiceInfo constructor call, so the named
                // transfer argument appears only for other modes.
                if (data.ServiceInfo.TransferMode != TransferMode.None)
                {
                    builder.Append(", transfer: TransferMode.").Append(data.ServiceInfo.TransferMode.EnumToString());
                }

                builder.Append(");");
            }
        }

        /// <summary>
        /// Closes the client class and then writes the server class. The server's Info mirrors the
        /// client's, and its members are the text gathered in serverBuilder.
        /// </summary>
        private static void BuildServerPart(StringBuilder builder, StringBuilder serverBuilder, string serviceComment, string serviceCommentRemarks, ServiceInfo serviceInfo, bool partial, bool isMain)
        {
            // The leading "\r\n}" ends the client class opened in BuildBeginPart, after the last
            // operation's member.
            builder
                .Append("\r\n}\r\n\r\n")
                .Append("/// <summary>Серверная часть сервиса \"").Append(serviceComment).Append("\"</summary>");

            if (!String.IsNullOrEmpty(serviceCommentRemarks))
            {
                builder.Append("\r\n/// <remarks>").Append(serviceCommentRemarks).Append("</remarks>");
            }

            builder
                .Append("\r\npublic abstract")
                .Append(partial ? " partial" : null)
                .Append(" class ").Append(serviceInfo.Name).Append("Server : ServiceServer\r\n{");

            // When isMain is set, the server class gets Info but, unlike the client class, no
            // constructor.
            if (isMain)
            {
                builder
                    .Append("\r\n    /// <summary>Описание сервиса</summary>\r\n")
                    .Append("    public static ServiceInfo Info { get; } = new ServiceInfo(\"")
                    .Append(serviceInfo.Namespace).Append("\", \"")
                    .Append(serviceInfo.Name).Append("\", InstanceMode.")
                    .Append(serviceInfo.InstanceMode.EnumToString());

                if (serviceInfo.TransferMode != TransferMode.None)
                {
                    builder.Append(", transfer: TransferMode.").Append(serviceInfo.TransferMode.EnumToString());
                }

                builder.Append(");");
            }

            // Server members are copied in one step here, so every operation must be processed
            // before this call. The final brace closes the server class and ends the file.
            builder.Append(serverBuilder).Append("\r\n}");
        }

        #endregion
    }
}
