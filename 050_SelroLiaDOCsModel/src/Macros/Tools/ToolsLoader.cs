/*
 * Builds the macro tool tree shown to users from annotated .NET types. Load takes a
 * ToolGroupHeader and resolves its display name through TryFillHeaderName and FindLinkedType. It
 * then turns the group type's public members, and by default those of its base classes, into Tool
 * entries, and recurses into sub-headers. Reflection produces one ToolDescription per member key,
 * which gathers localized names and macro code per Language. These descriptions are then converted
 * into Tool objects, with overloads nested under the first tool that shares their key. Converted
 * tool lists are cached in a static dictionary per language and group type, so later loads reuse
 * the same Tool instances.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;

using SelroLia.DOCs.Common;
using SelroLia.DOCs.Common.Extensions;
using SelroLia.DOCs.Model.References;
using SelroLia.DOCs.Model.Macros.ObjectModel.Types;

namespace SelroLia.DOCs.Model.Macros.Tools
{
    public static class ToolsLoader
    {
        /// <summary>
        /// Characters after which the editor cursor may be placed inside generated code; '(' is
        /// checked before '['.
        /// </summary>
        private static readonly char[] SeparatorChars = { '(', '[' };

        /// <summary>
        /// DeclaredOnly makes each reflection pass return only one class level's own members; base
        /// classes are walked explicitly in LoadToolsFromClass.
        /// </summary>
        private const BindingFlags LoadFlags =
            BindingFlags.DeclaredOnly | BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public;

        /// <summary>
        /// Cache keyed first by requested language, then by group type; filled only by
        /// CreateToolsFromClass.
        /// </summary>
        private static readonly Dictionary<Language, Dictionary<Type, List<ToolGroup>>> _loadedTools =
            new Dictionary<Language, Dictionary<Type, List<ToolGroup>>>();

        /// <summary>
        /// Computed once at type initialization: EN when the UI culture name starts with "en",
        /// otherwise RU. Name lookups on linked and base types always use this language rather than
        /// the requested one.
        /// </summary>
        private static readonly Language _currentProductLanguage =
            ProductConfiguration.UICulture.Name.StartsWith("en", StringComparison.OrdinalIgnoreCase)
                ? Language.EN : Language.RU;

        /// <summary>
        /// Returns null when TryFillHeaderName rejects the header, and the parent call then skips
        /// that subgroup. Children are sorted after both tools and subgroups have been added.
        /// </summary>
        public static ToolGroup Load(ToolGroupHeader header, Language language)
        {
            if (header == null)
                throw new ArgumentNullException("header");

            if (header.GroupType == null)
                throw new ArgumentNullException("GroupType");

            Type groupType = header.GroupType;

            string headerName = header.Name;
            TypeInfoAttribute currentLanguageAttribute = groupType.GetCurrentLanguageAttribute<TypeInfoAttribute>(language);

            Type linkedType = FindLinkedType(headerName, groupType, currentLanguageAttribute);

            // headerName starts as the header's own name and may be replaced here; the header
            // object itself is not modified.
            if (!TryFillHeaderName(header, groupType, currentLanguageAttribute, linkedType, language, ref headerName))
                return null;

            var group = new ToolGroup(headerName);

            if (header.Icon != null)
                group.Icon = header.Icon;

            // The cached list's elements are copied into the group's children; the list itself is
            // left untouched.
            CreateToolsFromClass(groupType, currentLanguageAttribute, header.IsStatic, language, linkedType)
                .ForEach(group.Children.Add);

            foreach (ToolGroupHeader subGroup in header.SubGroups)
            {
                var subToolGroup = Load(subGroup, language);

                if (subToolGroup != null)
                    group.Children.Add(subToolGroup);
            }

            group.SortChildren(sortLowChildren: false);

            return group;
        }

        /// <summary>
        /// Returns false only for a localized, non-static, non-neutral header whose group type has
        /// no TypeInfo attribute for the requested language; every other path returns true. The
        /// name may still end up null if no fallback supplies one. linkedName always comes from the
        /// product-language attribute of the linked type.
        /// </summary>
        public static bool TryFillHeaderName(ToolGroupHeader header, Type groupType,
            TypeInfoAttribute currentLanguageAttribute, Type linkedType, Language language, ref string headerName)
        {
            string linkedName = linkedType?.GetCurrentLanguageAttribute<TypeInfoAttribute>(_currentProductLanguage)?.Name;

            if (!header.IsStatic && !header.IsNeutral)
            {
                // Это локализованная не статическая группа - без атрибута текущего языка нельзя продолжать
                if (currentLanguageAttribute == null)
                    return false;

                // Если имя группы не указано, пытаемся его заполнить
                if (string.IsNullOrEmpty(headerName))
                {
                    // For a localized group, the attribute name is used only when the requested
                    // language is the product language; otherwise the linked type's localized name
                    // or its plain type name is used.
                    if (language == _currentProductLanguage)
                        headerName = currentLanguageAttribute.Name;
                    else if (linkedName != null)
                        headerName = linkedName;
                    else if (linkedType != null)
                        headerName = linkedType.Name;
                }
            }

            // Если имя группы не указано, пытаемся его заполнить
            if (string.IsNullOrEmpty(headerName))
            {
                // This second fallback also covers static and neutral headers. Because it runs
                // only while the name is still empty, a name set in the block above is kept.
                if (language == _currentProductLanguage)
                    headerName = groupType.Name;
                else if (!string.IsNullOrEmpty(linkedName))
                    headerName = linkedName;
                else
                    headerName = linkedType?.Name;
            }

            return true;
        }

        /// <summary>
        /// Tries three lookups in order and returns the first match: subclasses of the base type by
        /// attribute key, subclasses of the group type by the group's type name, then subclasses of
        /// the base type by that name. The bare base type is used only when the header has no name
        /// and the base is neither object nor MarshalByRefObject.
        /// </summary>
        private static Type FindLinkedType(string headerName, Type groupType,
            TypeInfoAttribute currentLanguageAttribute)
        {
            // Ключ типа будет пустой для не локализуемых типов (например IMacrosAccessor<T> субклассов), поэтому ищем по базовому типу
            Type baseType = groupType.BaseType;
            // Null when the group type has no attribute for the requested language; the first
            // lookup then returns null immediately.
            string key = currentLanguageAttribute?.Key;

            Type linkedType = FindLinkedType(baseType, key) // Если найдем по ключу
                ?? FindLinkedType(groupType, groupType.Name) // Может найдется в общем типе
                ?? FindLinkedType(baseType, groupType.Name); // Может найдется в доменном базовом типе

            // У типов, для которых не нашли аннотации по ключу или именам, берем в качестве типа элементов их базовый тип
            if (string.IsNullOrEmpty(headerName) && linkedType == null && baseType != null && baseType != typeof(object) && baseType != typeof(MarshalByRefObject))
                linkedType = baseType;

            return linkedType;
        }

        /// <summary>
        /// Despite the parameter name, baseType is the parent whose direct subclasses are searched.
        /// Only exported types of that parent's assembly are scanned. A candidate matches if its
        /// base is exactly the parent, or if both are generic and share a generic definition. The
        /// first candidate with a product-language TypeInfo attribute whose Key or type name equals
        /// key wins.
        /// </summary>
        private static Type FindLinkedType(Type baseType, string key)
        {
            if (string.IsNullOrEmpty(key))
                return null;

            Type[] availableTypes = baseType.Assembly.ExportedTypes
                .Where(x => x.BaseType == baseType || (x.BaseType?.IsGenericType == true && baseType?.IsGenericType == true && x.BaseType.GetGenericTypeDefinition() == baseType.GetGenericTypeDefinition())).ToArray();

            foreach (Type type in availableTypes)
            {
                TypeInfoAttribute typeInfoAttribute = type.GetCurrentLanguageAttribute<TypeInfoAttribute>(_currentProductLanguage);

                if (typeInfoAttribute == null)
                    continue;

                if (typeInfoAttribute.Key == key || type.Name == key)
                    return type;
            }

            return null;
        }

        private static List<ToolGroup> CreateToolsFromClass(Type type, TypeInfoAttribute attribute, bool isStatic,
            Language language, Type linkedType)
        {
            Dictionary<Type, List<ToolGroup>> types;
            List<ToolGroup> tools;

            // The cache key ignores attribute, isStatic and linkedType, so the first call for a
            // language and type decides the result for all later calls with that pair.
            if (_loadedTools.TryGetValue(language, out types) && types.TryGetValue(type, out tools))
                return tools;

            List<ToolDescription> toolsDescriptions = LoadToolsFromClass(type, attribute, isStatic);

            tools = CreateToolsFromDescriptions(toolsDescriptions, language, linkedType, isStatic);

            // The inner dictionary is created on the first miss for a language and extended on
            // later misses.
            if (_loadedTools.TryGetValue(language, out types))
                types[type] = tools;
            else
                _loadedTools.Add(language, new Dictionary<Type, List<ToolGroup>> { { type, tools } });

            return tools;
        }

        /// <summary>
        /// Collects everything known about one member key across languages: the display name in the
        /// product language and a macro code item per language. NeutralParameterTypes tells
        /// overloads apart when base-class members are merged.
        /// </summary>
        private class ToolDescription
        {
            public ToolDescription(string toolName, string elementName, Type[] neutralParameterTypes,
                Dictionary<Language, MacroCodeItem> macroCodes)
            {
                ToolName = toolName;
                ElementName = elementName;
                NeutralParameterTypes = neutralParameterTypes;
                MacroCodes = macroCodes;
            }

            /// <summary>
            /// Settable so that CompleteToolDescriptionWithBase can supply a name taken from a
            /// base-class member.
            /// </summary>
            public string ToolName { get; set; }
            public string ElementName { get; }
            public Type[] NeutralParameterTypes { get; }
            public Dictionary<Language, MacroCodeItem> MacroCodes { get; }

            public override string ToString()
            {
                return $"{ElementName} - {ToolName} ({string.Join("/", MacroCodes.Keys)})";
            }
        }

        private class MacroCodeItem
        {
            public MacroCodeItem(string code, int cursorPosition)
            {
                Code = code;
                CursorPosition = cursorPosition;
            }

            public string Code { get; set; }
            public int CursorPosition { get; set; }

            public override string ToString()
            {
                return Code;
            }
        }

        /// <summary>
        /// Sorting by ElementName puts overloads with the same key next to each other. Each run of
        /// equal keys becomes one top-level tool with the later ones as its children. Throws when
        /// no tool can be built for a description.
        /// </summary>
        private static List<ToolGroup> CreateToolsFromDescriptions(List<ToolDescription> toolsDescriptions,
            Language language, Type linkedType, bool isStatic)
        {
            List<ToolGroup> tools = new List<ToolGroup>();

            Tool previousTool = null;

            foreach (ToolDescription toolDescription in toolsDescriptions.OrderBy(t => t.ElementName))
            {
                MacroCodeItem macroItem;

                // The requested language's code is preferred; the product language's code is the
                // fallback, and the item stays null if neither exists.
                toolDescription.MacroCodes.TryGetValue(language, out macroItem);

                if (macroItem == null)
                    toolDescription.MacroCodes.TryGetValue(_currentProductLanguage, out macroItem);
                
                Tool tool = CreateTool(toolDescription, macroItem, linkedType, isStatic);
                if (tool == null)
                    throw new InvalidOperationException(@"tool");

                if (previousTool != null && previousTool.ElementName == tool.ElementName)
                {
                    previousTool.Children.Add(tool);
                }
                else
                {
                    tools.Add(tool);
                    previousTool = tool;
                }
            }

            return tools;
        }

        /// <summary>
        /// Returns null when the description has no name and linkedType is null or has no
        /// product-language annotated member with the same key. Without a macro item the tool has
        /// null code and cursor -1. When the name comes from the linked member, only its name and
        /// key are used; the code still comes from macroItem.
        /// </summary>
        private static Tool CreateTool(ToolDescription toolDescription, MacroCodeItem macroItem, Type linkedType, bool isStatic)
        {
            Tool tool = null;

            string toolCode = macroItem?.Code;

            if (!string.IsNullOrEmpty(toolDescription.ToolName))
            {
                tool = new Tool(toolDescription.ToolName, toolCode, macroItem?.CursorPosition ?? -1);
                tool.ElementName = toolDescription.ElementName;
            }
            else if (linkedType != null)
            {
                MemberInfo member = linkedType.GetMembers(LoadFlags)
                    .Where(x => x.GetCurrentLanguageAttribute<InfoAttribute>(_currentProductLanguage) != null)
                    .FirstOrDefault(x => InfoAttribute.GetKey(x) == toolDescription.ElementName);

                if (member != null)
                {
                    Tool createdTool =
                        CreateToolItem(member.GetCurrentLanguageAttribute<InfoAttribute>(_currentProductLanguage),
                            member, isStatic);
                    tool = new Tool(createdTool.Name, toolCode, macroItem?.CursorPosition ?? -1);
                    tool.ElementName = createdTool.ElementName;
                }
            }

            return tool;
        }

        /// <summary>
        /// Gathers this level's properties, methods and events, then recurses to the base class
        /// until BaseType is null, unless the attribute sets NoIndexBaseClasses. Each base
        /// description is merged into a matching derived one, which keeps derived values and fills
        /// only gaps, or is appended. The walk therefore reaches object unless a level stops it.
        /// </summary>
        private static List<ToolDescription> LoadToolsFromClass(Type type, TypeInfoAttribute attribute, bool isStatic)
        {
            List<ToolDescription> toolsDescriptions = new List<ToolDescription>();

            foreach (PropertyInfo propertyInfo in type.GetProperties(LoadFlags))
                AddToolItemDescription(toolsDescriptions, propertyInfo, isStatic);

            IEnumerable<ToolDescription> methodDescriptions = GetMethodDescriptions(type.GetMethods(LoadFlags), isStatic);
            toolsDescriptions.AddRange(methodDescriptions);

            // Events always get isStatic false, so their code is always prefixed with a dot.
            foreach (EventInfo eventInfo in type.GetEvents(LoadFlags))
                AddToolItemDescription(toolsDescriptions, eventInfo, false);

            Type baseType = type.BaseType;
            bool noIndexBaseClasses = attribute?.NoIndexBaseClasses ?? false;

            if (baseType != null && !noIndexBaseClasses)
            {
                TypeInfoAttribute baseAttribute = baseType.GetCurrentLanguageAttribute<TypeInfoAttribute>(_currentProductLanguage);

                foreach (ToolDescription baseTool in LoadToolsFromClass(baseType, baseAttribute, isStatic))
                {
                    ToolDescription target = GetTargetToolDescription(baseTool, toolsDescriptions);

                    if (target != null)
                        CompleteToolDescriptionWithBase(target, baseTool);
                    else
                        toolsDescriptions.Add(baseTool);
                }
            }

            return toolsDescriptions;
        }

        /// <summary>
        /// If the base description has no code for the product language, the first derived
        /// description with the same key is taken regardless of parameters. Otherwise neutral
        /// parameter types must match exactly. Properties and events carry Type.EmptyTypes, so they
        /// match each other.
        /// </summary>
        private static ToolDescription GetTargetToolDescription(ToolDescription baseTool,
            List<ToolDescription> toolDescriptions)
        {
            IEnumerable<ToolDescription> sameNameTools = toolDescriptions
                .Where(t => t.ElementName == baseTool.ElementName);

            MacroCodeItem baseMacroItem;
            if (!baseTool.MacroCodes.TryGetValue(_currentProductLanguage, out baseMacroItem))
                return sameNameTools.FirstOrDefault();

            Type[] baseParameterTypes = baseTool.NeutralParameterTypes;

            foreach (ToolDescription toolDescription in sameNameTools)
            {
                Type[] parameterTypes = toolDescription.NeutralParameterTypes;

                if (baseParameterTypes.SequenceEqual(parameterTypes))
                    return toolDescription;
            }

            return null;
        }

        /// <summary>
        /// Only empty fields are filled: the name, and EN and RU codes missing or empty on the
        /// derived description.
        /// </summary>
        private static void CompleteToolDescriptionWithBase(ToolDescription toolDescription,
            ToolDescription baseToolDescription)
        {
            if (string.IsNullOrEmpty(toolDescription.ToolName))
                toolDescription.ToolName = baseToolDescription.ToolName;

            UnionSelectedLanguageToolsDescriptions(toolDescription, baseToolDescription, Language.EN);
            UnionSelectedLanguageToolsDescriptions(toolDescription, baseToolDescription, Language.RU);
        }

        private static void UnionSelectedLanguageToolsDescriptions(ToolDescription toolDescription,
            ToolDescription baseToolDescription, Language language)
        {
            if (!baseToolDescription.MacroCodes.ContainsKey(language))
                return;

            MacroCodeItem baseMacroItem = baseToolDescription.MacroCodes[language];
            MacroCodeItem macroItem;
            if (!toolDescription.MacroCodes.TryGetValue(language, out macroItem))
            {
                // A new item is added so that the base description's macro item is not shared with
                // the derived one.
                MacroCodeItem newMacroItem = new MacroCodeItem(baseMacroItem.Code, baseMacroItem.CursorPosition);
                toolDescription.MacroCodes.Add(language, newMacroItem);
                return;
            }
            if (string.IsNullOrEmpty(macroItem.Code))
            {
                macroItem.Code = baseMacroItem.Code;
                macroItem.CursorPosition = baseMacroItem.CursorPosition;
            }
        }

        /// <summary>
        /// Methods whose key and parameter types agree under MethodParameterTypesComparer are
        /// folded into one description, with each method's attribute language adding its own code.
        /// Obsolete methods and methods without an InfoAttribute are skipped.
        /// </summary>
        private static IEnumerable<ToolDescription> GetMethodDescriptions(IEnumerable<MethodInfo> methodInfos, bool isStatic)
        {
            // Item1 - method, Item2 - toolDescription
            List<(MethodInfo, ToolDescription)> toolDescriptions =
                new List<(MethodInfo, ToolDescription)>();

            var comparer = new MethodParameterTypesComparer();

            IEnumerable<Type> GetParameterTypes(MethodInfo method)
            {
                return method.GetParameters().Select(p => p.ParameterType);
            }

            foreach (var methodInfo in methodInfos)
            {
                if (methodInfo.HasObsoleteAttribute())
                    continue;

                InfoAttribute attribute = methodInfo.GetCustomAttribute<InfoAttribute>();
                if (attribute == null)
                    continue;

                Tool tool = CreateToolItem(attribute, methodInfo, isStatic);

                var parameterTypes = GetParameterTypes(methodInfo).ToArray();

                // When nothing matches, FirstOrDefault yields a default tuple, whose Item2 is
                // null, so the new-description branch runs.
                ToolDescription toolDescription = toolDescriptions
                    .Where(p => p.Item2.ElementName == tool.ElementName)
                    .Where(p => GetParameterTypes(p.Item1).SequenceEqual(parameterTypes, comparer))
                    .FirstOrDefault().Item2;

                Language language = attribute.Language;

                if (toolDescription == null)
                {
                    Type[] neutralParameterTypes = GetNeutralParameterTypes(methodInfo);

                    toolDescription = CreateToolDescription(tool, neutralParameterTypes, language);
                    toolDescriptions.Add((methodInfo, toolDescription));
                }
                else
                {
                    UpdateToolDescription(toolDescription, tool, language);
                }
            }

            return toolDescriptions.Select(t => t.Item2);
        }

        /// <summary>
        /// Replaces each parameter type with its nearest neutral ancestor, recursing into generic
        /// arguments. For example, List&lt;X&gt;, where X carries a non-neutral TypeInfo attribute
        /// and derives from an unannotated Y, becomes List&lt;Y&gt;. Base-class overloads declared
        /// with localized types can then match derived ones.
        /// </summary>
        private static Type[] GetNeutralParameterTypes(MethodInfo methodInfo)
        {
            IEnumerable<Type> parameterTypes = methodInfo.GetParameters().Select(p => p.ParameterType);

            Type FindNeutralType(Type type)
            {
                if (type.IsGenericType)
                {
                    Type genericType = type.GetGenericTypeDefinition();
                    Type[] typeArguments = type.GetGenericArguments();

                    Type[] neutralTypeArguments = typeArguments.Select(FindNeutralType).ToArray();

                    return genericType.MakeGenericType(neutralTypeArguments);
                }

                TypeInfoAttribute attribute = type.GetAttribute<TypeInfoAttribute>();

                if (attribute == null)
                    return type;

                if (attribute.Language == Language.Neutral)
                    return type;

                // An annotated localized type must derive from a neutral ancestor, meaning one
                // with no annotation or with Language.Neutral. Reaching the root without one throws.
                if (type.BaseType == null)
                    throw new InvalidOperationException();

                return FindNeutralType(type.BaseType);
            }

            return parameterTypes.Select(FindNeutralType).ToArray();
        }

        /// <summary>
        /// Treats two different classes as equal parameter types when they share a base type or one
        /// directly derives from the other. Failing that, their base types must be constructed
        /// generics whose arguments all pair up by the same rule. Any pair involving string, object
        /// or a non-class type is equal only if identical.
        /// </summary>
        private class MethodParameterTypesComparer : IEqualityComparer<Type>
        {
            public bool Equals(Type x, Type y)
            {
                if (x == y)
                    return true;

                if (!IsCustomClass(x) || !IsCustomClass(y))
                    return false;

                if (AreCorespondingMacroAccessorTypes(x, y))
                    return true;

                return AreCorespondingMacroAccessorGenericTypes(x.BaseType, y.BaseType);
            }

            private bool IsCustomClass(Type type)
            {
                return type.IsClass && _systemClasses.All(t => t != type);
            }

            private static bool AreCorespondingMacroAccessorTypes(Type x, Type y)
            {
                return x.BaseType == y.BaseType || x.BaseType == y || x == y.BaseType;
            }

            private static bool AreCorespondingMacroAccessorGenericTypes(Type x, Type y)
            {
                if (!x.IsConstructedGenericType || !y.IsConstructedGenericType)
                    return false;

                if (x.GenericTypeArguments.Length != y.GenericTypeArguments.Length)
                    return false;

                // i holds the argument count and j walks the arguments from 0.
                for (int i = x.GenericTypeArguments.Length, j = 0; j < i; j++)
                {
                    if (!AreCorespondingMacroAccessorTypes(x.GenericTypeArguments[j], y.GenericTypeArguments[j]))
                        return false;
                }

                return true;
            }

            public int GetHashCode(Type type)
            {
                return type.GetHashCode();
            }

            private readonly Type[] _systemClasses = { typeof(string), typeof(object) };
        }

        /// <summary>
        /// Matches by ElementName only, ignoring parameters. This suits properties and events,
        /// which pass empty parameter types.
        /// </summary>
        private static void UpdateSelectedLanguageToolItemDescription(List<ToolDescription> toolsDescriptions,
            Type[] neutralParameterTypes, Tool tool, Language language)
        {
            ToolDescription toolDescription = toolsDescriptions.FirstOrDefault(x => x.ElementName == tool.ElementName);

            if (toolDescription == null)
            {
                toolDescription = CreateToolDescription(tool, neutralParameterTypes, language);

                toolsDescriptions.Add(toolDescription);
            }
            else
            {
                UpdateToolDescription(toolDescription, tool, language);
            }
        }

        /// <summary>
        /// The name is taken only from the product-language attribute. Codes are kept per language,
        /// and an existing non-empty code is never overwritten, so the first member seen for a
        /// language wins.
        /// </summary>
        private static void UpdateToolDescription(ToolDescription toolDescription, Tool tool, Language language)
        {
            if (string.IsNullOrEmpty(toolDescription.ToolName) && language == _currentProductLanguage)
                toolDescription.ToolName = tool.Name;

            MacroCodeItem macroItem;
            if (!toolDescription.MacroCodes.TryGetValue(language, out macroItem))
            {
                MacroCodeItem newMacroItem = new MacroCodeItem(tool.Code, tool.CursorPosition);
                toolDescription.MacroCodes.Add(language, newMacroItem);
                return;
            }
            if (!string.IsNullOrEmpty(macroItem.Code))
                return;

            macroItem.Code = tool.Code;
            macroItem.CursorPosition = tool.CursorPosition;
        }

        private static ToolDescription CreateToolDescription(Tool tool, Type[] neutralParameterTypes, Language language)
        {
            // A null name here can be filled later by UpdateToolDescription or from a base class.
            string toolName = language == _currentProductLanguage ? tool.Name : null;

            MacroCodeItem macroItem = new MacroCodeItem(tool.Code, tool.CursorPosition);
            var macroCodes = new Dictionary<Language, MacroCodeItem> { { language, macroItem } };

            return new ToolDescription(toolName, tool.ElementName, neutralParameterTypes, macroCodes);
        }

        private static void AddToolItemDescription(List<ToolDescription> toolsDescriptions, MemberInfo member, bool isStatic)
        {
            if (member.HasObsoleteAttribute())
                return;

            // RU is tried first, then EN, so a member annotated for both always records the RU
            // variant here.
            InfoAttribute attribute = member.GetCurrentLanguageAttribute<InfoAttribute>(Language.RU);
            if (attribute == null)
                attribute = member.GetCurrentLanguageAttribute<InfoAttribute>(Language.EN);
            if (attribute == null)
                return;

            Tool tool = CreateToolItem(attribute, member, isStatic);
            UpdateSelectedLanguageToolItemDescription(toolsDescriptions, Type.EmptyTypes, tool, attribute.Language);
        }

        /// <summary>
        /// Builds a tool from one member's attribute, deriving any missing name and code from the
        /// member. For example, a void instance method Add(string name, int count = 5) without name
        /// or code gets the name "Add (name, count)" and the code ".Add(\"name\", count: 5);". The
        /// cursor is then placed at 6, just inside the opening quote. An explicitly empty name or
        /// code throws.
        /// </summary>
        public static Tool CreateToolItem(InfoAttribute attribute, MemberInfo member, bool isStatic)
        {
            string key = InfoAttribute.GetKey(member);

            string name = attribute.Name;
            string code = attribute.Code;

            MethodInfo methodInfo = member as MethodInfo;

            ParameterInfo[] parameters = methodInfo == null ? Array.Empty<ParameterInfo>() : methodInfo.GetParameters();

            bool isOperator = methodInfo != null
                              && methodInfo.IsSpecialName
                              && methodInfo.Name.StartsWith("op_");

            // A conversion operator becomes a cast expression, e.g. an operator from Meter to
            // Double yields "(Double)meter". It gets no dot prefix and cursor 0.
            if (isOperator)
            {
                string inputTypeName = parameters[0].ParameterType.Name;
                string returnTypeName = methodInfo.ReturnType.Name;

                string operatorCode = $"({returnTypeName}){ToLowerName(inputTypeName)}";

                if (name == null)
                    name = operatorCode;

                if (code == null)
                    code = operatorCode;
            }

            if (name == null)
            {
                name = member.Name;

                // Only parameter names are listed in the display name; types and defaults appear
                // only in the code.
                if (methodInfo != null && parameters.Length > 0)
                    name += " (" + String.Join(", ", parameters.Select(p => p.Name)) + ")";
            }
            else if (name.Length == 0)
                throw new ArgumentNullException(nameof(name), member.Name);

            bool isMethod = methodInfo != null;

            bool endsWithSemicolon = attribute.EndsWithSemicolon;
            if (code == null)
            {
                code = member.Name;

                if (isMethod)
                {
                    code += parameters.Length == 0 ? "()" : "(" + String.Join(", ", parameters.Select(GetParameterCode)) + ")";
                }
            }
            else if (code.Length == 0)
                throw new ArgumentNullException(nameof(code), member.Name);

            if (!isStatic && !isOperator)
                code = "." + code;

            // Void methods always end with a semicolon, whatever the attribute says.
            if ((member as MethodInfo)?.ReturnType == typeof(void))
            {
                endsWithSemicolon = true;
            }

            if (endsWithSemicolon)
                code += ";";

            // Only the first separator found is used; '[' is tried only when the code has no '('.
            // The cursor stays 0 when the separator is at or next to the end, or when it is
            // followed by something other than a letter or a quote. For example, "Foo()" and
            // "Foo();" give 0, while "Foo(x)" gives 4.
            int cursorPosition = 0;
            if (!isOperator)
            {
                foreach (char charToFind in SeparatorChars)
                {
                    int cursorOffset = code.IndexOf(charToFind);
                    if (cursorOffset != -1)
                    {
                        int cursorIndex = cursorOffset + 1;
                        if (code.Length <= cursorIndex + 1)
                            break;

                        if (code[cursorIndex] == '\"')
                        {
                            cursorPosition = cursorIndex + 1;
                            break;
                        }

                        if (!Char.IsLetter(code[cursorIndex]))
                            break;

                        cursorPosition = cursorIndex;
                        break;
                    }
                }
            }

            return new Tool(name, code, cursorPosition) { ElementName = key };
        }

        /// <summary>
        /// Optional parameters become named arguments with their default, e.g. "count: 5". Required
        /// strings become a quoted name, and annotated value tuples become a tuple literal of their
        /// lowercased element names. Every other parameter is written as its bare name.
        /// </summary>
        private static string GetParameterCode(ParameterInfo parameter)
        {
            Type type = parameter.ParameterType;

            if (parameter.IsOptional)
            {
                // Nullable types are unwrapped first, so an optional DateTime? or Guid? also
                // prints as default(...).
                if (type.IsNullable())
                    type = type.GetGenericArguments()[0];

                string value;

                if (type == typeof(DateTime) || type == typeof(Guid))
                    value = $"default({type.Name})";
                else
                {
                    object defaultValue = parameter.DefaultValue;

                    // Null defaults print as null before any type check, including for strings.
                    // Other values use invariant culture, so decimals always use a dot.
                    if (defaultValue == null)
                        value = "null";
                    else if (defaultValue is bool boolValue)
                        value = boolValue ? "true" : "false";
                    else if (type == typeof(string))
                        value = string.Format("\"{0}\"", defaultValue);
                    else
                        value = Convert.ToString(defaultValue, System.Globalization.CultureInfo.InvariantCulture);
                }

                return $"{parameter.Name}: {value}";
            }

            Type stringType = typeof(string);

            if (type == stringType)
                return $"\"{parameter.Name}\"";

            if (type.IsValueType && type.IsGenericType &&
                _valueTupleGenericDefinitionTypes.Contains(type.GetGenericTypeDefinition()))
            {
                TupleElementNamesAttribute tupleElementNamesAttribute =
                    parameter.GetCustomAttribute<TupleElementNamesAttribute>();

                if (tupleElementNamesAttribute != null)
                {
                    Type[] genericTypes = type.GenericTypeArguments;

                    // Element names come from the parameter's TupleElementNames attribute, e.g.
                    // (string Title, int Size) becomes ("title", size). Zip stops at the shorter
                    // of the type and name sequences.
                    var namesIterable = tupleElementNamesAttribute.TransformNames.Select(ToLowerName);
                    var tupleParameters = genericTypes.Zip(namesIterable,
                        (elementType, name) => elementType == stringType ? $"\"{name}\"" : name);

                    string convertArguments = String.Join(", ", tupleParameters);

                    return $"({convertArguments})";
                }
            }

            return parameter.Name;
        }

        /// <summary>
        /// Lowercases only the first character and keeps the rest, e.g. "Meter" becomes "meter".
        /// </summary>
        private static string ToLowerName(string name)
        {
            return name[0].ToString().ToLower() + name.Substring(1, name.Length - 1);
        }

        /// <summary>
        /// Open ValueTuple definitions from one to eight elements, used to recognize tuple
        /// parameters whatever their element types.
        /// </summary>
        private static readonly HashSet<Type> _valueTupleGenericDefinitionTypes = new HashSet<Type>
        {
            typeof(ValueTuple<>),
            typeof(ValueTuple<,>),
            typeof(ValueTuple<,,>),
            typeof(ValueTuple<,,,>),
            typeof(ValueTuple<,,,,>),
            typeof(ValueTuple<,,,,,>),
            typeof(ValueTuple<,,,,,,>),
            typeof(ValueTuple<,,,,,,,>),
        };
    }
}
