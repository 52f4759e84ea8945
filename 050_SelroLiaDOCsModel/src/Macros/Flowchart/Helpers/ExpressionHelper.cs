using System;
using System.Activities;
using System.Collections.Generic;
using System.Linq;
using SelroLia.DOCs.Model.Classes;
using SelroLia.DOCs.Model.Macros;
using SelroLia.DOCs.Model.Macros.Flowchart.Extensions;
using SelroLia.DOCs.Model.References;
using SelroLia.DOCs.Model.Search;
using SelroLia.DOCs.Model.Signatures;
using SelroLia.DOCs.Model.Signatures.Macros;
using SelroLia.DOCs.Model.Structure;
using SelroLia.DOCs.Resources.Strings;

namespace SelroLia.DOCs.Model.Macros.Flowchart.Helpers
{
    using SelroLia.DOCs.Model.Access;
    using SelroLia.DOCs.Model.Macros.Flowchart.Managers;
    using SelroLia.DOCs.Model.References.Macros;
    using Strings = SelroLia.DOCs.Resources.Strings;

    /// <summary>
    /// Помощник выражений.
    /// </summary>
    public static class ExpressionHelper
    {
        #region Методы

        /// <summary>
        /// Reads the argument text and resolves it by name on the connection of the running macro;
        /// throws when no reference matches, so callers never receive null.
        /// </summary>
        public static ReferenceInfo FindReference(this ActivityContext context, InArgument<string> reference)
        {
            string referenceName = reference.Get(context);
            return Helpers.ReferenceHelper.Find(context.GetConnection(), referenceName) ?? 
                throw new ArgumentNullException(nameof(reference), string.Format(Strings.Messages.ReferenceNotFoundException, referenceName));
        }

        /// <summary>
        /// Overload that discards the found reference info; it trims here and again in the inner
        /// overload, which does no harm.
        /// </summary>
        public static bool IsReferenceExpression(ServerConnection connection, string value)
        {
            // Trim throws on a null value; callers must pass non-null text.
            value = value.Trim();
            return IsReferenceExpression(connection, value, out ReferenceInfo _);
        }

        /// <summary>
        /// Определить, является ли узел выражением для справочника.
        /// </summary>
        /// <param name="value">Текст узла.</param>
        /// <param name="referenceInfo">Информация о справочнике.</param>
        /// <returns>True, если это выражение, иначе False.</returns>
        public static bool IsReferenceExpression(ServerConnection connection, string value, out ReferenceInfo referenceInfo)
        {
            // Stays null on every path that returns true, so callers may use the out value only
            // when the result is false.
            referenceInfo = null;

            value = value.Trim();

            // IsExpression reads the first character, so an empty string after Trim throws
            // IndexOutOfRangeException.
            if (IsExpression(value))
            {
                return true;
            }

            // Фильтр может быть в формате Guid, а также строковым выражением.
            if (!Guid.TryParse(value, out Guid referenceGuid))
            {
                // Text that is not a Guid is treated as an expression; only a Guid that resolves
                // to an existing reference counts as a literal reference.
                return true;
            }

            referenceInfo = Helpers.ReferenceHelper.Find(connection, referenceGuid);

            // A well-formed Guid that matches no reference is also treated as an expression.
            return referenceInfo == null;
        }

        /// <summary>
        /// A null argument yields the default value, while text that parses to no enum member
        /// throws. For example, with a default of None, null gives None and "Foo" throws.
        /// </summary>
        public static T GetEnumValue<T>(ActivityContext context, InArgument<string> argument, T defaultValue)
            where T : struct
        {
            string value = argument.Get(context);

            // Enum.TryParse here is case-sensitive and also accepts numeric strings, such as "1".
            return value == null ? defaultValue : Enum.TryParse(value, out T result) ?
                result : throw new ArgumentNullException(nameof(argument) + " value");
        }

        #endregion

        #region Связь

