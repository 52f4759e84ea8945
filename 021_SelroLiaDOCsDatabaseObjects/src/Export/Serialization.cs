/*
 * Builds one XmlSerializer per SerializedObjects enum member, in enum order, on first access,
 * using double-checked locking. Types are found in two ways: fixed mappings for a few members, or
 * a name lookup in ReferenceDataObject's assembly across four namespaces. Register separately
 * passes a fixed list of data types to XmlDataWriter.
 */
using System;
using System.Linq;
using System.Xml.Serialization;
using SelroLia.DOCs.Common;
using SelroLia.DOCs.Common.TextSerializers;
using SelroLia.DOCs.Data;
using SelroLia.DOCs.Data.Dialogs;
using SelroLia.DOCs.Data.Stages;
using SelroLia.DOCs.Data.Catalogs;

using Object = System.Object;
using ReferenceDataObject = SelroLia.DOCs.Data.ReferenceDataObject;

namespace SelroLia.DOCs.DatabaseObjects.Export
{
    internal static class Serialization
    {
        static readonly Object _syncClassObject = new Object();
        /// <summary>
        /// Indexed by SerializedObjects value and null until the first read of Serializers.
        /// </summary>
        static XmlSerializer[] _serializers;

        public static XmlSerializer[] Serializers
        {
            get
            {
                // Fast path without taking the lock once the array is built.
                if (_serializers != null)
                    return _serializers;

                lock (_syncClassObject)
                {
                    // Checked again inside the lock, because another thread may have built the
                    // array while this one waited.
                    if (_serializers != null)
                        return _serializers;

                    Type baseType = typeof(ReferenceDataObject);
                    // Index i serves both as a position in the names array and as an enum value.
                    // Enum.GetNames orders names by value, so this needs the enum values to run 0
                    // to n-1.
                    String[] names = Enum.GetNames(typeof(SerializedObjects));
                    // Namespaces are tried in this order and the first match wins. For example, a
                    // name is tried in Data, then in Data.Dialogs, Data.Stages and Data.Catalogs.
                    String[] namespaces = new String[] { baseType.Namespace, baseType.Namespace + ".Dialogs", baseType.Namespace + ".Stages", baseType.Namespace + ".Catalogs" };
                    Type[] types = new Type[names.Length];

                    for (int i = 0; i < names.Length; i++)
                    {
                        // The members below map to fixed types instead of the name lookup. This
                        // includes the Settings member, which maps to ClassGroupSettings rather
                        // than Settings.
                        if (i == (int)SerializedObjects.ExternalLinkedObject)
                        {
                            types[i] = typeof(ExternalLinkedObject);
                            continue;
                        }

                        if (i == (int)SerializedObjects.StageAccessGroup)
                        {
                            types[i] = typeof(StageAccessGroup);
                            continue;
                        }

                        if (i == (int)SerializedObjects.ProductStructureExcludedLink)
                        {
                            types[i] = typeof(ProductStructureExcludedLink);
                            continue;
                        }

                        if (i == (int)SerializedObjects.Access)
                        {
                            types[i] = typeof(Access);
                            continue;
                        }

                        if (i == (int)SerializedObjects.AccessFilter)
                        {
                            types[i] = typeof(SelroLia.DOCs.Data.AccessFilter);
                            continue;
                        }

                        if (i == (int)SerializedObjects.Settings)
                        {
                            types[i] = typeof(SelroLia.DOCs.Data.ClassGroupSettings);
                            continue;
                        }

                        if (i == (int)SerializedObjects.AccessGroup)
                        {
                            types[i] = typeof(SelroLia.DOCs.Data.AccessGroup);
                            continue;
                        }

                        foreach (String ns in namespaces)
                        {
                            // If no namespace holds a type by that name, types[i] stays null.
                            types[i] = baseType.Assembly.GetType(ns + "." + names[i]);
                            if (types[i] != null)
                                break;
                        }
                    }

                    // Assigned only after the array is complete, so readers outside the lock never
                    // see a partial array. Two kinds may name one type (Settings and
                    // ClassGroupSettings): each type gets one serializer, shared by its kinds.
                    Type[] distinctTypes = types.Distinct().ToArray();
                    // FromTypes returns its serializers in the same order as the input types, so
                    // IndexOf on distinctTypes finds each one.
                    XmlSerializer[] made = XmlSerializer.FromTypes(distinctTypes);
                    // The result again has one entry per enum member, so callers can index it by
                    // SerializedObjects value.
                    _serializers = types.Select(t => made[Array.IndexOf(distinctTypes, t)]).ToArray();

                    return _serializers;
                }
            }
        }

        /// <summary>
        /// Has no run-once guard, so each call repeats every XmlDataWriter.Register call listed
        /// here.
        /// </summary>
        public static void Register()
        {
            XmlDataWriter.Register<ParameterGroupDialogData>();
            XmlDataWriter.Register<Catalog>();

            XmlDataWriter.Register<SelroLia.DOCs.Data.AccessGroup>();
            XmlDataWriter.Register<Access>();
            XmlDataWriter.Register<SelroLia.DOCs.Data.AccessFilter>();
            XmlDataWriter.Register<SelroLia.DOCs.Data.Settings>();
            XmlDataWriter.Register<SelroLia.DOCs.Data.ClassGroupSettings>();

            XmlDataWriter.Register<SelroLia.DOCs.Data.ParameterGroup>();
            XmlDataWriter.Register<SelroLia.DOCs.Data.ParameterInfo>();
            XmlDataWriter.Register<SelroLia.DOCs.Data.Index>();
            XmlDataWriter.Register<SelroLia.DOCs.Data.ParameterGroupEventHandler>();
            XmlDataWriter.Register<SelroLia.DOCs.Data.ParameterGroupEvent>();

            XmlDataWriter.Register<SchemeData>();
            XmlDataWriter.Register<StageAccessGroup>();

            XmlDataWriter.Register<ReferenceClassesInfo>();
            XmlDataWriter.Register<SelroLia.DOCs.Data.SignatureType>();
            XmlDataWriter.Register<SelroLia.DOCs.Data.ApplicationDataObject>();
        }
    }
}
