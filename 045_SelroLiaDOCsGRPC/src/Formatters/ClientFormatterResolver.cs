/*
 * Builds, for a client base type, an envelope type, a client type and a formatter type, then
 * returns a new formatter instance. BuildClassFormatter runs these steps in order: it reads the
 * service methods once, lets the envelope build write BuildMethod into each entry, and passes that
 * same list on to ClientBuilder. The formatter's Create is a single newobj on the client type.
 */
using System;
using System.Reflection.Emit;

using SelroLia.DOCs.Common.DynamicAssembly;
using SelroLia.DOCs.RPC.Generator;
using SelroLia.DOCs.RPC.Services;

namespace SelroLia.DOCs.GRPC.Formatters
{
	internal static class ClientFormatterResolver
	{
		internal static object GetBuiltinFormatter<T>()
		{
			var client = BuildClassFormatter(typeof(T));
			// Activator uses the parameterless constructor that BuildDefaultCtor adds to the
			// formatter type.
			return Activator.CreateInstance(client);
		}

		private static Type BuildClassFormatter(Type clientBaseType)
		{
			var methods = ClientStructure.GetMethods(clientBaseType, false);
			var envType = ClientEnvelopBuilder.Build(clientBaseType, methods);
			var clientType = ClientBuilder.Build(clientBaseType, envType, methods);

			return BuildFormatter(clientBaseType, clientType);
		}

		private static Type BuildFormatter(Type clientBaseType, Type clientType)
		{
			var baseType = ClientBuilderTypes.ClientFormatterType.MakeGenericType(clientBaseType);
			var name = BuilderHelper.CreateClassName(DynamicAssemblyHolder.ModuleName, clientBaseType, "Formatter");
			// The formatter is public and sealed, derives from ClientFormatter of the client base
			// type, and is defined in the shared dynamic module.
			var builder = DynamicAssemblyHolder.Builder.DefineType(
				name,
				System.Reflection.TypeAttributes.Public | System.Reflection.TypeAttributes.Sealed |
				System.Reflection.TypeAttributes.AutoClass | System.Reflection.TypeAttributes.BeforeFieldInit,
				baseType);

			BuilderHelper.BuildDefaultCtor(builder, baseType);

			var method = builder.DefineMethod(
				"Create",
				System.Reflection.MethodAttributes.FamANDAssem | System.Reflection.MethodAttributes.Family |
				System.Reflection.MethodAttributes.Final | System.Reflection.MethodAttributes.Virtual |
				System.Reflection.MethodAttributes.HideBySig,
				clientBaseType,
				ServiceTypes.ClientSettingsArrayType);
			BuilderHelper.DefineParameterName(method, "settings");

			var iL = method.GetILGenerator();
			// Create passes the settings to the first constructor that GetConstructors returns on
			// the client type, so that constructor must take exactly one settings argument.
			iL.Emit(OpCodes.Ldarg_1);
			iL.Emit(OpCodes.Newobj, clientType.GetConstructors()[0]);
			iL.Emit(OpCodes.Ret);

			return builder.CreateType();
		}
	}
}
