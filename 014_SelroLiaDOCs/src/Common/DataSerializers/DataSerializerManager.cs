using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.ServiceModel.Description;

namespace SelroLia.DOCs.Common.DataSerializers
{
	/// <summary>
	/// The RPC wire formats: one IDataSerializerManager per DataSerializerAlgorithm. Text, XmlFxc,
	/// SystemBinary and Json are built in (data contract serializers), and MessagePack (the same
	/// contracts in MessagePack, MessagePackDataSerializerManager); other algorithms come from
	/// the IDataSerializerRegistrator classes of the loaded product assemblies. Before the first
	/// serializer is made, every IRegisterKnownTypes class of those assemblies is run, so the
	/// subclasses they register are known to the contracts.
	/// </summary>
	public static class DataSerializerManager
	{
		/// <summary>
		/// The algorithm of payloads that the transport carries as bytes of its own (error details,
		/// discovery messages, WCF messages of an XmlFxc endpoint).
		/// </summary>
		public const DataSerializerAlgorithm DefaultCustomDataSerializerAlgorithm = DataSerializerAlgorithm.SystemBinary;

		private const string ProductAssemblyPrefix = "SelroLia.";

		private static readonly ConcurrentDictionary<DataSerializerAlgorithm, IDataSerializerManager> _managers = new ConcurrentDictionary<DataSerializerAlgorithm, IDataSerializerManager>();
		private static readonly HashSet<DataSerializerAlgorithm> _builtIn = new HashSet<DataSerializerAlgorithm>();
		private static readonly HashSet<Assembly> _scannedAssemblies = new HashSet<Assembly>();

		static DataSerializerManager()
		{
			foreach (var algorithm in new[] { DataSerializerAlgorithm.Text, DataSerializerAlgorithm.XmlFxc, DataSerializerAlgorithm.SystemBinary, DataSerializerAlgorithm.Json })
			{
				_managers[algorithm] = new DataContractDataSerializerManager(algorithm);
				_builtIn.Add(algorithm);
			}

			_managers[DataSerializerAlgorithm.MessagePack] = new MessagePackDataSerializerManager();
		}

		#region Algorithms

		/// <summary>
		/// WCF serializes with its own data contracts (XmlFxc); the other transports carry bytes,
		/// in the default custom format.
		/// </summary>
		public static DataSerializerAlgorithm GetDefaultDataSerializerAlgorithm(CommunicationMode communicationMode)
			=> communicationMode == CommunicationMode.WCF ? DataSerializerAlgorithm.XmlFxc : DefaultCustomDataSerializerAlgorithm;

		/// <summary>
		/// The algorithm a client uses: None gives the mode's default, and XmlFxc, kept for WCF
		/// only, gives the default of any other mode.
		/// </summary>
		public static DataSerializerAlgorithm SelectDataSerializerAlgorithm(DataSerializerAlgorithm algorithm, CommunicationMode communicationMode)
		{
			if (algorithm == DataSerializerAlgorithm.None)
				return GetDefaultDataSerializerAlgorithm(communicationMode);
			if (algorithm == DataSerializerAlgorithm.XmlFxc && communicationMode != CommunicationMode.WCF)
				return GetDefaultDataSerializerAlgorithm(communicationMode);
			return algorithm;
		}

		/// <summary>
		/// The algorithm that turns a payload into bytes: None and XmlFxc (WCF's own XML) give the
		/// default custom algorithm, any other is kept.
		/// </summary>
		public static DataSerializerAlgorithm GetCustomDataSerializerAlgorithm(DataSerializerAlgorithm algorithm)
			=> algorithm == DataSerializerAlgorithm.None || algorithm == DataSerializerAlgorithm.XmlFxc ? DefaultCustomDataSerializerAlgorithm : algorithm;

		#endregion

		#region Serializers

		public static void Prepare<T>(DataSerializerAlgorithm algorithm) => GetManager(algorithm).Prepare<T>();

		public static Func<T, byte[]> GetSerializer<T>(DataSerializerAlgorithm algorithm) => GetManager(algorithm).GetSerializer<T>();

		public static Func<byte[], T> GetDeserializer<T>(DataSerializerAlgorithm algorithm) => GetManager(algorithm).GetDeserializer<T>();

		public static Func<T, ArraySegment<byte>> GetSegmentSerializer<T>(DataSerializerAlgorithm algorithm) => GetManager(algorithm).GetSegmentSerializer<T>();

		public static Func<ArraySegment<byte>, T> GetSegmentDeserializer<T>(DataSerializerAlgorithm algorithm) => GetManager(algorithm).GetSegmentDeserializer<T>();

		public static Action<Stream, T> GetStreamSerializer<T>(DataSerializerAlgorithm algorithm) => GetManager(algorithm).GetStreamSerializer<T>();

