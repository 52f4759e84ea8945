using System;
using System.Collections.Generic;
using System.Reflection;
using SelroLia.DOCs.Common.Helpers.Configuration;

namespace SelroLia.DOCs.Common
{
	/// <summary>
	/// The transport and formats a program connects with (Default*) and serves with
	/// (Supporting*). Unless InitializeClientAppSettings reads others from the appSettings keys
	/// CommunicationMode, DataSerializer and Compression, they are WCF with the mode's default
	/// serializer and no compression.
	/// </summary>
	public static class DataFormatterSettings
	{
		public static CommunicationMode DefaultCommunicationMode { get; private set; } = CommunicationMode.WCF;

		/// <summary>
		/// None lets the connection choose the default of its communication mode.
		/// </summary>
		public static DataSerializerAlgorithm DefaultDataSerializerAlgorithm { get; private set; } = DataSerializerAlgorithm.None;

		public static CompressionAlgorithm DefaultCompressionAlgorithm { get; private set; } = CompressionAlgorithm.None;

		public static CommunicationMode SupportingCommunicationMode => DefaultCommunicationMode;

		/// <summary>
		/// Empty when no serializer was chosen, so the server takes its mode's default.
		/// </summary>
		public static IEnumerable<DataSerializerAlgorithm> SupportingDataSerializerAlgorithms
			=> DefaultDataSerializerAlgorithm == DataSerializerAlgorithm.None ? Array.Empty<DataSerializerAlgorithm>() : new[] { DefaultDataSerializerAlgorithm };

		public static IEnumerable<CompressionAlgorithm> SupportingCompressionAlgorithms
			=> new[] { DefaultCompressionAlgorithm };

		/// <summary>
		/// Reads the settings of the program whose entry assembly is given; a missing or unknown
		/// value keeps the current one.
		/// </summary>
		public static void InitializeClientAppSettings(Assembly assembly)
		{
			var settings = new ConfigurationManagerHelper(assembly);

			DefaultCommunicationMode = Parse(settings.GetStringSetting("CommunicationMode"), DefaultCommunicationMode);
			DefaultDataSerializerAlgorithm = Parse(settings.GetStringSetting("DataSerializer"), DefaultDataSerializerAlgorithm);
			DefaultCompressionAlgorithm = Parse(settings.GetStringSetting("Compression"), DefaultCompressionAlgorithm);
		}

		private static TEnum Parse<TEnum>(string value, TEnum defaultValue)
			where TEnum : struct
		{
			if (String.IsNullOrWhiteSpace(value))
				return defaultValue;
			return Enum.TryParse(value.Trim(), true, out TEnum result) && Enum.IsDefined(typeof(TEnum), result) ? result : defaultValue;
		}
	}
}
