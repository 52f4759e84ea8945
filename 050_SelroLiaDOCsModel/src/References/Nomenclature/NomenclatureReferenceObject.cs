/*
 * Represents an object of the nomenclature reference. It reads parameters and links through fixed
 * GUID keys, and it fills in default values on every complex hierarchy link it creates, whether as
 * parent, as child, or as child with instance data. When the reference is linked to a product
 * structure, those links are tagged with the structure's master object id, and creating children
 * is allowed whatever the base rules say. The server checks each new complex link. The file also
 * declares an obsolete pair of parameter infos with value equality.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using SelroLia.DOCs.Common;
using SelroLia.DOCs.Data;
using SelroLia.DOCs.Model.Classes;
using SelroLia.DOCs.Model.Parameters;
using SelroLia.DOCs.Model.References.Files;
using SelroLia.DOCs.Model.References.Links;
using SelroLia.DOCs.Model.References.Materials;
using SelroLia.DOCs.Model.References.ObjectsInstances;
using SelroLia.DOCs.Model.Structure;
using SelroLia.DOCs.RPC.Client;
using ParameterInfo = SelroLia.DOCs.Model.Structure.ParameterInfo;

namespace SelroLia.DOCs.Model.References.Nomenclature
{
	public abstract class NomenclatureReferenceObject : SpecialReferenceObject<NomenclatureReference>
	{
		/// <summary>
		/// Parameter keys. Name is read through the indexer by the Name property, and Denotation
		/// and Version are required by NomenclatureType.SupportsVersions.
		/// </summary>
		public static class FieldKeys
		{
			public static readonly Guid Name = new Guid("45E0D244-55F3-4091-869C-FCF0BB643765");
			public static readonly Guid Denotation = new Guid("AE35E329-15B4-4281-AD2B-0E8659AD2BFB");
			public static readonly Guid Object = new Guid("27f5916b-1911-44c8-8511-a4f6dee948d9");
			public static readonly Guid Code = new Guid("31595A21-C0D2-4A94-9459-243F57196C40");
			public static readonly Guid Version = new Guid("0BF50EB0-42AB-410D-A9D5-B335D9C60E47");
			public static readonly Guid Mass = new Guid("ee3cbb2b-3c92-4fef-85e9-d5bc3c9ce206");
			public static readonly Guid Format = new Guid("42a5dd37-e537-46ab-88d2-97060ca46c1c");
			public static readonly Guid EndOfProduct = new Guid("e7ea4451-16b0-4dca-9b09-d96963e1c1e4");
			public static readonly Guid VariantName = new Guid("dab2c5d2-2063-4018-ba88-abe038f52557".ToLower());
			public static readonly Guid Letter = new Guid("07e8794b-37fc-4b9a-8072-da8bdbcb62c0");
			public static readonly Guid FNN = new Guid("aa759006-ac81-451a-8e1e-57d370d32bc8");
			public static readonly Guid AltRep = new Guid("3f80daa1-dc28-4701-b1dd-4222ad094c00");
			public static readonly Guid AltRepName = new Guid("05c1491c-fbee-4a0b-83b4-6e7495d7646e");
			public static readonly Guid AltRepCode = new Guid("b677c5ec-b99b-467c-a561-7ac75875a3fb");
			public static readonly Guid AltRepGroupGuid = new Guid("08ff204b-232a-463d-bdd0-32e189171e29");
		}

		/// <summary>
		/// Link keys. Files, LinkedTP and MainMaterialLink feed the accessors below, and
		/// BaseVersion is looked up as a parameter group by NomenclatureType.SupportsVersions.
		/// </summary>
		public static class RelationKeys
		{
			public static readonly Guid BaseVersion = new Guid("DD112A77-29B1-4914-802A-0ECE94346EA0");
			public static readonly Guid LinkedTP = new Guid("E1E8FA07-6598-444D-8F57-3CFD1A3F4360");
			public static readonly Guid ChangeNotices = new Guid("B8B7F987-1FC7-4671-90A9-AB31F988F212");
			public static readonly Guid Files = new Guid("a1c68e96-a9e9-495d-9d90-9dc7be2bf639");
			public static readonly Guid NomenclatureBOMReport = new Guid("b9776675-d1da-432b-b9e6-285a502442dc");
			public static readonly Guid MainMaterialLink = new Guid("bcd2b8e5-16f6-4dc5-8e80-ddc24fd3f395");
		}

		internal NomenclatureReferenceObject( NomenclatureReference reference ) : base(reference) { }

		public int ProductStructureId { get; internal set; }

		public int InsertedProductStructureId { get; internal set; }

		/// <summary>
		/// Gives null when the base parent is missing or is not a nomenclature object, because of
		/// the "as" cast.
		/// </summary>
		public NomenclatureReferenceObject Parent
		{
			get
			{
				return base.Parent as NomenclatureReferenceObject;
			}
		}

		public new NomenclatureType Class => (NomenclatureType)base.Class;

		public StringParameter Name => (StringParameter)this[FieldKeys.Name];

		public OneToOneLink MainMaterialLink => Links.ToOne.Find(RelationKeys.MainMaterialLink);

		/// <summary>
		/// If the link is not found, the getter gives null and the setter does nothing. The getter
		/// also gives null when the linked object is not a material.
		/// </summary>
		public MaterialReferenceObject MainMaterial
		{
			get => MainMaterialLink?.LinkedObject as MaterialReferenceObject;
			set => MainMaterialLink?.SetLinkedObject(value);
		}

		/// <summary>
		/// Keeps only FileObject items from the Files relation, and returns a fresh empty list when
		/// that relation gives nothing.
		/// </summary>
		public List<FileObject> GetFiles()
		{
			if (TryGetObjects(RelationKeys.Files, out var files))
			{
				return files.OfType<FileObject>().ToList();
			}

			return new List<FileObject>(0);
		}

		/// <summary>
		/// Defaults are applied after the base has built the link, because they are written into
		/// that link's parameters.
		/// </summary>
		public override ComplexHierarchyLink CreateParentLink(ReferenceObject parentObject)
		{
			var link = base.CreateParentLink(parentObject);
			FillComplexLinkDefaultParameters(Reference, link);

			return link;
		}

		public override ComplexHierarchyLink CreateChildLink(ReferenceObject childObject)
		{
			var link = base.CreateChildLink(childObject);
			FillComplexLinkDefaultParameters(Reference, link);

			return link;
		}

		public override ComplexHierarchyLinkInstanceData CreateChildLinkWithInstancesData(ReferenceObject childObject, ReferenceObjectInstance sourceStructureObjectInstance, ReferenceObjectInstance parentObjectInstance = null)
		{
			var val = base.CreateChildLinkWithInstancesData(childObject, sourceStructureObjectInstance, parentObjectInstance);
			FillComplexLinkDefaultParameters(Reference, val.HierarchyLink);

			return val;
		}

		/// <summary>
		/// For each nomenclature attribute of the child's class, copies its value into the link
		/// parameter of the same hierarchy parameter, skipping read-only ones. A date-time offset
		/// becomes the current time plus the offset at the moment of the call. Because the child's
		/// class is used, a link gets the same defaults whichever side created it.
		/// </summary>
		internal static void FillComplexLinkDefaultParameters( NomenclatureReference reference, ComplexHierarchyLink link)
		{
			foreach (var attribute in link.ChildObject.Class.Attributes.OfType<NomenclatureTypeAttribute>())
			{
				var parameter = link[attribute.HierarchyParameter];

				if (!parameter.IsReadOnly)
				{
					if (attribute.Value is DateTimeParameterOffset parameterOffset)
					{
						parameter.Value = parameterOffset.NowWithOffset;
					}
					else
					{
						parameter.Value = attribute.Value;
					}
				}
			}

			// Links created while the reference is bound to a product structure point at its
			// master object, and their OriginalLinkId is reset to 0.
			if (link is NomenclatureHierarchyLink nomenclatureHierarchyLink)
			{
				if (reference.LinkedToProductStructure)
				{
					nomenclatureHierarchyLink.ProductStructure = reference.LinkInfo.MasterObject.Id;
					nomenclatureHierarchyLink.OriginalLinkId = 0;
				}
			}
		}

		/// <summary>
		/// Возвращает технологический процесс, связанный с составом
		/// </summary>
		public Reference LinkedTPReference => Links.ToMany.Find(RelationKeys.LinkedTP)?.LinkReference;

		/// <summary>
		/// Being linked to a product structure allows child creation even where the base would
		/// refuse it.
		/// </summary>
		public override bool CanCreateChildObject( Model.Classes.ClassObject childClass ) => Reference.LinkedToProductStructure || base.CanCreateChildObject(childClass);

		public override bool CanContainChildren => Reference.LinkedToProductStructure || base.CanContainChildren;

		/// <summary>
		/// Asks the server about one parent-child pair. The structure type id is the active
		/// structure's id only if the parameter group supports structure types and a structure is
		/// active; otherwise it is 0. The prototype flag is set only when both objects are
		/// prototypes. The first non-NoError result is returned, so [NoError, X] gives X, while a
		/// null or all-NoError result gives NoError.
		/// </summary>
		internal override CheckLinkResult CheckNewComplexLink( ReferenceObject parentObject, ReferenceObject childObject )
		{
			var activeStructure = Reference.ConfigurationSettings?.ActiveStructure;
			int activeStructureTypeId = Reference.ParameterGroup.SupportsStructureTypes && activeStructure != null ? activeStructure.Id : 0;

			bool isPrototype = childObject.IsPrototype && parentObject.IsPrototype;

			var checkResult = Reference.Connection.Server.CheckComplexHierarchyLinks( Reference.Id, new[] { parentObject.Id }, new[] { childObject.Id }, activeStructureTypeId, isPrototype );

			if( checkResult?.Any( x => x.CheckLinkResult != CheckLinkResult.NoError ) == true )
			{
				return checkResult.First( x => x.CheckLinkResult != CheckLinkResult.NoError ).CheckLinkResult;
			}

			return CheckLinkResult.NoError;
		}
	}

	/// <summary>
	/// Правило создания карточки справочника Номенклатура
	/// </summary>
	[Obsolete]
	public class NomenclatureRule
	{
		public NomenclatureRule(
			ParameterInfo nomenclatureParameter,
			ParameterInfo referenceParameter )
		{
			NomenclatureParameter = nomenclatureParameter;
			ReferenceParameter = referenceParameter;
		}

		#region Statics

		/// <summary>
		/// Определяет, возможно ли создавать правило сопоставления для указанных параметров
		/// </summary>
		[Obsolete]
		public static bool CanCreateFor( ParameterInfo nomenclatureParameter, ParameterInfo referenceParameter ) => false;

		#endregion Statics

		/// <summary>
		/// Параметр справочника "Номенклатура"
		/// </summary>
		[Obsolete]
		public ParameterInfo NomenclatureParameter { get; }

		/// <summary>
		/// Параметр справочника
		/// </summary>
		[Obsolete]
		public ParameterInfo ReferenceParameter { get; }

		/// <summary>
		/// XOR of the two parameter ids, so ids 5 and 3 give 6.
		/// </summary>
		public override int GetHashCode() => NomenclatureParameter.Id ^ ReferenceParameter.Id;
		public override bool Equals( object obj )
		{
			if ( obj is NomenclatureRule rule )
			{
				return NomenclatureParameter == rule.NomenclatureParameter && ReferenceParameter == rule.ReferenceParameter;
			}

			return base.Equals( obj );
		}

		/// <summary>
		/// Formats as "nomenclatureParam&lt;-&gt;referenceParam".
		/// </summary>
		public override string ToString() => $"{NomenclatureParameter}<->{ReferenceParameter}";
	}
}
