/*
 * Emits abstract WCF contract interfaces into the shared dynamic module. Create and CreateCallback
 * define the service and callback interface types, and the three Build methods add abstract
 * members tagged as sync, async or one-way operations. Callers must add all members before calling
 * CreateType, and HasCallback decides whether a callback interface is needed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Reflection.Emit;

using SelroLia.DOCs.RPC.Generator;
using SelroLia.DOCs.RPC.Services;

using BuilderHelper = SelroLia.DOCs.Common.DynamicAssembly.BuilderHelper;

namespace SelroLia.DOCs.WCF.Formatters
{
    static class InterfaceBuilder
    {
        /// <summary>
        /// Operation types whose results reach the client through callback members. Feedback is not
        /// listed, so it never causes a callback interface on its own.
        /// </summary>
        private static readonly HashSet<OperationType> _interfaceOperations = new()
        {
            OperationType.ServerStreaming,
            OperationType.DuplexStreaming,
            OperationType.Notify,
        };


        public static bool HasCallback(this List<ServiceMethod> methods)
        {
            return methods.Any(m => _interfaceOperations.Contains(m.Type));
        }

        public static TypeBuilder Create(ServiceInfo info, string typeName, string suffix, Type callbackInterfaceType)
        {
            string interfaceName = BuilderHelper.CreateIntrefaceName(DynamicAssemblyHolder.ModuleName, typeName, suffix);
            // ClassSemanticsMask carries the same value as Interface, so together with Abstract
            // this defines a public interface.
            TypeBuilder builder = DynamicAssemblyHolder.Builder.DefineType(
                interfaceName,
                TypeAttributes.Abstract | TypeAttributes.AutoClass | TypeAttributes.ClassSemanticsMask | TypeAttributes.Public);

            // Only service interfaces get a service contract, which names the callback type, and
            // the one-way S_CancelRequest member taking a Guid; CreateCallback adds neither.
            builder.SetServiceContract(info.Name, info.TransferMode, callbackInterfaceType);

            // send cancel request

            BuildOneWayOperationMethod(builder, "S_CancelRequest", null, ServiceTypes.GuidTypes, WcfServiceTypes.RequestIdName);

            return builder;
        }


        public static TypeBuilder CreateCallback(string typeName, string suffix)
        {
            string interfaceName = BuilderHelper.CreateIntrefaceName(DynamicAssemblyHolder.ModuleName, typeName, suffix);
            TypeBuilder builder = DynamicAssemblyHolder.Builder.DefineType(
                interfaceName,
                TypeAttributes.Abstract | TypeAttributes.AutoClass | TypeAttributes.ClassSemanticsMask | TypeAttributes.Public);
            return builder;
        }


        /// <summary>
        /// Family and FamANDAssem together equal Public, and VtableLayoutMask equals NewSlot, which
        /// gives the public abstract new-slot virtual member an interface needs. Two-way members
        /// also get a fault contract.
        /// </summary>
        public static void BuildOperationMethod(TypeBuilder builder, string name, Type returnType, Type[] parameterTypes, params string[] parameterNames)
        {
            // void Call(int x, int y);

            MethodBuilder methodBuilder = builder.DefineMethod(
                name,
                MethodAttributes.Virtual | MethodAttributes.Family | MethodAttributes.FamANDAssem | MethodAttributes.Abstract |
                MethodAttributes.HideBySig | MethodAttributes.VtableLayoutMask,
                returnType,
                parameterTypes);
            BuilderHelper.DefineParameterNames(methodBuilder, parameterNames);

            methodBuilder.SetOperationContract();
            methodBuilder.SetFaultContract();
        }


        /// <summary>
        /// Appends Async to the member name but keeps the plain name as the operation name, so it
        /// pairs with a sync member of that name; no fault contract is set.
        /// </summary>
        public static void BuildOperationAsyncMethod(TypeBuilder builder, string name, Type returnType, Type[] parameterTypes, params string[] parameterNames)
        {
            // void Call(int x, int y);
            MethodBuilder methodBuilder = builder.DefineMethod(
                name + "Async",
                MethodAttributes.Virtual | MethodAttributes.Family | MethodAttributes.FamANDAssem | MethodAttributes.Abstract |
                MethodAttributes.HideBySig | MethodAttributes.VtableLayoutMask,
                returnType,
                parameterTypes);
            BuilderHelper.DefineParameterNames(methodBuilder, parameterNames);

            methodBuilder.SetOperationContract(name);
        }


        /// <summary>
        /// One-way members get only the one-way operation contract, and a null returnType defines
        /// them as void.
        /// </summary>
        public static void BuildOneWayOperationMethod(TypeBuilder builder, string name, Type returnType, Type[] parameterTypes, params string[] parameterNames)
        {
            // void Call(int x, int y);

            MethodBuilder methodBuilder = builder.DefineMethod(
                name,
                MethodAttributes.Virtual | MethodAttributes.Family | MethodAttributes.FamANDAssem | MethodAttributes.Abstract |
                MethodAttributes.HideBySig | MethodAttributes.VtableLayoutMask,
                returnType,
                parameterTypes);
            BuilderHelper.DefineParameterNames(methodBuilder, parameterNames);

            methodBuilder.SetIsOneWayOperationContract();
        }
    }
}
