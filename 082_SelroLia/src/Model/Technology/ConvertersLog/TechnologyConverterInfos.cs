/*
 * Provides lazily created, shared ConverterInfo descriptors, one per technology converter, each
 * pairing a display name with the field name of its bool column in the converters log. The
 * typical/group process converter and the assembly operation converter both depend on the process
 * and structure converters. A log check for them therefore requires both of those flags.
 */
namespace SelroLia.Model.Technology.ConvertersLog
{
	public static class TechnologyConverterInfos
	{
		private static ConverterInfo _techProcessConverterInfo;
		private static ConverterInfo _techRouteConverterInfo;
		private static ConverterInfo _typicalGroupTPConverterInfo;
		private static ConverterInfo _techStructureConverterInfo;
		private static ConverterInfo _assemblyOperationConverterInfo;

		public static ConverterInfo TechProcess_108007 => _techProcessConverterInfo ??=
			new ConverterInfo("(108007) Конвертер техпроцессов", "main_technology_conv");

		public static ConverterInfo TechRoute_119401 => _techRouteConverterInfo ??=
			new ConverterInfo("(119401) Конвертер технологических маршрутов", "tech_route_conv");

		/// <summary>
		/// On first access the dependencies are attached once; reading TechProcess_108007 and
		/// TechStructure_126083 creates those descriptors if they do not exist yet.
		/// </summary>
		public static ConverterInfo TypicalGroupTP_133412
		{
			get
			{
				if (_typicalGroupTPConverterInfo == null)
				{
					_typicalGroupTPConverterInfo =
						new ConverterInfo("(133412) Конвертер типового/группового техпроцесса", "typical_group_conv");
					_typicalGroupTPConverterInfo.AddDependencyConverters(new[] { TechProcess_108007, TechStructure_126083 });
				}

				return _typicalGroupTPConverterInfo;
			}
		}

		public static ConverterInfo TechStructure_126083 => _techStructureConverterInfo ??=
			new ConverterInfo("(126083) Конвертер технологической структуры. Сборочный узел", "tech_struct_conv");

		/// <summary>
		/// Built the same way as TypicalGroupTP_133412, with the same two dependency converters.
		/// </summary>
		public static ConverterInfo AssemblyOperation_130414
		{
			get
			{
				if (_assemblyOperationConverterInfo == null)
				{
					_assemblyOperationConverterInfo =
						new ConverterInfo("(130414) Конвертер сборочной операции", "assembly_operation_conv");
					_assemblyOperationConverterInfo.AddDependencyConverters(new[] { TechProcess_108007, TechStructure_126083 });
				}

				return _assemblyOperationConverterInfo;
			}
		}
	}
}
