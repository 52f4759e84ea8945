/*
 * Generates at runtime a sealed subclass of ServerFormatter<T> for a service base type. It reads
 * the service methods through ServerStructure and has ServerBuilder build a server type. It then
 * defines a formatter in the dynamic assembly whose CreateServerDefinition and Bind overrides pass
 * their arguments straight to the static S_CreateServerDefinition and S_Bind methods of that
 * server type. GetBuiltinFormatter creates one instance of the result.
 */
namespace SelroLia.DOCs.GRPC.Formatters
{
    using System;
    using System.Reflection;
    using System.Reflection.Emit;

    using SelroLia.DOCs.Common.DynamicAssembly;
    using SelroLia.DOCs.RPC.Generator;

    static class ServerFormatterResolver
    {
        internal static object GetBuiltinFormatter<T>()
        {
            var formatterType = BuildClassFormatter(typeof(T));
            // Calls the parameterless constructor that BuildFormatter defines on the generated
            // type.
            return Activator.CreateInstance(formatterType);
        }

        private static Type BuildClassFormatter(Type serverBaseType)
        {
            var serviceMethods = ServerStructure.GetMethods(serverBaseType);

            var serverType = ServerBuilder.Build(serverBaseType, serviceMethods);

            var formatterTypeGeneric = BuildFormatter(serverBaseType, serverType);
            return formatterTypeGeneric;
        }

        private static Type BuildFormatter(Type serverBaseType, Type serverType)
        {
            // Both methods are found by name on the generated server type and called statically,
            // so their parameters must match the override arguments below in number and order.
            var createDefinitionMethod = serverType.GetMethod("S_CreateServerDefinition");
            var bindMethod = serverType.GetMethod("S_Bind");

            var parentType = GrpcServiceTypes.ServerFormatterType.MakeGenericType(serverBaseType);
            var className = BuilderHelper.CreateClassName("SelroLia.DOCs.GRPC.Service", serverBaseType, "Formatter");
            var typeBuilder = DynamicAssemblyHolder.Builder.DefineType(
                className,
                TypeAttributes.Public | TypeAttributes.Sealed | TypeAttributes.AutoClass | TypeAttributes.BeforeFieldInit,
                parentType);

            // Needed because GetBuiltinFormatter creates the formatter through
            // Activator.CreateInstance with no arguments.
            BuilderHelper.BuildDefaultCtor(typeBuilder, parentType);

            // Family (4) | FamANDAssem (2) gives 6, which is the Public access value; with Virtual
            // and the base member's name and signature, this method overrides the abstract
            // CreateServerDefinition.
            var definitionBuilder = typeBuilder.DefineMethod(
                nameof(ServerFormatter<object>.CreateServerDefinition),
                MethodAttributes.Family | MethodAttributes.FamANDAssem | MethodAttributes.Final | MethodAttributes.HideBySig | MethodAttributes.Virtual,
                GrpcServiceTypes.ServerServiceDefinitionType,
                GrpcServiceTypes.ServerBuildSettingsTypes);

            BuilderHelper.DefineParameterNames(definitionBuilder, GrpcServiceTypes.ServerBuildSettingsNames);

            var definitionIL = definitionBuilder.GetILGenerator();

            // Argument 0 is the formatter instance and is not passed, since the target method is
            // static.
            definitionIL.Emit(OpCodes.Ldarg_1);          // Sessions
            definitionIL.Emit(OpCodes.Ldarg_2);          // ServerBuildSettings
            definitionIL.Emit(OpCodes.Ldarg_3);          // IChannelsHolder
            definitionIL.Emit(OpCodes.Call, createDefinitionMethod);
            definitionIL.Emit(OpCodes.Ret);

            var bindBuilder = typeBuilder.DefineMethod(
                nameof(ServerFormatter<object>.Bind),
                MethodAttributes.Family | MethodAttributes.FamANDAssem | MethodAttributes.Final | MethodAttributes.HideBySig | MethodAttributes.Virtual,
                null,
                GrpcServiceTypes.ServerBuildSettingsBindTypes);

            BuilderHelper.DefineParameterNames(bindBuilder, GrpcServiceTypes.ServerBuildSettingsBindNames);

            var bindIL = bindBuilder.GetILGenerator();

            bindIL.Emit(OpCodes.Ldarg_1);               // Sessions
            bindIL.Emit(OpCodes.Ldarg_2);               // ServerBuildSettings
            bindIL.Emit(OpCodes.Ldarg_3);               // ServiceBinderBase
            // The fourth argument lies past the Ldarg_1 to Ldarg_3 short forms, so it needs an
            // explicit index.
            bindIL.Emit(OpCodes.Ldarg_S, 4);            // IChannelsHolder
            bindIL.Emit(OpCodes.Call, bindMethod);      // Binder (Dynamic)
            bindIL.Emit(OpCodes.Ret);

            // CreateType finalises the type; typeBuilder cannot be changed after this.
            var typeGeneric = typeBuilder.CreateType();
            return typeGeneric;
        }
    }
}
