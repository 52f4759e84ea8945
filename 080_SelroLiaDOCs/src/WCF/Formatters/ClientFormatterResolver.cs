/*
 * Generates at runtime a sealed ClientFormatter<T> subclass whose Create constructs a generated
 * client. BuildClassFormatter collects the client's service methods and interface info, then
 * builds an envelope type and a client type from it. BuildFormatter wraps that client in a
 * formatter type in the shared dynamic module. The static constructor registers an assembly
 * resolver before any of this runs.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Reflection.Emit;

using SelroLia.DOCs.Common.DynamicAssembly;
using SelroLia.DOCs.RPC.Generator;
using SelroLia.DOCs.RPC.Services;

using BuilderHelper = SelroLia.DOCs.Common.DynamicAssembly.BuilderHelper;

namespace SelroLia.DOCs.WCF.Formatters
{
    static class ClientFormatterResolver
    {
        static ClientFormatterResolver()
        {
            AppDomain.CurrentDomain.AssemblyResolve += CurrentDomain_AssemblyResolve;
        }


        /// <summary>
        /// Answers a request for an assembly named like the dynamic module by returning the
        /// assembly that asked, then detaches itself, so it serves only the first such request. Any
        /// other name gets null, which leaves resolution to other handlers.
        /// </summary>
        static Assembly CurrentDomain_AssemblyResolve(object sender, ResolveEventArgs args)
        {
            string name = new AssemblyName(args.Name).Name;
            if (name == "SelroLia.DOCs.WCF.Service" && args.RequestingAssembly is not null)
            {
                AppDomain.CurrentDomain.AssemblyResolve -= CurrentDomain_AssemblyResolve;
                return args.RequestingAssembly;
            }

            return null;
        }


        internal static object GetBuiltinFormatter<T>()
        {
            return Activator.CreateInstance(BuildClassFormatter(typeof(T)));
        }


        static Type BuildClassFormatter(Type clientBaseType)
        {
            List<ServiceMethod> methods = ClientStructure.GetMethods(clientBaseType, true);
            ServiceInterfaceInfo serviceInterfaceInfo = ServiceInterfaceCache.GetInterface(ServiceTypes.GetServiceInfo(clientBaseType), methods);

            // The envelope type is built before the client because ClientBuilder takes it as
            // input.
            Type dataEnvelopType = ClientEnvelopBuilder.Build(clientBaseType, methods, serviceInterfaceInfo);
            Type clientType = ClientBuilder.Build(clientBaseType, dataEnvelopType, methods, serviceInterfaceInfo);
            return BuildFormatter(clientBaseType, clientType);
        }


        static Type BuildFormatter(Type clientBaseType, Type clientType)
        {
            Type clienFormatterBase = ClientBuilderTypes.ClientFormatterType.MakeGenericType(clientBaseType);

            string typeName = BuilderHelper.CreateClassName(DynamicAssemblyHolder.ModuleName, clientBaseType, "Formatter");
            TypeBuilder builder = DynamicAssemblyHolder.Builder.DefineType(
                typeName,
                TypeAttributes.Public | TypeAttributes.Sealed | TypeAttributes.AutoClass | TypeAttributes.BeforeFieldInit,
                clienFormatterBase);

            // -- ctor
            BuilderHelper.BuildDefaultCtor(builder, clienFormatterBase);

            // -- create
            MethodBuilder methodBuilder = builder.DefineMethod(
                nameof(ClientFormatter<ServiceClient>.Create),
                MethodAttributes.Public | MethodAttributes.Final | MethodAttributes.Family | MethodAttributes.FamANDAssem | MethodAttributes.Virtual |
                MethodAttributes.HideBySig,
                clientBaseType,
                ClientBuilderTypes.ClientCtorBindingTypes);
            BuilderHelper.DefineParameterNames(methodBuilder, ClientBuilderTypes.ClientCtorBindingNames);

            ILGenerator generator = methodBuilder.GetILGenerator();
            generator.Emit(OpCodes.Ldarg_1);
            generator.Emit(OpCodes.Ldarg_2);
            generator.Emit(OpCodes.Ldarg_3);
            // Arguments 1 to 3 are settings, binding and remoteAddress; argument 0 is the
            // formatter. They go in that order to the first constructor reflection lists, so the
            // generated client must expose that constructor with matching parameters, and the new
            // object is returned as the base client type.
            generator.Emit(OpCodes.Newobj, clientType.GetConstructors()[0]);
            generator.Emit(OpCodes.Ret);

            return builder.CreateType();
        }
    }
}