        /// <summary>
        /// Попытка парсинга элемента связи списка объектов из текста узла.
        /// </summary>
        /// <param name="referenceInfo">Информация о справочнике.</param>
        /// <param name="linkText">Описание связи\Имя связи.</param>
        /// <param name="linkGroup">Группа ссылок, связь.</param>
        /// <returns>Удалось ли спарсить элемент связи списка объектов.</returns>
        public static bool TryParseLink(ReferenceInfo referenceInfo, string linkText, out ParameterGroup linkGroup)
        {
            if (referenceInfo is null)
            {
                throw new ArgumentNullException(nameof(referenceInfo));
            }

            // Trim throws on null link text.
            linkText = linkText.Trim();

            if (Guid.TryParse(linkText, out Guid linkGuid))
            {
                // Если текст был в формате Guid, то ищем связь по GUIDу.
                linkGroup = ParameterGroupHelper.FindRelation(referenceInfo, linkGuid);
                return linkGroup != null;
            }

            // Нет, это только название связи.
            string path = ParameterGroupHelper.CombineListObjectPath(referenceInfo.Guid.ToString(), linkText);
            // The path is built from the reference Guid rather than its name, so both parts end up
            // bracketed, as in "[guid].[name]".
            return ParameterGroupHelper.TryParse(path, referenceInfo.Connection, out linkGroup);
        }

        /// <summary>
        /// Попытка парсинга элемента связи списка объектов из текста узла.
        /// </summary>
        /// <param name="referenceName">Наименование справочника.</param>
        /// <param name="linkText">Описание связи\Имя связи.</param>
        /// <param name="linkGroup">Группа ссылок, связь.</param>
        /// <returns>Удалось ли спарсить элемент связи списка объектов.</returns>
        public static bool TryParseLink(ServerConnection connection, string referenceName, string linkText, out ParameterGroup linkGroup)
        {
            linkText = linkText.Trim();

            // Guid lookup is used only when the reference name resolves to a real reference and
            // the link text is a Guid. Otherwise the raw reference name is used to build a path.
            if (!IsReferenceExpression(connection, referenceName, out ReferenceInfo referenceInfo) 
                && Guid.TryParse(linkText, out Guid linkGuid))
            {
                // Если текст был в формате Guid, то ищем связь по GUIDу.
                linkGroup = ParameterGroupHelper.FindRelation(referenceInfo, linkGuid);
                return linkGroup != null;
            }

            // Нет, это только название связи.
            string path = ParameterGroupHelper.CombineListObjectPath(referenceName, linkText);
            return ParameterGroupHelper.TryParse(path, connection, out linkGroup);
        }

        /// <summary>
        /// Определить, является ли выражение для списка объектов.
        /// </summary>
        /// <param name="value">Выражение параметра.</param>
        /// <param name="referenceName">Наименование справочника.</param>
        /// <returns>Выражение для списка объектов.</returns>
        public static bool IsObjectsListExpression(ServerConnection connection, string value, string referenceName)
        {
            // Фильтр может быть в формате Guid, а также строковым выражением.
            if (IsExpression(value))
            {
                // IsExpression is called without a Trim first, so leading spaces stop bracketed
                // text from being detected. Empty text throws.
                return true;
            }

            if (!Guid.TryParse(value, out Guid parameterGuid))
            {
                return true;
            }

            ReferenceInfo referenceInfo = Helpers.ReferenceHelper.Find(connection, referenceName);
            if (referenceInfo is null)
            {
                return true;
            }

            ParameterGroup parameterGroup = Helpers.ParameterGroupHelper.FindRelation(referenceInfo, parameterGuid);

            // Only a one-to-many table link found by Guid counts as a literal list of objects. A
            // missing reference or an unknown Guid is treated as an expression.
            return parameterGroup is null || !parameterGroup.IsTableOneToMany;
        }

        #endregion

        #region Класс объекта

