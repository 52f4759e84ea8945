using System;
using System.Collections.Generic;
using System.Linq;

using SelroLia.DOCs.Model.Classes;
using SelroLia.DOCs.Model.Structure;
using SelroLia.DOCs.Model.Structure.Builders;

namespace SelroLia.DOCs.Model.References.Nomenclature
{
	/// <summary>
	/// Дерево видов справочника "Номенклатура".
	/// </summary>
	public class NomenclatureTypes : SpecialClassTree<NomenclatureType>
	{
		internal NomenclatureTypes(ParameterGroup group) : base(group)
		{
		}

		/// <summary>
		/// Вид "Заготовка".
		/// </summary>
		public NomenclatureType Piece => (NomenclatureType)Find(Keys.Piece);

		/// <summary>
		/// Коды системных видов справочника. Коды свои для этой сборки (UUID версии 5 от имени поля).
		/// </summary>
		public class Keys
		{
			/// <summary>
			/// Вид "Папка".
			/// </summary>
			public static readonly Guid Folder = new Guid("A5C3E747-8D7B-574E-BDFE-8FEB62FEF326");

			/// <summary>
			/// Вид "Объект".
			/// </summary>
			public static readonly Guid Object = new Guid("31AE3656-7298-58F9-A320-D60C353726BE");

			/// <summary>
			/// Вид "Материал основной номенклатуры".
			/// </summary>
			public static readonly Guid MaterialObject = new Guid("29961011-BED9-5A00-B21B-EEC539632B3D");

			/// <summary>
			/// Вид "Документ".
			/// </summary>
			public static readonly Guid Document = new Guid("04EBC93F-8BCF-52DF-BA45-3D6FF87EE731");

			/// <summary>
			/// Вид "Спецификация".
			/// </summary>
			public static readonly Guid BillOfMaterials = new Guid("1C664F7C-8696-56F7-AB5C-09C817F98E54");

			/// <summary>
			/// Вид "Материал".
			/// </summary>
			public static readonly Guid Material = new Guid("8C8814C5-8C87-5246-877E-BA3BA413A470");

			/// <summary>
			/// Вид "Сборочная единица".
			/// </summary>
			public static readonly Guid Assembly = new Guid("554D7E90-DECE-5EEB-8A23-B9D3939BF4F9");

			/// <summary>
			/// Вид "Деталь".
			/// </summary>
			public static readonly Guid Detail = new Guid("A231452F-9234-5EBB-8282-3497B1C2272B");

			/// <summary>
			/// Вид "Стандартное изделие".
			/// </summary>
			public static readonly Guid StandardItem = new Guid("B09605CB-118E-56EB-BC3C-76F82C401F27");

			/// <summary>
			/// Вид "Прочее изделие".
			/// </summary>
			public static readonly Guid OtherProducts = new Guid("F564B25B-F6F4-5B55-88D8-BE5181CA8A66");

			/// <summary>
			/// Вид "Чертеж".
			/// </summary>
			public static readonly Guid Drawing = new Guid("B4E37B4E-C0F6-5C92-A25B-46F5FBD308B4");

			/// <summary>
			/// Вид "Технологический процесс".
			/// </summary>
			public static readonly Guid TechnologicalProcess = new Guid("F453CF2E-A533-5BC3-A768-4DB08FBFF229");

			/// <summary>
			/// Вид "Оборудование".
			/// </summary>
			public static readonly Guid Equipment = new Guid("AEEB8FA6-26FF-5A48-9862-069800D885A8");

			/// <summary>
			/// Вид "Технологический узел".
			/// </summary>
			public static readonly Guid TechnologicalNode = new Guid("E3F10D0F-BDDF-5871-9A1D-618E013FC330");

			/// <summary>
			/// Вид "Изделие".
			/// </summary>
			public static readonly Guid Product = new Guid("37DB7088-775A-5B7D-AF76-1CB8A3E95197");

			/// <summary>
			/// Вид "Деталь-заготовка".
			/// </summary>
			public static readonly Guid Piece = new Guid("86709121-4FBD-55CA-9434-9DD3DC479C1F");

			/// <summary>
			/// Вид "Схема".
			/// </summary>
			public static readonly Guid Scheme = new Guid("754ADA01-A79D-53F2-A489-1BDB8E7746DD");

			/// <summary>
			/// Вид "Комплекс".
			/// </summary>
			public static readonly Guid Complex = new Guid("5EA7CE83-7ACA-502F-9CAB-AD4D0739CA8C");

			/// <summary>
			/// Вид "Комплект".
			/// </summary>
			public static readonly Guid Complete = new Guid("1E023477-4A9B-58C4-B727-DC709EF68A06");

			/// <summary>
			/// Вид "Сборочный узел".
			/// </summary>
			public static readonly Guid AssemblyNode = new Guid("9717A471-3153-51E2-968F-6AADD421B7A8");
		}

		/// <summary>
		/// Возвращает связи справочника со справочниками, на основе объектов которых созданы объекты видов
		/// (по настройкам синхронизации параметров номенклатуры).
		/// </summary>
		public List<ParameterGroup> GetLinkedGroups()
		{
			var result = new List<ParameterGroup>();
			var synchroReference = Owner.Connection.References.NomParametersSynchro;
			if (synchroReference == null)
				return result;

			foreach (var type in this)
			{
				var linkGuid = synchroReference.GetLinkGuidToLinkedReference(type.Guid);
				if (linkGuid == Guid.Empty)
					continue;

				var linkGroup = Owner.FindRelation(linkGuid);
				if (linkGroup != null && !result.Contains(linkGroup))
					result.Add(linkGroup);
			}

			return result;
		}

		public ParameterGroup FindLinkedGroup(int groupId) => GetLinkedGroups().FirstOrDefault(group => group.Id == groupId);

		public ParameterGroup FindLinkedGroup(Guid groupGuid) => GetLinkedGroups().FirstOrDefault(group => group.Guid == groupGuid);

		protected override NomenclatureType CreateClassObject(Guid classGuid)
		{
			return new NomenclatureType(this);
		}

		protected override ClassObjectAttributes CreateAttributes(NomenclatureType classObject)
		{
			return new NomenclatureTypeAttributes(classObject);
		}

		protected override ClassObjectAttributes CreateAttributes(ClassObjectBuilder builder)
		{
			return new NomenclatureTypeAttributes(builder);
		}
	}
}
