/*
 * When serializing, maps classes marked InternalDataContract onto their base data contract type,
 * and otherwise defers to the known-type resolver.
 */
using System.Runtime.Serialization;
using System.Xml;
using SelroLia.DOCs.Common;
using SelroLia.DOCs.Common.DataSerializers;
using SelroLia.DOCs.Common.Extensions;

namespace SelroLia.DOCs.WCFExtensions.Behaviors {
    public sealed class StandardDataContractResolver : DataContractResolver {
        private const string DataContractXsdBaseNamespace = "http://schemas.datacontract.org/2004/07/";

        public static StandardDataContractResolver Instance { get; } = new StandardDataContractResolver();

        public override System.Type ResolveName(string typeName, string typeNamespace, System.Type declaredType, DataContractResolver knownTypeResolver) {
            return knownTypeResolver.ResolveName(typeName, typeNamespace, declaredType, null);
        }

        public override bool TryResolveType(System.Type type, System.Type declaredType, DataContractResolver knownTypeResolver, out XmlDictionaryString typeName, out XmlDictionaryString typeNamespace) {
            // When the base derives directly from object and carries DataContract, its name is
            // written, and the namespace is the standard data contract prefix plus its CLR
            // namespace. For example, a base Shop.Order yields name Order and the prefix followed
            // by Shop.
            if (type.IsClass && type.HasAttribute<InternalDataContractAttribute>()) {
                type = type.BaseType;
                if (type.BaseType == typeof(object)) {
                    if (type.HasAttribute<DataContractAttribute>()) {
                        var dictionary = new XmlDictionary(2);
                        typeName = dictionary.Add(type.Name);
                        typeNamespace = dictionary.Add(DataContractXsdBaseNamespace + type.Namespace);
                        return true;
                    }
                    typeName = null;
                    typeNamespace = null;
                    return false;
                }
            }

            // Deeper hierarchies arrive here with type already replaced by its base, so the
            // known-type resolver sees the base type.
            return knownTypeResolver.TryResolveType(type, declaredType, null, out typeName, out typeNamespace);
        }
    }
}
