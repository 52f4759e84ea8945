/*
 * Turns a service description text into a namespace, a set of usings, service options and a list
 * of OperationData objects. The constructor reads the text line by line as a state machine over
 * ServiceParts. It first collects using lines until the namespace line, then reads comments and
 * the service header up to its opening brace. At that brace, ProcessServiceName stores the
 * options, the partial flag and the main or non-main status in ServiceInfo. Operation lines, which
 * may span several lines, are kept with their preceding comments and become OperationData only
 * after the scan; every operation shares this instance's Builder and ServerBuilder. BuildUsings
 * runs last, because ParseMethodParameters can still change an operation's type.
 */
namespace SelroLia.DOCs.RPC.Generator
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Text;
    using Services;

    /// <summary>
    /// Предоставляет данные для генерации службы.
    /// </summary>
    internal sealed class ServiceData
    {
        /// <summary>
        /// Raw operation text paired with the comment gathered from the // lines just before it;
        /// the comment is null when no such line precedes the operation.
        /// </summary>
        private readonly List<(string Comment, string Line)> _operations = new List<(string, string)>(16);

        /// <summary>
        /// Инициализирует экземпляр <see cref="ServiceData"/>, заполняя все выходные свойства.
        /// </summary>
        /// <param name="service">Строка для обработки.</param>
        /// <exception cref="InvalidOperationException">
        /// В переданной строке <paramref name="service"/> одна или несколько операции службы или служба
        /// объявлена неверно.
        /// </exception>
        /// <exception cref="ArgumentNullException">
        /// Не указано имя объявленной службы.
        /// </exception>
        public ServiceData(string service)
        {
            #region Runtime Data
            // Parsing moves forward only: usings, then a namespace line, then the service header,
            // then operations, then EndService.
            ServiceParts part = ServiceParts.Usings;
            string serviceComment = null;
            StringBuilder operationBuilder = new StringBuilder();
            StringBuilder serviceNameBuilder = new StringBuilder();
            #endregion

            // The split uses Environment.NewLine exactly and keeps empty entries; blank and
            // whitespace-only lines are skipped after trimming.
            string[] lines = service.Split(new[] { Environment.NewLine }, StringSplitOptions.None);
            foreach (string lineWithSpace in lines)
            {
                string line = lineWithSpace.Trim();
                if (string.IsNullOrEmpty(line))
                    continue;

                switch (part)
                {
                    case ServiceParts.Usings:
                    {
                        // In this state any line other than a using or namespace line throws, //
                        // comments included.
                        if (line.StartsWith("using "))
                        {
                            // The trailing semicolon is stripped so the stored form "using X"
                            // matches the entries BuildUsings adds, letting the HashSet merge
                            // duplicates.
                            if (line[line.Length - 1] == ';')
                                line = line.Substring(0, line.Length - 1);

                            Usings.Add(line);
                        }
                        else if (line.StartsWith("namespace "))
                        {
                            ServiceNamespace = line.Substring("namespace ".Length).Trim();
                            if (ServiceNamespace.Length == 0)
                                throw new InvalidOperationException(line);

                            part = ServiceParts.Service;
                        }
                        else throw new InvalidOperationException(line);

                        break;
                    }
                    case ServiceParts.Service:
                    {
                        // Comments before the header accumulate; lines that are neither comments
                        // nor a service header are ignored in this state.
                        if (line.StartsWith("//"))
                        {
                            ProcessComment(line, ref serviceComment);
                            break;
                        }

                        if (line.StartsWith("service "))
                        {
                            line = line.Substring("service ".Length);
                            // A space is put before each header fragment so that fragments from
                            // several lines stay separated; ProcessServiceName trims the outer
                            // spaces.
                            serviceNameBuilder.Append(' ');
                            serviceNameBuilder.Append(line);

                            // Once the header reaches its brace, the gathered comment becomes
                            // ServiceComment and serviceComment is reset so it can collect the
                            // first operation's comment.
                            if (line.Contains("{"))
                            {
                                string serviceName = ProcessServiceName(serviceNameBuilder.ToString());
                                serviceNameBuilder.Clear();
                                serviceNameBuilder.Append(serviceName);

                                ServiceComment = serviceComment;
                                serviceComment = null;
                                part = ServiceParts.Operation;
                            }
                            else
                            {
                                // The header continues on the following lines until one of them
                                // contains an opening brace.
                                part = ServiceParts.ServiceLine;
                            }
                        }
                        break;
                    }
                    case ServiceParts.ServiceLine:
                    {
                        serviceNameBuilder.Append(' ');
                        serviceNameBuilder.Append(line);

                        if (line.Contains("{"))
                        {
                            string serviceName = ProcessServiceName(serviceNameBuilder.ToString());
                            serviceNameBuilder.Clear();
                            serviceNameBuilder.Append(serviceName);

                            ServiceComment = serviceComment;
                            serviceComment = null;
                            part = ServiceParts.Operation;
                        }
                        break;
                    }
                    case ServiceParts.Operation:
                    {
                        if (line.StartsWith("//"))
                        {
                            // After the header, serviceComment collects the comment for the next
                            // operation; a comment after the last operation is never attached to
                            // anything.
                            ProcessComment(line, ref serviceComment);
                            break;
                        }

                        // Only a line that is exactly a closing brace ends the service.
                        if (line == "}")
                        {
                            part = ServiceParts.EndService;
                            break;
                        }

                        // Операция службы может быть описана в нескольких строках.

                        if (operationBuilder.Length == 0)
                        {
                            // A multi-line operation starts when a line has an opening parenthesis
                            // without a closing one; its lines are joined with no separator, so
                            // "void Do(int a," and "int b)" become "void Do(int a,int b)".
                            if (line.Contains('(') && !line.Contains(')'))
                            {
                                // Первая строка многострочной операции.

                                operationBuilder.Append(line);
                            }
                            else
                            {
                                // Операция, описанная в одной строке.

                                _operations.Add((serviceComment, line));
                                serviceComment = null;
                            }
                        }
                        else if (line.Contains(')'))
                        {
                            // Последняя строка многострочной операции.

                            operationBuilder.Append(line);
                            // Comment lines found between the parts of a multi-line operation are
                            // also added to serviceComment, so they end up in this operation's
                            // comment.
                            _operations.Add((serviceComment, operationBuilder.ToString()));

                            operationBuilder.Clear();
                            serviceComment = null;
                        }
                        else
                        {
                            // Промежуточная строка многострочной операции.

                            operationBuilder.Append(line);
                        }

                        break;
                    }
                    // Reached only in the EndService state, so any non-empty line after the
                    // closing brace throws.
                    default: throw new InvalidOperationException(line);
                }
            }

            // After a completed header the builder holds only the name returned by
            // ProcessServiceName.
            ServiceName = serviceNameBuilder.ToString();

            // For a main service no operation is marked first, so each one gets two line breaks
            // before its comment; for a non-main service only the first gets a single break.
            bool isFirstOperation = !IsMain;
            // ServiceInfo stays null when no header with an opening brace was found.
            if (ServiceInfo?.Name == null)
                throw new InvalidOperationException("ServiceInfo");

            foreach ((string comment, string line) in _operations)
            {
                OperationData operation =
                    new OperationData(line, isFirstOperation, comment, ServiceInfo.Name, Builder, ServerBuilder);

                // Notify operations have no parameter list, and ParseMethodParameters requires
                // parentheses, so it is skipped and MethodName stays null.
                if (operation.OperationType != OperationType.Notify)
                    operation.ParseMethodParameters();

                Operations.Add(operation);
                isFirstOperation = false;
            }

            BuildUsings();
        }

        /// <summary>
        /// Компоновщик данных, для генерации клиентской части службы.
        /// </summary>
        public StringBuilder Builder { get; } = new StringBuilder(1024);
        /// <summary>
        /// Компоновщик данных, для генерации вспомогательной службы.
        /// </summary>
        public StringBuilder ServerBuilder { get; } = new StringBuilder(1024);
        /// <summary>
        /// Получает список "using" из секции "using".
        /// </summary>
        public HashSet<string> Usings { get; } = new HashSet<string>();
        /// <summary>
        /// Получает разобранные из строки операции.
        /// </summary>
        public List<OperationData> Operations { get; } = new List<OperationData>();
        /// <summary>
        /// Получает признак того, что служба является основной.
        /// <para>
        /// Равен <see langword="false"/>, если имя службы содержит символ <c>.</c>.
        /// </para>
        /// </summary>
        public bool IsMain { get; private set; } = true;

        /// <summary>
        /// Получает указанное пространство имен для генерируемого класса.
        /// </summary>
        public string ServiceNamespace { get; }
        /// <summary>
        /// Получает комментарий к службе, установленный с помощью символов <c>//</c> перед именем службы.
        /// <para>
        /// Если комментарий будет занимать более <c>1</c> строки, то комментарий
        /// компонуется в виде отдельных строк комментария.
        /// </para>
        /// </summary>
        public string ServiceComment { get; }
        /// <summary>
        /// Получает имя класса результирующей службы.
        /// </summary>
        public string ServiceName { get; private set; }
        /// <summary>
        /// Получает информацию о созданной службе.
        /// </summary>
        public ServiceInfo ServiceInfo { get; private set; }
        /// <summary>
        /// Получает признак того, что служба объявлена с модификатором <c>partial</c>.
        /// </summary>
        public bool Partial { get; private set; }

        /// <summary>
        /// Устанавливает комментарий к результирующей службе.
        /// </summary>
        /// <param name="line">Строка для разбора и установки комментария.</param>
        /// <param name="comment">Получает или устанавливает комментарий для результирующей службы.</param>
        private static void ProcessComment(string line, ref string comment)
        {
            // Drops the two slashes. Joining with Environment.NewLine means several // lines yield
            // a comment with line breaks, which BuildMethodComment splits into summary, param,
            // remarks and returns parts.
            line = line.Substring(2).Trim();
            comment = comment is null ? line : comment + Environment.NewLine + line;
        }

        /// <summary>
        /// Разбирает название службы, указанной в строке и опции, указанные в скобках.
        /// </summary>
        /// <param name="serviceName">Строка для разбора.</param>
        /// <returns>Новое имя сервиса.</returns>
        private string ProcessServiceName(string serviceName)
        {
            // These defaults apply when no options are given or a key is absent; if a key appears
            // twice, the last value wins.
            InstanceMode instanceMode = InstanceMode.PerSession;
            TransferMode transferMode = TransferMode.Default;

            // Removes the final character, the opening brace, and trims. Example: "service partial
            // Calc.Math(transfer: Default) {" leaves " partial Calc.Math(transfer: Default) {" in
            // the builder; here it becomes "partial Calc.Math(transfer: Default)", the settings
            // text is "transfer: Default", and the name goes through "partial Calc.Math" (Partial
            // set) and "Calc.Math" to "Calc", with IsMain false.
            serviceName = serviceName.Substring(0, serviceName.Length - 1).Trim();
            int paramIndex = serviceName.IndexOf('(');

            if (paramIndex > -1)
            {
                if (serviceName[serviceName.Length - 1] != ')')
                    throw new InvalidOperationException(ServiceName);

                string settings = serviceName.Substring(paramIndex + 1, serviceName.Length - paramIndex - 2);
                foreach (string setting in settings.Split(','))
                {
                    // Each setting must be exactly one key:value pair; Enum.Parse throws
                    // ArgumentException for a value that is not a member name.
                    string[] settingsParams = setting.Split(':');
                    if (settingsParams.Length != 2)
                        throw new InvalidOperationException(ServiceName);

                    string key = settingsParams[0].Trim();
                    string value = settingsParams[1].Trim();
                    
                    switch (key)
                    {
                        case "instanceMode":
                            instanceMode = (InstanceMode)Enum.Parse(typeof(InstanceMode), value);
                            break;
                        case "transfer":
                            transferMode = (TransferMode)Enum.Parse(typeof(TransferMode), value);
                            break;
                        default:
                            throw new InvalidOperationException(ServiceName);
                    }
                }

                serviceName = serviceName.Substring(0, paramIndex);
            }

            if (serviceName.StartsWith("partial "))
            {
                serviceName = serviceName.Substring("partial ".Length);
                Partial = true;
            }

            // Everything from the first dot onward is dropped, and the service is marked non-main.
            int separator = serviceName.IndexOf('.');
            if (separator > -1)
            {
                serviceName = serviceName.Substring(0, separator);
                IsMain = false;
            }

            serviceName = serviceName.Trim();
            if (serviceName.Length == 0)
                throw new ArgumentNullException(nameof(ServiceName));

            // ServiceNamespace is already set at this point, because the namespace line must come
            // before the header.
            ServiceInfo = new ServiceInfo(ServiceNamespace, serviceName, instanceMode, transferMode);
            return serviceName;
        }

        /// <summary>
        /// Компонует полную коллекцию "using" для совместного использования двух компоновщиков.
        /// </summary>
        private void BuildUsings()
        {
            // This has to run after every ParseMethodParameters call, since that call can turn a
            // Unary operation into RequestMessage, ResponseMessage or DuplexStreaming.
            bool hasEvents = Operations.Any(op =>
                op.OperationType == OperationType.Notify ||
                op.OperationType == OperationType.Feedback);

            bool hasStreams = Operations.Any(op =>
                op.OperationType == OperationType.DuplexStreaming ||
                op.OperationType == OperationType.RequestMessage ||
                op.OperationType == OperationType.ResponseMessage);

            // These use the same format as the user's usings, without a semicolon, so the HashSet
            // ignores any that were already supplied.
            Usings.Add("using System");
            Usings.Add("using System.Collections.Generic");
            if (hasEvents)
                Usings.Add("using System.ComponentModel");
            if (hasStreams)
                Usings.Add("using System.IO");
            Usings.Add("using System.Threading.Tasks");
            Usings.Add("using SelroLia.DOCs.Common.Extensions");
            Usings.Add("using SelroLia.DOCs.RPC.Client");
            Usings.Add("using SelroLia.DOCs.RPC.Server");
            Usings.Add("using SelroLia.DOCs.RPC.Services");
        }
    }
}