        public static ClassObject FindClass(this ActivityContext context, InArgument<string> classObject, ReferenceInfo referenceInfo)
        {
            // Delegates using the reference description, which is the root parameter group.
            return FindClass(context, classObject, referenceInfo.Description);
        }

        /// <summary>
        /// Получить класс.
        /// </summary>
        /// <param name="context">Контекст.</param>
        /// <param name="classObject">Класс объектов.</param>
        /// <param name="parameterGroup">Группа, класс которой мы ищем.</param>
        /// <returns>Класс.</returns>
        public static ClassObject FindClass(this ActivityContext context, InArgument<string> classObject, ParameterGroup parameterGroup)
        {
            string classObjectValue = classObject.Get(context);
            // Empty or null text falls back to the first non-abstract class of the group.
            // Otherwise the class is looked up by name or Guid across the whole reference.
            ClassObject classByName = string.IsNullOrEmpty(classObjectValue) ?
                parameterGroup.Classes.GetNotAbstractClasses().FirstOrDefault() :
                Helpers.ClassObjectHelper.FindClass(parameterGroup.ReferenceGroup.ReferenceInfo, classObjectValue);

            // Throws ArgumentNullException both when a named class is missing and when the group
            // has no non-abstract class.
            return classByName ?? throw new ArgumentNullException(nameof(classObject), string.Format(Strings.Messages.ClassObjectNotFoundError, classObjectValue));
        }

        /// <summary>
        /// Попытка парсинга класса из текста узла.
        /// </summary>
        /// <param name="referenceName">Наименование справочника.</param>
        /// <param name="classObjectText">Имя класса.</param>
        /// <param name="classObject">Класс.</param>
        /// <returns>Удалось ли спарсить класс.</returns>
        public static bool TryParseClassObject(ServerConnection connection, string referenceName, string classObjectText, out ClassObject classObject)
        {
            ReferenceInfo referenceInfo = Helpers.ReferenceHelper.Find(connection, referenceName);
            if (referenceInfo is null)
            {
                classObject = null;
                return false;
            }

            return Helpers.ExpressionHelper.TryParseClassObject(referenceInfo, classObjectText, out classObject);
        }

        /// <summary>
        /// Попытка парсинга класса из текста узла.
        /// </summary>
        /// <param name="referenceInfo">Информация о справочнике.</param>
        /// <param name="classObjectText">Имя класса.</param>
        /// <param name="classObject">Класс.</param>
        /// <returns>Удалось ли спарсить класс.</returns>
        public static bool TryParseClassObject(ReferenceInfo referenceInfo, string classObjectText, out ClassObject classObject)
        {
            // Trim throws on null class text.
            classObjectText = classObjectText.Trim();
            classObject = Helpers.ClassObjectHelper.FindClass(referenceInfo, classObjectText);

            return classObject != null;
        }

        /// <summary>
        /// Определить, является ли узел выражением для класса объекта.
        /// </summary>
        /// <param name="value">Текст узла.</param>
        /// <param name="referenceName">Наименование справочника.</param>
        /// <returns>True, если это выражение, иначе False.</returns>
        public static bool IsClassObjectExpression(ServerConnection connection, string value, string referenceName)
        {
            return IsClassObjectExpression(connection, value, referenceName, out ClassObject _);
        }

        /// <summary>
        /// Определить, является ли узел выражением для класса объекта.
        /// </summary>
        /// <param name="value">Текст узла.</param>
        /// <param name="referenceName">Наименование справочника.</param>
        /// <param name="classObject">Класс.</param>
        /// <returns>True, если это выражение, иначе False.</returns>
        public static bool IsClassObjectExpression(this ServerConnection connection, string value, string referenceName, out ClassObject classObject)
        {
            return IsClassObjectExpression(connection, value, referenceName, out ReferenceInfo _, out classObject);
        }

