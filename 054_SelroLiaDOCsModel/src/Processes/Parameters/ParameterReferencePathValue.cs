/*
 * Holds a path into reference data as two strings, one of names for display and one of GUIDs for
 * resolution, and at run time reads the value at that path from the objects of the active action.
 * GetValue parses the GUID string into a path on the context connection and gathers values from
 * each object through the private GetValue. It then tries the descriptor's own conversion, and
 * otherwise converts using the type that GetPathItemRealType derives from the path. IsValid, Copy
 * and the XML methods work only from the two strings and the action data.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using SelroLia.DOCs.Common;
using SelroLia.DOCs.Model.Processes.Events.Contexts.Data;
using SelroLia.DOCs.Model.Processes.Objects;
using SelroLia.DOCs.Model.Processes.Variables;
using SelroLia.DOCs.Model.References;
using SelroLia.DOCs.Model.Search.Path;
using SelroLia.DOCs.Resources.Strings;
using EventContext = SelroLia.DOCs.Model.Processes.Events.Contexts.EventContext;
using ReferenceObject = SelroLia.DOCs.Model.References.ReferenceObject;

namespace SelroLia.DOCs.Model.Processes.Parameters
{
    /// <summary>
    /// Путь к объекту справочника.
    /// </summary>
    [Serializable]
    public sealed class ParameterReferencePathValue : ParameterValue
    {
        /// <summary>
        /// These attribute names key both WriteXml and ReadXml, so changing one makes values
        /// written earlier read back as null.
        /// </summary>
        private const string _referenceNameString = "ReferenceName";
        private const string _referenceGuidString = "ReferenceGuid";

        public ParameterReferencePathValue()
        {
        }

        /// <summary>
        /// Used by Copy; the clone carries both strings and so resolves the same path.
        /// </summary>
        private ParameterReferencePathValue(ParameterReferencePathValue source)
        {
            if (source is null)
                throw new ArgumentNullException(nameof(source));

            ReferencePartNameString = source.ReferencePartNameString;
            ReferencePartGuidString = source.ReferencePartGuidString;
        }

        /// <summary>
        /// Часть пути к объекту справочника (имена).
        /// </summary>
        [System.Xml.Serialization.XmlAttribute]
        public string ReferencePartNameString
        {
            get;
            set;
        }

        /// <summary>
        /// Часть пути к объекту справочника (идентификаторы).
        /// </summary>
        [System.Xml.Serialization.XmlAttribute]
        public string ReferencePartGuidString
        {
            get;
            set;
        }

        /// <summary>
        /// Casts context.Data to ProcessActionContextData with no check, so other context data
        /// throws InvalidCastException.
        /// </summary>
        internal override object GetValue(EventContext context, ProcessParameterDescriptor descriptor)
        {
            // Only the GUID string is parsed; the name string serves GetPresentationString and
            // ToString.
            var path = ReferencePath.Parse(ReferencePartGuidString, context.Connection);

            var objects = ((ProcessActionContextData)context.Data).ActiveAction.GetData().GetReferenceObjects();
            // With no objects, null is returned before any conversion is tried.
            if (objects.Length == 0)
                return null;

            object value;

            // A single object's result is not wrapped, so a scalar path yields a scalar and a
            // one-to-many path yields that object's list.
            if (objects.Length == 1)
            {
                value = GetValue(objects[0], path);
            }
            else if (path.IsOneToMany())
            {
                var allValues = new List<object>();

                foreach (var o in objects)
                {
                    // For a one-to-many path each object's collection is flattened into one list;
                    // results that are not enumerable, including null, add nothing.
                    if (GetValue(o, path) is System.Collections.IEnumerable collection)
                        allValues.AddRange(collection.OfType<object>());
                }

                value = allValues;
            }
            else
            {
                var allValues = new List<object>();

                foreach (var o in objects)
                {
                    // For a single-valued path with several objects, non-null values are gathered:
                    // three objects with one null value give a two-item list.
                    var v = GetValue(o, path);
                    if (v is not null)
                        allValues.Add(v);
                }

                value = allValues;
            }

            // The descriptor's conversion wins; the type-based fallback below runs only when it
            // fails.
            if (descriptor.TryConvertFrom(context, value, out var convertedValue))
                return convertedValue;

            if (value is not null)
            {
                var context2 = new ProcessTypeDescriptorContext(context.Connection);

                // isArray is set when the path crosses a one-to-many link, and newType is then an
                // array type.
                var newType = GetPathItemRealType(path, out var isArray);

                if (descriptor.Info.Type.IsArray)
                {
                    if (isArray && BaseVariablesHelper.CanConvertArrayFrom(context2, descriptor.Info.Type.GetElementType(), newType.GetElementType()))
                    {
                        var result = new List<object>();

                        foreach (var item in (System.Collections.IEnumerable)value)
                        {
                            // Each item of value is converted as an array to the target element
                            // type and flattened into one result; a result that is not enumerable
                            // contributes nothing.
                            var valueArray = (BaseVariablesHelper.ConvertArrayFrom(context2, descriptor.Info.Type.GetElementType(), item) as System.Collections.IEnumerable)
                                ?.OfType<object>() ?? Array.Empty<object>();
                            result.AddRange(valueArray);
                        }

                        return result.ToArray();
                    }

                    // A single-valued path feeding an array target is wrapped in a one-element
                    // array.
                    if (!isArray && BaseVariablesHelper.CanConvertFrom(context2, descriptor.Info.Type.GetElementType(), newType))
                    {
                        return new object[] { BaseVariablesHelper.ConvertFrom(context2, descriptor.Info.Type.GetElementType(), value) };
                    }
                }
                else
                {
                    if (!isArray && BaseVariablesHelper.CanConvertFrom(context2, descriptor.Info.Type, newType))
                    {
                        return BaseVariablesHelper.ConvertFrom(context2, descriptor.Info.Type, value);
                    }
                }
            }

            // When no conversion applies, the raw value or gathered list is returned unchanged.
            return value;
        }

        /// <summary>
        /// A parameter value gives its value, an object value its reference object, and a
        /// collection a list of those; other collection items are dropped, and null,
        /// NullObjectValue or any other kind give null.
        /// </summary>
        private static object GetValue(ReferenceObject referenceObject, ReferencePath path)
        {
            var objectValue = referenceObject.GetObjectValue(path, false);

            if (objectValue is null || objectValue is NullObjectValue)
                return null;

            if (objectValue.IsParameter)
                return ((ParameterObjectValue)objectValue).Value;

            if (objectValue.IsObject)
                return ((ReferenceObjectValue)objectValue).Object;

            if (objectValue.IsCollection)
            {
                var values = new List<object>();

                foreach (var value in (ObjectValueCollection)objectValue)
                {
                    if (value.IsParameter)
                        values.Add(((ParameterObjectValue)value).Value);
                    else if (value.IsObject)
                        values.Add(((ReferenceObjectValue)value).Object);
                }

                return values;
            }

            return null;
        }

        /// <summary>
        /// Links, parent and master objects map to ReferenceObject, signatures to SignatureType,
        /// parameters to their language type; any other item type returns typeof(DBNull) at once
        /// with isArray false. A one-to-many link anywhere in the path turns the result into an
        /// array type, so such a path ending at a string parameter gives string[] and isArray true.
        /// </summary>
        public static Type GetPathItemRealType(ReferencePath path, out bool isArray)
        {
            isArray = false;

            Type resultType = null;

            switch (path.CurrentItem.Type)
            {
                case PathItemType.Link:
                case PathItemType.ParentObject:
                case PathItemType.MasterObject:
                    resultType = typeof(ReferenceObject);
                    break;
                case PathItemType.Signature:
                    resultType = typeof(Signatures.SignatureType);
                    break;
                case PathItemType.Parameter:
                    resultType = ((ParameterPathItem)path.CurrentItem).Parameter.Type.LanguageType;
                    break;
                default:
                    return typeof(DBNull);
            }

            if (path.Any(pi => pi.Type == PathItemType.Link && ((LinkPathItem)pi).IsOneToMany()))
            {
                isArray = true;
                resultType = resultType.MakeArrayType();
            }

            return resultType;
        }

        /// <summary>
        /// Valid only for action context data whose active action holds exactly one object; any
        /// other context data gives false without throwing.
        /// </summary>
        internal override bool IsValid(EventContext context)
        {
            if (context.Data is not ProcessActionContextData actionContext)
                return false;

            return actionContext.ActiveAction.GetData().ObjectsList.Count == 1;
        }

        internal override ParameterValue Copy()
        {
            return new ParameterReferencePathValue(this);
        }

        public override string GetPresentationString()
        {
            return Texts.ObjectParameterText + ": " + ReferencePartNameString;
        }

        internal override void WriteXml(XmlWriter writer)
        {
            writer.WriteStringAttribute(_referenceNameString, ReferencePartNameString);
            writer.WriteStringAttribute(_referenceGuidString, ReferencePartGuidString);
        }

        /// <summary>
        /// GetAttribute returns null for a missing attribute, so either property can end up null.
        /// </summary>
        internal override void ReadXml(XmlReader reader)
        {
            ReferencePartNameString = reader.GetAttribute(_referenceNameString);
            ReferencePartGuidString = reader.GetAttribute(_referenceGuidString);
        }

        public override string ToString()
        {
            return ReferencePartNameString;
        }
    }
}
