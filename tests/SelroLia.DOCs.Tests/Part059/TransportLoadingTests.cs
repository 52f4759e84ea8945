/*
 * Checks that a transport library is found by its file name in the folder of the assembly that
 * declares AssemblyLoader, and that a missing one yields null unless the caller asks for an
 * exception. It also checks how call parameters are turned into closed generic wrapper types and
 * into Func or Action constructors. Each test builds its own loader or calls WrapperExtensions
 * directly, and the tests share no state.
 */
using System;
using System.IO;

using SelroLia.DOCs.Common.Plugins;
using SelroLia.DOCs.RPC.Data;
using SelroLia.DOCs.RPC.Generator;

using Xunit;

namespace SelroLia.DOCs.Tests.Part059
{
	/// <summary>
	/// ServiceManager picks the transport library by file name (AdditionalAssemblies) and loads it
	/// with AssemblyLoader from beside SelroLia.DOCs.Common.dll.
	/// </summary>
	public class TransportLoadingTests
	{
		[Theory]
		[InlineData(AdditionalAssemblies.GRPC, "SelroLia.DOCs.GRPC")]
		[InlineData(AdditionalAssemblies.WCF, "SelroLia.DOCs.WCF")]
		public void TransportLibrary_IsFoundByItsFileName_BesideCommon(string fileName, string assemblyName)
		{
			var loader = new AssemblyLoader(fileName);

			Assert.True(File.Exists(loader.FilePath), loader.FilePath);
			// Only the folders are compared: the resolved path must lie in the directory of the
			// assembly that declares AssemblyLoader.
			Assert.Equal(Path.GetDirectoryName(typeof(AssemblyLoader).Assembly.Location), Path.GetDirectoryName(loader.FilePath));
			Assert.Equal(assemblyName, loader.LoadAssembly().GetName().Name);
		}

		[Fact]
		public void MissingLibrary_GivesNoType_UnlessAskedToThrow()
		{
			// ServiceManager treats a null type as "library not found" and retries later.
			var loader = new AssemblyLoader("SelroLia.DOCs.Missing.dll");

			// With false, the missing file gives null. With true, the same lookup throws
			// FileNotFoundException.
			Assert.Null(loader.GetInterfaceInAssembly<IDisposable>(false));
			Assert.Throws<FileNotFoundException>(() => loader.GetInterfaceInAssembly<IDisposable>(true));
		}

		[Fact]
		public void ParametersWrapper_IsClosedOverTheCallParameters()
		{
			Assert.Equal(typeof(ParametersWrapper), WrapperExtensions.BuildParametersWrapper());
			// No types give the non-generic wrapper. Two types give the two-argument generic
			// wrapper, closed over them in the order given.
			Assert.Equal(typeof(ParametersWrapper<int, string>), WrapperExtensions.BuildParametersWrapper(typeof(int), typeof(string)));

			var wrapper = ParametersWrapper.Create(1, "a", 2.5);
			Assert.Equal(new object[] { 1, "a", 2.5 }, wrapper.GetParameters());
		}

		[Fact]
		public void ParametersWrapper_RefusesMoreThanTwelveParameters()
		{
			// Thirteen types is one more than the twelve the test name allows, so building the
			// wrapper must throw.
			var types = new Type[13];
			for (int i = 0; i < types.Length; i++)
				types[i] = typeof(int);

			Assert.Throws<NotSupportedException>(() => WrapperExtensions.BuildParametersWrapper(types));
		}

		[Fact]
		public void DelegateCtor_IsFuncWhenTheCallReturnsAValue_ElseAction()
		{
			// DeclaringType names the delegate. For Func the last type is the return type, while
			// Action takes both types as arguments.
			Assert.Equal(typeof(Func<int, string>), WrapperExtensions.BuildDelegateCtor(true, typeof(int), typeof(string)).DeclaringType);
			Assert.Equal(typeof(Action<int, string>), WrapperExtensions.BuildDelegateCtor(false, typeof(int), typeof(string)).DeclaringType);
		}
	}
}