        /// <summary>
        /// Определить, является ли узел выражением для класса объекта.
        /// </summary>
        /// <param name="value">Текст узла.</param>
        /// <param name="referenceName">Наименование справочника.</param>
        /// <param name="referenceInfo">Информация о справочнике.</param>
        /// <param name="classObject">Класс.</param>
        /// <returns>True, если это выражение, иначе False.</returns>
        public static bool IsClassObjectExpression(ServerConnection connection, string value, string referenceName, out ReferenceInfo referenceInfo, out ClassObject classObject)
        {
            // The out values stay null whenever the result is true, except that referenceInfo is
            // also set when the Guid matches no class.
            classObject = null;
            referenceInfo = null;

            value = value.Trim();
            if (IsExpression(value))
            {
                return true;
            }

            // Класс объекта может быть в формате Guid, а также строковым выражением.
            if (!Guid.TryParse(value, out _))
            {
                return true;
            }

            referenceInfo = Helpers.ReferenceHelper.Find(connection, referenceName);
            if (referenceInfo is null)
            {
                return true;
            }

            classObject = Helpers.ClassObjectHelper.FindClass(referenceInfo, value);

            return classObject == null;
        }

        #endregion

        #region Параметры

        /// <summary>
        /// Определить, является ли узел выражением для параметра.
        /// </summary>
        /// <param name="value">Текст узла.</param>
        /// <returns>True, если это выражение, иначе False.</returns>
        public static bool IsParameterExpression(this string value)
        {
            // Null counts as "not an expression", which is the opposite of what a malformed string
            // gets.
            if (value is null)
            {
                return false;
            }

            // The literal form is three '|'-separated parts, of which the first two must be Guids.
            // Any other shape is an expression.
            string[] items = value.Split('|');

            if (items.Length != 3)
            {
                return true;
            }

            // Параметр может быть в формате Guid, а также строковым выражением.
            for (int i = 0; i < items.Length - 1; i++)
            {
                if (!Guid.TryParse(items[i], out Guid guid))
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Определить, является ли выражение для параметра.
        /// </summary>
        /// <param name="value">Выражение параметра.</param>
        /// <param name="classObject">Класс объекта.</param>
        /// <param name="parameterInfo">Информация о параметре.</param>
        /// <returns>Выражение для параметра.</returns>
        public static bool IsParameterExpression(string value, ClassObject classObject, out ParameterInfo parameterInfo)
        {
            parameterInfo = null;
            if (value is null)
            {
                return false;
            }

            // A null class object is passed straight through to the lookup, because only value is
            // checked for null.
            parameterInfo = Helpers.ParameterHelper.FindParameter(classObject, value);

            return parameterInfo == null;
        }

        /// <summary>
        /// Получить значение параметра из контекста активности.
        /// </summary>
        /// <param name="context">Контекст.</param>
        /// <param name="parameter">Параметр.</param>
        /// <param name="classObject">Класс объекта.</param>
        /// <returns>Значение параметра.</returns>
        public static ParameterInfo FindParameter(ActivityContext context, InArgument<string> parameter, ClassObject classObject)
        {
            string parameterValue = parameter.Get(context);

            return Helpers.ParameterHelper.FindParameter(classObject, parameterValue) ?? 
                throw new ArgumentNullException(nameof(parameter), string.Format(Strings.Messages.ParameterNotFound, classObject.Name, parameterValue));
        }

        #endregion

        #region Прототип объекта справочника

        /// <summary>
        /// Попробовать найти прототип объекта справочника.
        /// </summary>
        /// <param name="value">Значение.</param>
        /// <param name="referenceInfo">Информация о справочнике.</param>
        /// <param name="prototypeObject">Объект-прототип.</param>
        /// <returns>Удалось ли найти.</returns>
        public static bool TryParsePrototype(string value, ReferenceInfo referenceInfo, out ReferenceObject prototypeObject)
        {
            prototypeObject = ParsePrototype(value, referenceInfo);
            return prototypeObject != null;
        }

        /// <summary>
        /// Попробовать найти прототип объекта справочника.
        /// </summary>
        /// <param name="value">Значение.</param>
        /// <param name="referenceInfo">Информация о справочнике.</param>
        /// <returns>Прототип объекта.</returns>
        public static ReferenceObject ParsePrototype(string value, ReferenceInfo referenceInfo)
        {
            if (referenceInfo == null)
            {
                return null;
            }

            // The reference is created in prototype mode, so the lookup searches prototype
            // objects.
            Reference reference = referenceInfo.CreateReference(true);

            // Trim throws on null; a null referenceInfo returns null before reaching this line.
            value = value.Trim();

            ReferenceObject prototypeObject;

            // В формате Guid
            if (Guid.TryParse(value, out Guid prototypeObjectGuid))
            {
                prototypeObject = reference.Find(prototypeObjectGuid);
            }
            else
            {
                // The filter is disposed when the else block ends, after the search has run.
                using var filter = new Filter(referenceInfo);
                filter.Terms.AddTerm(reference.ParameterGroup.DefaultVisibleParameter, ComparisonOperator.Equal, value);
                // A name match compares the default visible parameter for equality and takes the
                // first hit when there are several.
                prototypeObject = reference.Find(filter).FirstOrDefault();
            }

            return prototypeObject;
        }

        public static bool TryParseClassObjectWithPrototype(ServerConnection connection, string value, string referenceName, out ClassObject classObject, out ReferenceObject prototypeObject)
        {
            // Trim throws on a null reference name; the lookup trims again.
            referenceName = referenceName.Trim();

            ReferenceInfo referenceInfo = Helpers.ReferenceHelper.Find(connection, referenceName);
            return TryParseClassObjectWithPrototype(value, referenceInfo, out classObject, out prototypeObject);
        }

        public static bool TryParseClassObjectWithPrototype(string value, ReferenceInfo referenceInfo, out ClassObject classObject, out ReferenceObject prototypeObject)
        {
            classObject = null;
            prototypeObject = null;
            if (referenceInfo == null)
            {
                return false;
            }

            // The search is the same as in ParsePrototype and is repeated here, so changes to one
            // should be made to the other.
            Reference reference = referenceInfo.CreateReference(true);

            value = value.Trim();

            if (Guid.TryParse(value, out Guid prototypeObjectGuid))
            {
                prototypeObject = reference.Find(prototypeObjectGuid);
            }
            else
            {
                using var filter = new Filter(referenceInfo);
                filter.Terms.AddTerm(reference.ParameterGroup.DefaultVisibleParameter, ComparisonOperator.Equal, value);
                prototypeObject = reference.Find(filter).FirstOrDefault();
            }

            // When no prototype matches, the same text is tried as a class name or Guid. A
            // matching prototype supplies its own class instead.
            classObject = prototypeObject is null ?
                ClassObjectHelper.FindClass(referenceInfo, value) :
                prototypeObject.Class;

            return classObject != null;
        }

        #endregion

        #region Объект

        /// <summary>
        /// Получить объект справочника по его тексту.
        /// </summary>
        /// <param name="referenceName">Наименование справочника.</param>
        /// <param name="referenceObjectName">Текст объекта справочника.</param>
        /// <param name="referenceObject">Объект справочника.</param>
        /// <returns>Удалось ли найти объект справочника по тексту.</returns>
        public static bool TryParseReferenceObject(ServerConnection connection, string referenceName, string referenceObjectName, out ReferenceObject referenceObject)
        {
            // Create throws by default when the name resolves to nothing, so this overload throws
            // instead of returning false for an unknown reference.
            return TryParseReferenceObject(ReferenceHelper.Create(connection, referenceName), referenceObjectName, out referenceObject);
        }

        /// <summary>
        /// Получить объект справочника по его тексту.
        /// </summary>
        /// <param name="reference">Справочник.</param>
        /// <param name="referenceObjectName">Текст объекта справочника.</param>
        /// <returns>Удалось ли найти объект справочника по тексту.</returns>
        public static bool TryParseReferenceObject(Reference reference, string referenceObjectName, out ReferenceObject referenceObject)
        {
            referenceObject = null;

            if (reference is null)
            {
                return false;
            }

            referenceObjectName = referenceObjectName.Trim();

            if (Guid.TryParse(referenceObjectName, out Guid referenceObjectGuid))
            {
                // В формате Guid
                referenceObject = reference.Find(referenceObjectGuid);
                return referenceObject != null;
            }

            // В строковом формате
            referenceObject = reference.FindOne(reference.ParameterGroup.DefaultVisibleParameter, referenceObjectName);
            return referenceObject != null;
        }

        /// <summary>
        /// Получить специальный объект справочника по его тексту.
        /// </summary>
        /// <param name="reference">Справочник.</param>
        /// <param name="referenceObjectName">Текст объекта справочника.</param>
        /// <param name="referenceObject">Объект справочника.</param>
        /// <returns>Удалось ли найти объект справочника по тексту.</returns>
        public static bool TryParseSpecialReferenceObject<T>(this Reference reference, string referenceObjectName, out T referenceObject)
            where T : ReferenceObject
        {
            referenceObject = default;

            if(!TryParseReferenceObject(reference, referenceObjectName, out var referenceObjectTemp))
            {
                return false;
            }

            // An object of another runtime type gives false, even though it was found.
            referenceObject = referenceObjectTemp as T;

            return referenceObject != null;
        }

        public static ReferenceObject FindReferenceObject(ActivityContext context, ReferenceInfo referenceInfo, InArgument<string> referenceObject, bool prototypeMode = false)
        {
            Reference reference = referenceInfo.CreateReference(prototypeMode);
            string text = referenceObject.Get(context);

            // Any failure to find the object, including empty text, throws ArgumentNullException
            // without a message.
            return !TryParseReferenceObject(reference, text, out var result) ?
                throw new ArgumentNullException(nameof(referenceObject)) :
                result;
        }

        /// <summary>
        /// Определить, является ли узел выражением для объекта справочника.
        /// </summary>
        /// <param name="value">Значение.</param>
        /// <param name="reference">Выражение для справочника.</param>
        /// <param name="prototypeMode">Использовать режим прототипа.</param>
        /// <returns>True, если это выражение, иначе False.</returns>
        public static bool IsReferenceObjectExpression(ServerConnection connection, string value, string reference, bool prototypeMode = false)
        {
            return IsReferenceObjectExpression(connection, value, reference, out ReferenceObject _, prototypeMode);
        }

        /// <summary>
        /// Returns true when the text is an expression or matches no object, or when the object
        /// found is not of type T.
        /// </summary>
        public static bool IsSpecialReferenceObjectExpression<T>(ServerConnection connection, string value, string reference, out T referenceObject, bool prototypeMode = false)
            where T : ReferenceObject
        {
            var result = IsReferenceObjectExpression(connection, value, reference, out var referenceObjectTemp, prototypeMode);
            referenceObject = referenceObjectTemp as T;
            return result || referenceObject == null;
        }

        /// <summary>
        /// Определить, является ли узел выражением для объекта справочника.
        /// </summary>
        /// <param name="value">Значение.</param>
        /// <param name="reference">Наименование справочника.</param>
        /// <param name="referenceObject">Объект справочника.</param>
        /// <param name="prototypeMode">Использовать режим прототипа.</param>
        /// <returns>True, если это выражение, иначе False.</returns>
        public static bool IsReferenceObjectExpression(ServerConnection connection, string value, string reference, out ReferenceObject referenceObject, bool prototypeMode = false)
        {
            referenceObject = null;

            value = value.Trim();

            // Фильтр может быть в формате Guid, а также строковым выражением.
            if (IsExpression(value) || IsReferenceExpression(connection, reference, out ReferenceInfo referenceInfo) || !Guid.TryParse(value, out Guid referenceObjectGuid))
            {
                return true;
            }

            // By this point referenceInfo is known to be non-null, because IsReferenceExpression
            // returned false.
            referenceObject = referenceInfo.CreateReference(prototypeMode).Find(referenceObjectGuid);

            return referenceObject == null;
        }

        #endregion

        #region Тип подписи

        /// <summary>
        /// Найти тип подписи.
        /// </summary>
        /// <param name="context">Контекст.</param>
        /// <param name="signatureType">Тип подписи.</param>
        /// <returns>Тип подписи.</returns>
        public static SignatureType FindSignatureType(ActivityContext context, InArgument<string> signatureType)
        {
            string signatureTypeSer = signatureType.Get(context) ??
                throw new ArgumentNullException(nameof(signatureType), Strings.Messages.EmptySignatureTypeWarning);

            // A Guid match is exact; a name match ignores case, and the first match wins.
            List<SignatureType> signatureTypes = context.GetConnection().SignatureTypes;

            SignatureType result;
            if (Guid.TryParse(signatureTypeSer, out Guid signatureTypeGuid))
            {
                // Guid.
                result = signatureTypes.FirstOrDefault(st => st.Guid == signatureTypeGuid);
            }
            else
            {
                // Название типа подписи.
                result = signatureTypes.FirstOrDefault(st => string.Compare(st.Name, signatureTypeSer, true) == 0);
            }

            // The not-found case reuses the empty-value message.
            return result ?? throw new ArgumentNullException(nameof(signatureType), Strings.Messages.EmptySignatureTypeWarning);
        }

        #endregion

        #region Группа прав

        /// <summary>
        /// Найти группу прав.
        /// </summary>
        /// <param name="context">Контекст.</param>
        /// <param name="accessGroup">Группа прав.</param>
        /// <returns>Группа прав.</returns>
        public static AccessGroup FindAccessGroup(this ActivityContext context, InArgument<string> accessGroup)
        {
            string accessGroupSer = accessGroup.Get(context) ??
                throw new ArgumentNullException(nameof(accessGroup), Strings.Messages.AccessGroupNotSetError);

            // Only groups whose type is an object type are searched. The name match is
            // case-sensitive, unlike the one for signature types.
            AccessGroup[] accessGroups = context.GetConnection().AccessGroups.Where(ag => ag.Type.IsObject).ToArray();

            AccessGroup result;

            if (Guid.TryParse(accessGroupSer, out Guid accessGroupGuid))
            {
                // Guid.
                result = accessGroups.FirstOrDefault(ag => ag.Guid == accessGroupGuid);
            }
            else
            {
                // Название группы прав.
                result = accessGroups.FirstOrDefault(ag => ag.Name == accessGroupSer);
            }

            // При наличии
            return result ?? throw new ArgumentNullException(nameof(accessGroup), Strings.Messages.AccessGroupNotSetError);
        }

        #endregion

        #region Поисковое выражение

        public static Filter ParseFilter(string text, ReferenceInfo referenceInfo, MacroContext macroContext, bool validate = true)
        {
            if (text == null)
            {
                return null;
            }

            Filter result;
            // XML text is deserialized without validation and without the wrapping in
            // ArgumentException. referenceInfo may be null here.
            if (CodeManager.IsXml(text))
            {
                // Разбираем как XML.
                result = Filter.Deserialize(text, referenceInfo?.Connection);
            }
            else
            {
                try
                {
                    // Попытка разбора поискового выражения.
                    result = Filter.Parse(text, referenceInfo.Description);

                    if (validate)
                    {
                        result.Validate(macroContext);
                    }
                }
                catch (Exception e)
                {
                    // Parse and validation errors are combined into one ArgumentException, with
                    // the original error kept as the inner exception.
                    throw new ArgumentException(Strings.Messages.ErrorInTheSearchTerm + e.Message, nameof(text), e);
                }
            }

            return result;
        }

        /// <summary>
        /// Получить фильтр, указанный в качестве аргумента.
        /// </summary>
        /// <param name="context">Контекст.</param>
        /// <param name="filter">Фильтр.</param>
        /// <returns>Фильтр.</returns>
        public static Filter GetFilter(ActivityContext context, ReferenceInfo referenceInfo, InArgument<string> filter, bool validate = true)
        {
            Filter result = ParseFilter(filter.Get(context), referenceInfo, context.GetMacroContext(), validate);

            // Filter variables are bound from the activity context only when there is filter text;
            // null text returns null.
            if (result != null)
            {
                VariableManager.SetFilterVariables(result, context);
            }

            return result;
        }

        /// <summary>
        /// Получить фильтр, указанный в качестве аргумента.
        /// </summary>
        /// <param name="context">Контекст.</param>
        /// <param name="reference">Справочник.</param>
        /// <param name="filter">Фильтр.</param>
        /// <returns>Фильтр.</returns>
        public static Filter GetFilter(ActivityContext context, InArgument<string> reference, InArgument<string> filter, bool validate = true)
        {
            ReferenceInfo referenceInfo = FindReference(context, reference);
            return GetFilter(context, referenceInfo, filter, validate);
        }

        #endregion

        /// <summary>
        /// Определить, является ли значений выражением.
        /// </summary>
        /// <param name="value">Значение.</param>
        /// <returns>Является ли значений выражением.</returns>
        public static bool IsExpression(string value)
        {
            // Empty text throws IndexOutOfRangeException and null throws NullReferenceException;
            // callers trim and check first. A single "]" does not count, because its first
            // character is not '['.
            return value[0] == '[' && value[value.Length - 1] == ']';
        }

        public static bool IsExpressionOrNull(string value)
        {
            // Null, empty and whitespace-only text counts as an expression here, which avoids the
            // throw from IsExpression.
            return string.IsNullOrWhiteSpace(value) || IsExpression(value);
        }

        public static bool IsGuidValue(string value)
        {
            return Guid.TryParse(value, out _);
        }

        /// <summary>
        /// Попробовать получить значение аргумента.
        /// </summary>
        /// <typeparam name="T">Тип значения.</typeparam>
        /// <param name="argument">Аргумент.</param>
        /// <param name="value">Значение.</param>
        /// <returns>Удалось ли получить значение.</returns>
        public static bool TryParseInArgumentValue<T>(InArgument<T> argument, out T value)
            where T : class
        {
            value = null;
            // Only a constant Literal expression yields a value; a computed expression or a null
            // argument gives false.
            var literal = argument?.Expression as System.Activities.Expressions.Literal<T>;

            if (literal == null)
            {
                return false;
            }

            value = literal.Value;

            return value != null;
        }

        /// <summary>
        /// Получить значение выражения.
        /// </summary>
        /// <param name="expression">Выражение.</param>
        /// <returns>Значение выражения.</returns>
        public static string GetExpressionValue(string expression)
        {
            // Removes any run of leading '[' and '"' and any run of trailing '"' and ']'. For
            // example, "[\"abc\"]" becomes abc. Quote or bracket characters at the ends of the
            // value itself are removed as well.
            return expression.TrimStart('[', '"').TrimEnd('"', ']');
        }
        
        /// <summary>
        /// Сделать из значения выражение.
        /// </summary>
        /// <param name="value">Значение.</param>
        /// <returns>Выражение.</returns>
        public static string MakeExpressionValue(string value)
        {
            // The inverse of GetExpressionValue. For example, abc becomes ["abc"]. Quotes inside
            // the value are not escaped.
            return "[\"" + value + "\"]";
        }
    }
}