		public static Func<Stream, T> GetStreamDeserializer<T>(DataSerializerAlgorithm algorithm) => GetManager(algorithm).GetStreamDeserializer<T>();

		public static Func<T, byte[]> GetDefaultCustomSerializer<T>() => GetSerializer<T>(DefaultCustomDataSerializerAlgorithm);

		public static Func<byte[], T> GetDefaultCustomDeserializer<T>() => GetDeserializer<T>(DefaultCustomDataSerializerAlgorithm);

		public static Func<T, ArraySegment<byte>> GetDefaultCustomSegmentSerializer<T>() => GetSegmentSerializer<T>(DefaultCustomDataSerializerAlgorithm);

		public static Func<ArraySegment<byte>, T> GetDefaultCustomSegmentDeserializer<T>() => GetSegmentDeserializer<T>(DefaultCustomDataSerializerAlgorithm);

		/// <summary>
		/// Lets the algorithm's manager set up a WCF endpoint. False when the endpoint needs WCF's
		/// standard data contract behaviour instead (the built-in algorithms and None).
		/// </summary>
		public static bool ConfigureEndpoint(ServiceEndpoint endpoint, DataSerializerAlgorithm algorithm)
		{
			if (endpoint == null)
				throw new ArgumentNullException(nameof(endpoint));

			if (algorithm == DataSerializerAlgorithm.None || _builtIn.Contains(algorithm))
				return false;

			GetManager(algorithm).ConfigureEndpoint(endpoint);
			return true;
		}

		#endregion

		#region Managers

		private static IDataSerializerManager GetManager(DataSerializerAlgorithm algorithm)
		{
			ScanAssemblies();

			if (_managers.TryGetValue(algorithm, out var manager))
				return manager;

			throw new NotSupportedException($"{nameof(DataSerializerAlgorithm)}.{algorithm}");
		}

		/// <summary>
		/// Runs, once per loaded product assembly, its IRegisterKnownTypes classes and takes the
		/// managers of its IDataSerializerRegistrator classes (a built-in algorithm is kept).
		/// </summary>
		private static void ScanAssemblies()
		{
			Assembly[] assemblies = AppDomain.CurrentDomain.GetAssemblies();
			lock (_scannedAssemblies)
			{
				foreach (var assembly in assemblies)
				{
					if (!IsProductAssembly(assembly) || !_scannedAssemblies.Add(assembly))
						continue;

					foreach (var type in GetLoadableTypes(assembly))
					{
						if (!IsUsable(type))
							continue;

						if (!type.IsClass || type.IsAbstract || type.ContainsGenericParameters || type.GetConstructor(Type.EmptyTypes) == null)
							continue;

						if (typeof(IRegisterKnownTypes).IsAssignableFrom(type))
							((IRegisterKnownTypes)Activator.CreateInstance(type)).Register();

						if (typeof(IDataSerializerRegistrator).IsAssignableFrom(type))
						{
							foreach (var manager in ((IDataSerializerRegistrator)Activator.CreateInstance(type)).GetManagers() ?? Enumerable.Empty<IDataSerializerManager>())
							{
								if (manager != null && !_builtIn.Contains(manager.Algorithm))
									_managers[manager.Algorithm] = manager;
							}
						}
					}
				}
			}
		}

		internal static bool IsProductAssembly(Assembly assembly)
			=> !assembly.IsDynamic && assembly.FullName.StartsWith(ProductAssemblyPrefix, StringComparison.Ordinal);

		private static bool IsUsable(Type type)
		{
			try
			{
				return typeof(IRegisterKnownTypes).IsAssignableFrom(type) || typeof(IDataSerializerRegistrator).IsAssignableFrom(type);
			}
			catch (TypeLoadException)
			{
				return false;
			}
		}

		/// <summary>
		/// The types of the assembly that load: each is resolved on its own, so a type whose
		/// fields need a library missing here (Mono lacks some Windows ones) is skipped instead of
		/// failing the whole assembly.
		/// </summary>
		internal static IEnumerable<Type> GetLoadableTypes(Assembly assembly)
		{
			const int typeDefTable = 0x02000000;
			foreach (var module in assembly.GetModules())
			{
				// Row 1 is the <Module> pseudo-type.
				for (int row = 2; ; row++)
				{
					Type type;
					try
					{
						type = module.ResolveType(typeDefTable | row);
					}
					catch (ArgumentOutOfRangeException)
					{
						break;
					}
					catch (ArgumentException)
					{
						break;
					}
					catch (TypeLoadException)
					{
						continue;
					}
					catch (BadImageFormatException)
					{
						continue;
					}
					catch (System.IO.FileNotFoundException)
					{
						continue;
					}

					if (type != null)
						yield return type;
				}
			}
		}

		#endregion
	}
}
