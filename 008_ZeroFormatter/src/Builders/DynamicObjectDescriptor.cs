/*
 * Collects and validates the properties that a generated formatter serializes, in
 * DataMemberAttribute.Order order. GetProperties checks the type's kind and data-contract status.
 * It picks public instance properties that carry the attribute, or, for virtual getters, whose
 * same-named base-type property carries it. It then enforces the accessor and uniqueness rules,
 * and VerifyMember checks each property type against FormatterUtil.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Linq.Expressions;
using System.Reflection;
using ZeroFormatter.Formatters;
using ZeroFormatter.Internal;
using SelroLia.DOCs.Common.Extensions;
using System.Runtime.Serialization;

namespace ZeroFormatter.Builders
{
    static class DynamicObjectDescriptor
    {
        /// <summary>
        /// isClass selects the rules. True requires a class whose properties have non-private
        /// virtual get and set accessors; false requires a value type and applies no accessor
        /// rules. A property that breaks a rule throws rather than being skipped.
        /// </summary>
        public static PropertyInfo[] GetProperties(TypeResolverInfo resolverInfo, bool isClass)
        {
            var objectType = resolverInfo.Type;
            var ti = resolverInfo.TypeInfo;

            if (isClass)
            {
                if (!ti.IsClass)
                {
                    throw new InvalidOperationException("Type must be class. " + objectType.Name);
                }
            }
            else
            {
                if (!ti.IsValueType)
                {
                    throw new InvalidOperationException("Type must be class. " + objectType.Name);
                }
            }

            if (!resolverInfo.IsDataContract)
            {
                throw new InvalidOperationException("Type must be marked with ZeroFormattableAttribute. " + objectType.Name);
            }

            // Keyed by Order so that duplicates are detected. Orders need not be contiguous; for
            // example, 0, 2 and 5 become array positions 0, 1 and 2.
            var results = new Dictionary<int, PropertyInfo>();

            var allProperties = ti.GetProperties(BindingFlags.Public | BindingFlags.Instance);

            foreach (var item in allProperties)
            {
                int index;
                if (resolverInfo.IsDataContract)
                {
                    var parHandler = item.GetAttribute<DataMemberAttribute>();
                    if (parHandler == null)
                    {
                        // virtual and does not have parent Attribute try to retrieve from base
                        if (item.GetMethod?.IsVirtual == true)
                        {
                            // Walks up from the direct base type and stops at the first same-named
                            // property that has the attribute. A base property without the
                            // attribute does not end the search.
                            for (Type baseType = ti.BaseType; baseType != null; baseType = baseType.BaseType)
                            {
                                PropertyInfo baseTypeProperty = baseType.GetProperty(item.Name);
                                if (baseTypeProperty != null)
                                {
                                    parHandler = baseTypeProperty.GetAttribute<DataMemberAttribute>();
                                    if (parHandler != null)
                                        break;
                                }
                            }
                        }
                    }
                    // A property with no DataMemberAttribute on itself or on any base is skipped
                    // without error.
                    if (parHandler == null)
                        continue;
                    index = parHandler.Order;
                }
                else
                {
                    throw new NotSupportedException();
                }
                var getMethod = item.GetGetMethod(nonPublic: true);
                var setMethod = item.GetSetMethod(nonPublic: true);

                if (isClass)
                {
                    // Accessors are fetched including non-public ones, so protected get or set
                    // accessors pass this check while private ones fail.
                    if (getMethod == null || setMethod == null || getMethod.IsPrivate || setMethod.IsPrivate)
                    {
                        throw new InvalidOperationException("Public property must needs both public/protected get and set accessor" + objectType.Name + "." + item.Name);
                    }

                    if (!getMethod.IsVirtual || !setMethod.IsVirtual)
                    {
                        throw new InvalidOperationException("Public property's accessor must be virtual " + objectType.Name + "." + item.Name);
                    }
                }

                // A repeated Order throws instead of overwriting the earlier property.
                if (results.ContainsKey(index))
                {
                    throw new InvalidOperationException("IndexAttribute is not allow duplicate number " + objectType.Name + "." + item.Name + ", Index:" + index);
                }

                // Called before the property is stored, so an unsupported property type aborts the
                // whole call.
                VerifyMember(resolverInfo.ResolverType, item);

                results[index] = item;
            }

            // Sorting by the Order key sets each property's header slot in the emitted formatter.
            return results
                .OrderBy(p => p.Key)
                .Select(p => p.Value)
                .ToArray();
        }

        static void VerifyMember(Type resolverType, PropertyInfo property)
        {
            // Resolves the resolver for the property type. If FormatterUtil returns an
            // IErrorFormatter, the exception that formatter supplies is thrown.
            var resolver = ObjectHelper.GetResolverType(property.PropertyType, resolverType);
            var mem = FormatterUtil.Get(resolver, property.PropertyType);
            if (mem is IErrorFormatter ef)
                throw ef.GetException();
        }
    }
}
