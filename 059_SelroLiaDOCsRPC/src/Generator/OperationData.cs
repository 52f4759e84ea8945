namespace SelroLia.DOCs.RPC.Generator
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.IO;
    using System.Text;
    using Common;
    using Resources.Strings;
    using Services;

    /// <summary>
    /// Описывает операцию службы.
    /// </summary>
    internal sealed class OperationData
    {
        /// <summary>
        /// Разбирает переданную строку и создает экземпляр <see cref="OperationData"/>.
        /// </summary>
        /// <param name="line">Строка, описывающая операцию службы.</param>
        /// <param name="isFirstOperation">
        /// Возвращает или устанавливает признак того, что данная операция является первой
        /// в списке операций, описанных в службе.
        /// <para>
        /// Первые операции выводятся без одной пустой строки перед ними (иначе две пустых строки),
        /// чтобы не писать разные комментарии для <c>/// <para/></c>.
        /// </para>
        /// </param>
        /// <param name="operationComment">Комментарий к операции.</param>
        /// <param name="serviceName">Имя, указанное в описании службы.</param>
        /// <param name="builder">Компонует часть сгенерированного метода для службы.</param>
        /// <param name="serverBuilder">Компонует часть сгенерированного метода для вспомогательного класса.</param>
        /// <exception cref="InvalidOperationException">
        /// Переданная строка <paramref name="line"/> не описывает корректную операцию.
        /// </exception>
        public OperationData(string line, bool isFirstOperation, string operationComment, string serviceName,
            StringBuilder builder, StringBuilder serverBuilder)
        {
            // The prefix is parsed first because both the method index and the oneway check depend
            // on the stripped operation text and its type.
            ParseOperation(line, out OperationType operationType, out string operation);

            Line = line;
            Operation = operation;
            IsFirstOperation = isFirstOperation;
            OperationComment = operationComment;
            ServiceName = serviceName;
            // For message operations without a result type the index may be -1; every other type
            // throws here when no space is found.
            MethodIndex = GetMethodIndex(line, operation, operationType);

            // With -1 there is no result type, so "void" is used; otherwise the text before the
            // last space ahead of the method name is the result type.
            ResultType = MethodIndex == -1 ? "void" : operation.Substring(0, MethodIndex).TrimStart();
            // "oneway" is only accepted for plain operations; a prefixed stream, notify, feedback
            // or message line with it fails.
            if (ResultType == "oneway")
            {
                if (operationType != OperationType.Unary)
                    throw new InvalidOperationException(line);

                IsOneWay = true;
                ResultType = "void";
            }

            // OperationType is assigned last, and ParseMethodParameters can still change it once
            // the parameter list is known.
            OperationType = operationType;
            Builder = builder;
            ServerBuilder = serverBuilder;
        }

        /// <summary>
        /// Получает список параметров метода: тип, имя и значение по умолчанию.
        /// </summary>
        public List<(string Type, string Name, string DefaultValue)> Parameters { get; } =
            new List<(string Type, string Name, string DefaultValue)>();
        /// <summary>
        /// Получает исходную строку операции, переданную для разбора.
        /// </summary>
        public string Line { get; }
        /// <summary>
        /// Получает обрезанную строку, оставшуюся после удаления префикса операции.
        /// </summary>
        public string Operation { get; }
        /// <summary>
        /// Получает признак того, что данная операция является первой
        /// в списке операций, описанных в службе.
        /// <para>
        /// Первые операции выводятся без одной пустой строки перед ними (иначе две пустых строки),
        /// чтобы не писать разные комментарии для <c>/// <para/></c>.
        /// </para>
        /// </summary>
        public bool IsFirstOperation { get; }
        /// <summary>
        /// Получает комментарий к операции.
        /// </summary>
        public string OperationComment { get; }
        /// <summary>
        /// Получает имя, указанное в описании службы.
        /// </summary>
        public string ServiceName { get; }

        /// <summary>
        /// Получает название метода, выполняемого службой.
        /// <para>
        /// Равно <see langword="null"/>, если операция имеет тип
        /// <see cref="OperationType.Notify"/>.
        /// </para>
        /// </summary>
        public string MethodName { get; private set; }
        /// <summary>
        /// Получает индекс пробела перед названием метода в строке <see cref="Operation"/>.
        /// <para>Если результат операции не указан, то равен <c>-1</c>.</para>
        /// </summary>
        public int MethodIndex { get; }
        /// <summary>
        /// Получает тип результата метода, выполняемого службой.
        /// <para>
        /// Тип результата указывается до названия метода.
        /// </para>
        /// </summary>
        public string ResultType { get; private set; }
        /// <summary>
        /// Получает признак того, операция относится к категории односторонних операций.
        /// </summary>
        public bool IsOneWay { get; }
        /// <summary>
        /// Получает тип операции.
        /// </summary>
        public OperationType OperationType { get; private set; }
        /// <summary>
        /// Компонует часть сгенерированного метода для службы.
        /// </summary>
        public StringBuilder Builder { get; }
        /// <summary>
        /// Компонует часть сгенерированного метода для вспомогательного класса.
        /// </summary>
        public StringBuilder ServerBuilder { get; }
        /// <summary>
        /// Получает строку параметров метода.
        /// </summary>
        public string ParameterString { get; private set; }
        /// <summary>
        /// Получает строку параметров метода без значений по умолчанию.
        /// </summary>
        public string ParameterStringWithoutDefaults { get; private set; }
        /// <summary>
        /// Получает название потока.
        /// <para>
        /// Устанавливается, если поток передается единственным параметром метода.
        /// </para>
        /// </summary>
        public string StreamName { get; private set; }

        /// <summary>
        /// Разбирает префикс операции для переданной строки описания службы.
        /// </summary>
        /// <param name="line">Строка для разбора.</param>
        /// <param name="operationType">Выходной параметр: тип операции.</param>
        /// <param name="operation">Выходной параметр: строка, обрезанная после указанного префикса операции.</param>
        private static void ParseOperation(string line, out OperationType operationType, out string operation)
        {
            operationType = OperationType.Unary;
            operation = line;

            // A trailing semicolon is optional; it is dropped so the checks below see the bare
            // text. An empty line would throw here on the index.
            if (operation[operation.Length - 1] == ';')
                operation = operation.Substring(0, operation.Length - 1);

            // Only one prefix is recognised; the first match wins and returns, so "stream notify
            // X" stays a server-streaming operation.
            if (operation.StartsWith("stream "))               // Sql.Load(LoadSqlRequest request) => stream LoadSqlResponse
            {
                operation = operation.Substring("stream ".Length);
                operationType = OperationType.ServerStreaming;
                return;
            }
            if (operation.StartsWith("notify "))               // notify Connected
            {
                operation = operation.Substring("notify ".Length);
                operationType = OperationType.Notify;
                return;
            }
            if (operation.StartsWith("feedback "))             // string GetString() => feedback string
            {
                operation = operation.Substring("feedback ".Length);
                operationType = OperationType.Feedback;
                return;
            }
            // The message prefix has no return, but it is the last check, so control simply falls
            // out of the method.
            if (operation.StartsWith("message "))              // Request(stream, response) => message stream
            {
                operation = operation.Substring("message ".Length);
                operationType = OperationType.ResponseMessage;
            }
        }

        /// <summary>
        /// Получает индекс пробела, если передан заголовок методв или отрицательный индекс,
        /// если передан заголовок без метода.
        /// </summary>
        /// <param name="line">Описание заголовока для использования в сообщении об ошибке.</param>
        /// <param name="operation">Строка заголовка.</param>
        /// <param name="operationType">Тип операции.</param>
        /// <returns>
        /// Индекс пробела, только если есть имя метода, иначе <c>-1</c>.
        /// </returns>
        /// <exception cref="InvalidOperationException">
        /// Переданная строка <paramref name="operation"/> выделяет только имя метода
        /// без возвращаемого типа.
        /// </exception>
        private static int GetMethodIndex(string line, string operation, OperationType operationType)
        {
            // Scans left to right and keeps the last space seen before the parameter list, so
            // "Task<int> Get(...)" yields the index of the space after the type.
            int index = -1;
            bool beginReturnType = false;

            for (int i = 0; i < operation.Length; i++)
            {
                char symbol = operation[i];
                if (symbol == ' ')
                {
                    beginReturnType = false;
                    index = i;
                    continue;
                }

                // A '(' only stops the scan once a non-space symbol has followed the last space,
                // that is, once the method name has started.
                if (symbol == '(')
                {
                    if (beginReturnType)
                        break;

                    continue;
                }

                beginReturnType = true;
            }

            // Message operations may omit the result type, as in "Request(message)", so only they
            // are allowed a -1 index.
            if (index == -1 &&
                operationType != OperationType.RequestMessage &&
                operationType != OperationType.ResponseMessage &&
                operationType != OperationType.DuplexMessage)
            {
                throw new InvalidOperationException(line);
            }

            return index;
        }

        /// <summary>
        /// Строит полный комментарий с переданными параметрами как строку результирующего кода.
        /// </summary>
        /// <param name="builder">Компоновщик комментария.</param>
        /// <param name="addRequest">
        /// <see langword="true"/>, чтобы добавить комментарий к параметру
        /// <c>request</c> (<c>SelroLia.DOCs.RPC.Services.IData</c>).
        /// </param>
        /// <param name="addResponse">
        /// <see langword="true"/>, чтобы добавить комментарий к параметру
        /// <c>response</c> (<c>CallbackHandler</c>).
        /// </param>
        /// <param name="addStream">
        /// <see langword="true"/> для установки комментария к параметру
        /// <c>stream</c>.
        /// </param>
        /// <param name="addContext">
        /// <see langword="true"/>, чтобы добавить комментарий к параметру
        /// <c>context</c> (<c>OperationContext</c>).
        /// </param>
        public void BuildMethodComment(StringBuilder builder, bool addRequest = false, bool addResponse = false,
            bool addStream = false, bool addContext = true)
        {
            // Without a comment nothing is written, not even the special parameter tags.
            if (OperationComment is null)
                return;

            string comment = OperationComment;
            // "{Name}" in a comment becomes a cref reference; for example "see {Foo}" becomes "see
            // <see cref="Foo"/>". An unmatched '{' keeps the rest as plain text without the brace.
            if (comment.Contains('{'))
            {
                // The extra 12 characters leave room for one substitution, since <see cref=""/>
                // adds 14 and removes the two braces.
                StringBuilder sub = new StringBuilder(comment.Length + 12);
                string[] memberNameParts = comment.Split('{');
                sub.Append(memberNameParts[0]);

                for (int i = 1; i < memberNameParts.Length; i++)
                {
                    string memberNamePart = memberNameParts[i];
                    int index = memberNamePart.IndexOf('}');
                    if (index == -1)
                    {
                        sub.Append(memberNamePart);
                        continue;
                    }

                    sub.Append("<see cref=\"").Append(memberNamePart.Substring(0, index)).Append("\"/>").Append(memberNamePart.Substring(index + 1));
                }
                comment = sub.ToString();
            }

            builder.Append("    /// <summary>");
            // A single-line comment goes straight into the summary; multi-line comments may also
            // carry param, remarks and returns lines.
            if (comment.Contains('\n'))
            {
                string[] commentParts = comment.Split(new[] { '\n', '\r' }, StringSplitOptions.RemoveEmptyEntries);
                List<string> linesList = new List<string>(commentParts.Length);
                // Once a param, remarks or returns line appears, any later plain line is dropped,
                // so summary text must come first.
                bool isWrite = false;
                List<(string, string)> parameterList = new List<(string, string)>();
                string remarks = null;
                string returns = null;

                foreach (string commentPart in commentParts)
                {
                    if (commentPart.StartsWith("param "))
                    {
                        isWrite = true;
                        int index = commentPart.IndexOf(':');
                        if (index == -1)
                            throw new InvalidOperationException(commentPart);

                        // The name is the text between "param " and the first colon; "param id:
                        // key" gives name "id" and text "key".
                        string name = commentPart.Substring("param ".Length, index - "param ".Length).Trim();
                        string text = commentPart.Substring(index + 1).TrimStart();
                        parameterList.Add((name, text));
                        continue;
                    }

                    if (commentPart.StartsWith("remarks:"))
                    {
                        isWrite = true;
                        remarks = commentPart.Substring("remarks:".Length).TrimStart();
                        continue;
                    }

                    if (commentPart.StartsWith("returns:"))
                    {
                        isWrite = true;
                        returns = commentPart.Substring("returns:".Length).TrimStart();
                        continue;
                    }

                    if (!isWrite)
                        linesList.Add(commentPart);
                }

                // A multi-line comment made only of tags has no summary text and is rejected.
                if (linesList.Count == 0)
                    throw new InvalidOperationException(comment);

                // One summary line stays on the opening tag's line; several lines each get their
                // own comment line.
                if (linesList.Count == 1)
                {
                    builder.Append(linesList[0]).Append("</summary>\r\n");
                }
                else
                {
                    foreach (string commentLine in linesList)
                        builder.Append("\r\n    /// ").Append(commentLine);

                    builder.Append("\r\n    /// </summary>\r\n");
                }

                if (parameterList.Count > 0)
                {
                    foreach ((string name, string text) in parameterList)
                        builder.Append("    /// <param name=\"").Append(name).Append("\">").Append(text).Append("</param>\r\n");
                }

                // Generated special parameters follow the declared ones, and remarks and returns
                // come after all parameters.
                AddSpecialParameter(builder, addRequest, addResponse, addStream, addContext);

                if (remarks != null)
                    builder.Append("    /// <remarks>").Append(remarks).Append("</remarks>\r\n");
                if (returns != null)
                    builder.Append("    /// <returns>").Append(returns).Append("</returns>\r\n");
            }
            else
            {
                builder.Append(comment).Append("</summary>\r\n");
                AddSpecialParameter(builder, addRequest, addResponse, addStream, addContext);
            }
        }

        /// <summary>
        /// Строит комментарий с переданными параметрами в виде
        /// генерируемого кода со специальными отступами до комментариев для методов.
        /// </summary>
        /// <param name="builder">Компоновщик комментария.</param>
        /// <param name="addRequest">
        /// <see langword="true"/>, чтобы добавить комментарий к параметру
        /// <c>request</c> (<c>SelroLia.DOCs.RPC.Services.IData</c>).
        /// </param>
        /// <param name="addResponse">
        /// <see langword="true"/>, чтобы добавить комментарий к параметру
        /// <c>response</c> (<c>CallbackHandler</c>).
        /// </param>
        /// <param name="addStream">
        /// <see langword="true"/> для установки комментария к параметру
        /// <c>stream</c>.
        /// </param>
        /// <param name="addContext">
        /// <see langword="true"/>, чтобы добавить комментарий к параметру
        /// <c>context</c> (<c>OperationContext</c>).
        /// </param>
        /// <seealso cref="BuildMethodComment"/>
        public void BuildStartMethodComment(StringBuilder builder, bool addRequest = false, bool addResponse = false,
            bool addStream = false, bool addContext = true)
        {
            // Operations after the first get one extra blank line so generated methods are
            // separated.
            builder.Append(IsFirstOperation ? "\r\n" : "\r\n\r\n");
            BuildMethodComment(builder, addRequest, addResponse, addStream, addContext);
        }

        /// <summary>
        /// Устанавливает комментарии для переданных параметров.
        /// </summary>
        /// <param name="builder">Компоновщик комментария.</param>
        /// <param name="addRequest">
        /// <see langword="true"/>, чтобы добавить комментарий к параметру
        /// <c>request</c> (<c>SelroLia.DOCs.RPC.Services.IData</c>).
        /// </param>
        /// <param name="addResponse">
        /// <see langword="true"/>, чтобы добавить комментарий к параметру
        /// <c>response</c> (<c>CallbackHandler</c>).
        /// </param>
        /// <param name="addStream">
        /// <see langword="true"/> для установки комментария к параметру
        /// <c>stream</c>.
        /// </param>
        /// <param name="addContext">
        /// <see langword="true"/>, чтобы добавить комментарий к параметру
        /// <c>context</c> (<c>OperationContext</c>).
        /// </param>
        private static void AddSpecialParameter(StringBuilder builder, bool addRequest, bool addResponse,
            bool addStream, bool addContext)
        {
            // The tags are written in a fixed order: request, response, stream, context.
            if (addRequest)
                builder.Append("    /// <param name=\"request\">").Append(Texts.DataTransfer).Append("</param>\r\n");
            if (addResponse)
                builder.Append("    /// <param name=\"response\">").Append(Texts.CallbackText).Append("</param>\r\n");
            if (addStream)
                builder.Append("    /// <param name=\"stream\">").Append(Texts.GeneralTypeBinary).Append("</param>\r\n");
            if (addContext)
                builder.Append("    /// <param name=\"context\">").Append(Texts.OperationContext).Append("</param>\r\n");
        }

        /// <summary>
        /// Разбирает параметры для вызываемого метода.
        /// </summary>
        public void ParseMethodParameters()
        {
            // The first '(' and the first ')' are used, so a nested parenthesis in a default value
            // would cut the list short.
            int parameterStart = Operation.IndexOf('(');
            int parameterEnd = Operation.IndexOf(')');
            if (parameterStart == -1 || parameterEnd == -1)
                throw new InvalidOperationException(Line);

            // For MethodIndex -1 the name starts at index 0, so message operations without a
            // result type still get a name.
            string methodName = Operation.Substring(MethodIndex + 1, parameterStart - MethodIndex - 1).Trim();
            // The "S_" prefix on method names is rejected, as "s_" is for parameter names below.
            if (methodName.StartsWith("S_"))
                throw new InvalidOperationException("Invalid method name: " + Line);
            MethodName = methodName;

            ParameterString = Operation.Substring(parameterStart + 1, parameterEnd - parameterStart - 1);


            // A stream parameter turns a server-streaming operation into duplex and a plain one
            // into client streaming.
            if (ParameterString.StartsWith("stream "))               // Sql.Load(stream request) => LoadSqlResponse
            {
                ParameterString = ParameterString.Substring("stream ".Length);
                OperationType = OperationType == OperationType.ServerStreaming ? OperationType.DuplexStreaming : OperationType.ClientStreaming;
            }
            else if (ParameterString.StartsWith("message "))        // Request(message parameters) => void
            {
                ParameterString = ParameterString.Substring("message ".Length);
                OperationType = OperationType == OperationType.ResponseMessage ? OperationType.DuplexMessage : OperationType.RequestMessage;
            }
            else if (ParameterString == "message")                  // Request(message) => void
            {
                ParameterString = string.Empty;
                OperationType = OperationType == OperationType.ResponseMessage ? OperationType.DuplexMessage : OperationType.RequestMessage;
            }

            // Splitting happens after the prefix is stripped, so "stream Foo" is parsed as the
            // single part "Foo".
            IReadOnlyList<string> parameterParts = ParseParameters(ParameterString, Line);

            switch (OperationType)
            {
                case OperationType.ClientStreaming:
                case OperationType.DuplexStreaming:
                {
                    // Streaming takes exactly one part without a default, stored as a type only
                    // with a null name.
                    if (parameterParts.Count != 1 || parameterParts[0].IndexOf('=') > -1)
                        throw new InvalidOperationException(Line);

                    Parameters.Add((parameterParts[0], null, null));
                    // The return skips the Stream conversion and the parameter strings, so
                    // ParameterString stays the raw type text.
                    return;
                }
                case OperationType.Feedback:
                {
                    FillParameters(parameterParts);
                    if (Parameters.Count != 1)
                        throw new InvalidOperationException(Line);

                    break;
                }
                case OperationType.RequestMessage:
                case OperationType.ResponseMessage:
                case OperationType.DuplexMessage:
                {
                    FillParameters(parameterParts);
                    // Message operations accept at most one parameter, or none for the bare
                    // "message" form.
                    if (Parameters.Count > 1)
                        throw new InvalidOperationException(Line);

                    break;
                }
                default:
                {
                    FillParameters(parameterParts);
                    break;
                }
            }

            #region Streams
            // Only plain operations are converted: a Stream result becomes a response message with
            // a void result.
            if (OperationType == OperationType.Unary)
            {
                if (ResultType == "Stream")
                {
                    OperationType = OperationType.ResponseMessage;
                    ResultType = "void";
                }

                // A single Stream parameter makes the operation request message, or duplex
                // message when the result was also Stream; the list is emptied, keeping only the
                // name in StreamName.
                if (Parameters.Count == 1 && Parameters[0].Type == "Stream")
                {
                    OperationType = OperationType == OperationType.ResponseMessage
                        ? OperationType.DuplexMessage
                        : OperationType.RequestMessage;

                    if (!string.IsNullOrWhiteSpace(Parameters[0].Name))
                        StreamName = Parameters[0].Name;

                    Parameters.Clear();
                }
            }
            #endregion

            // With no parameters both strings are left as set, and ParameterStringWithoutDefaults
            // stays null.
            if (ParameterString.Length == 0)
                return;

            StringBuilder paramBuilder = new StringBuilder();
            StringBuilder paramBuilder2 = new StringBuilder();
            foreach ((string type, string name, string defaultValue) in Parameters)
            {
                paramBuilder.Append(type).Append(' ').Append(name);
                if (defaultValue != null)
                    paramBuilder.Append(" = ").Append(defaultValue);

                // Each entry, including the last, ends with ", ", so "int a = 1" gives "int a = 1,
                // "; callers must cope with the trailing separator.
                paramBuilder.Append(", ");
                paramBuilder2.Append(type).Append(' ').Append(name).Append(", ");
            }

            ParameterString = paramBuilder.ToString();
            ParameterStringWithoutDefaults = paramBuilder2.ToString();
        }

        /// <summary>
        /// Разбирает строку параметров метода, обрезанную по скобки и получает части для параметра метода.
        /// </summary>
        /// <param name="parameterString">Строка параметров для разбора.</param>
        /// <param name="line">Полная строка определения метода для сообщения об ошибке.</param>
        /// <returns>Коллекция строк.</returns>
        private static IReadOnlyList<string> ParseParameters(string parameterString, string line)
        {
            // An empty list gives no parts; the check below would otherwise reject it as an empty
            // parameter.
            if (parameterString.Length == 0)
                return new string[0];

            List<string> parameterParts = new List<string>();
            int deepStack = 0;
            string text = null;

            foreach (char symbol in parameterString)
            {
                // Angle-bracket depth keeps commas inside generic types, as in "Dictionary<int,
                // string> map", inside one parameter.
                if (symbol == '<')
                {
                    deepStack++;
                }
                else if (symbol == '>')
                {
                    deepStack--;
                }
                else if (symbol == ',' && deepStack == 0)
                {
                    // An empty part between commas, as in "a,,b" or a leading comma, is rejected.
                    if (text == null)
                        throw new InvalidOperationException(line);

                    parameterParts.Add(text.Trim());
                    text = null;
                    continue;
                }

                text += symbol;
            }

            // A trailing comma or an unclosed '<' leaves the list invalid.
            if (text == null || deepStack > 0)
                throw new InvalidOperationException(line);

            parameterParts.Add(text.Trim());
            return parameterParts;
        }

        /// <summary>
        /// Заполняет коллекцию параметров.
        /// </summary>
        /// <param name="parameterParts">Список строк для коллекции параметров.</param>
        private void FillParameters(IReadOnlyList<string> parameterParts)
        {
            foreach (string part in parameterParts)
            {
                // The first '=' marks the default value; the type and name are looked for only
                // before it.
                int defaultValueIndex = part.IndexOf('=');
                int typeEnd = GetTypeEndIndex(part, defaultValueIndex);
                if (typeEnd == -1)
                    throw new InvalidOperationException(Line);

                string type = part.Substring(0, typeEnd).Trim();
                string name;
                string value = null;

                if (defaultValueIndex == -1)
                {
                    name = part.Substring(typeEnd + 1).Trim();
                }
                else
                {
                    name = part.Substring(typeEnd + 1, defaultValueIndex - typeEnd - 1).Trim();
                    value = part.Substring(defaultValueIndex + 1, part.Length - defaultValueIndex - 1).Trim();
                }

                // Parameter names starting with "s_" are rejected.
                if (name.StartsWith("s_"))
                    throw new InvalidOperationException("Invalid parameter name: " + Line);

                Parameters.Add((type, name, value));
            }
        }

        /// <summary>
        /// Получает индекс окончания типа параметра.
        /// </summary>
        /// <param name="parameterPart">Строка с одним параметром.</param>
        /// <param name="defaultValueIndex">
        /// Индекс символа <c>=</c>, если указано, или <c>-1</c>, если параметр не допускает значение по умолчанию.
        /// </param>
        /// <returns>
        /// Индекс пробела перед именем параметра или <c>-1</c>, если он не найден.
        /// </returns>
        private static int GetTypeEndIndex(string parameterPart, int defaultValueIndex)
        {
            int startIndex = parameterPart.Length - 1;
            bool isFirstParameter = true;

            // With a default the scan starts just before the '=', so spaces around it do not
            // count.
            if (defaultValueIndex > 0)
                startIndex = defaultValueIndex - 1;

            for (int i = startIndex; i >= 0 ; i--)
            {
                // Trailing spaces are skipped; the first space after a non-space symbol separates
                // type from name. "int  x" gives the index of the space next to "x" and the type
                // is trimmed.
                if (parameterPart[i] == ' ')
                {
                    if (!isFirstParameter)
                        return i;
                }
                else
                {
                    isFirstParameter = false;
                }
            }

            // A part with no such space, like "x", has no type and is rejected by the caller.
            return -1;
        }
    }
}
