/*
 * Provides data-contract surrogates that pass objects through ObjectSubstituteConvert with a
 * configured DateTimeKind, once for writing and once for reading. The shared base class holds the
 * two kinds, and setting either one to Unspecified makes that direction return the object
 * unchanged. The non-generic surrogate works on an object plus its target type. It leaves types
 * and import hooks alone by returning null or the input type. CreateGenericSurrogate copies both
 * kinds into a new typed surrogate for T.
 */
using System;
using System.CodeDom;
using System.Collections.ObjectModel;
using System.Reflection;
using System.Runtime.Serialization;
using SelroLia.DOCs.Common.DataSerializers;
using SelroLia.DOCs.RPC.ObjectSubstitute;

namespace SelroLia.DOCs.WCFExtensions.Behaviors
{
    public abstract class ObjectSubstituteSurrogateBase
    {
        public DateTimeKind DateTimeKindToSerialize { get; set; }
        public DateTimeKind DateTimeKindToDeserialize { get; set; }
    }

    public class ObjectSubstituteSurrogate 
        : ObjectSubstituteSurrogateBase, IDataContractSurrogateFactory, IDataContractSurrogate
    {
        /// <summary>
        /// Used when writing. With DateTimeKindToSerialize set to Utc, obj goes through Transform
        /// with Utc; with Unspecified, obj is returned as is.
        /// </summary>
        public object GetObjectToSerialize(object obj, Type targetType)
        {
            if (DateTimeKindToSerialize == DateTimeKind.Unspecified)
                return obj;

            return ObjectSubstituteConvert.NonGeneric.Transform(targetType, obj, DateTimeKindToSerialize);
        }
        public object GetDeserializedObject(object obj, Type targetType)
        {
            if (DateTimeKindToDeserialize == DateTimeKind.Unspecified)
                return obj;

            return ObjectSubstituteConvert.NonGeneric.Transform(targetType, obj, DateTimeKindToDeserialize);
        }

        public object GetCustomDataToExport(MemberInfo memberInfo, Type dataContractType) => null;
        public object GetCustomDataToExport(Type clrType, Type dataContractType) => null;
        /// <summary>
        /// Identity mapping: no contract type is replaced, so only instance values are changed.
        /// </summary>
        public Type GetDataContractType(Type type) => type;

        public void GetKnownCustomDataTypes(Collection<Type> customDataTypes) {}

        public Type GetReferencedTypeOnImport(string typeName, string typeNamespace, object customData) => null;
        public CodeTypeDeclaration ProcessImportedType(CodeTypeDeclaration typeDeclaration, CodeCompileUnit compileUnit) => null;

        /// <summary>
        /// Each call returns a new instance holding a copy of the current kinds, so later changes
        /// to this surrogate do not reach it.
        /// </summary>
        public IDataContractSurrogate<T> CreateGenericSurrogate<T>() =>
            new ObjectSubstituteSurrogate<T>()
            {
                DateTimeKindToSerialize = DateTimeKindToSerialize,
                DateTimeKindToDeserialize = DateTimeKindToDeserialize,
            };
    }

    public class ObjectSubstituteSurrogate<T> : ObjectSubstituteSurrogateBase, IDataContractSurrogate<T>
    {
        public T GetDeserializedObject(T obj)
        {
            if (DateTimeKindToSerialize == DateTimeKind.Unspecified)
                return obj;

            return ObjectSubstituteConvert.Transform(obj, DateTimeKindToSerialize);
        }

        public T GetObjectToSerialize(T obj)
        {
            if (DateTimeKindToDeserialize == DateTimeKind.Unspecified)
                return obj;

            return ObjectSubstituteConvert.Transform(obj, DateTimeKindToDeserialize);
        }
    }
}
