/*
 * Wraps one object of the hierarchy link matches reference. It reads its Name and Action
 * parameters through the base indexer by GUID key. It resolves three single-valued relations to
 * complex hierarchy links. All three public getters pass their relation key to one private helper.
 * The helper builds ConfigurationSettings from the caller's design context and flags, and can pin
 * the date to today. It then reads the linked link while those settings are held on the link's
 * reference. The result is returned only if it is a NomenclatureHierarchyLink; otherwise it is
 * null.
 */
using System;

using SelroLia.DOCs.Model.Parameters;
using SelroLia.DOCs.Model.References.Links;
using SelroLia.DOCs.Model.References.Nomenclature;
using SelroLia.DOCs.Resources.Strings;

namespace SelroLia.DOCs.Model.References.Modifications
{
	/// <summary>
	/// Объект ссылки "Соответствие сложных иерархических связей".
	/// </summary>
	public class HierarchyLinkMatchesReferenceObject : SpecialReferenceObject<HierarchyLinkMatchesReference>
	{
		/// <summary>
		/// Parameter keys looked up through this[...]; `new` hides the base FieldKeys so callers of
		/// this type see these keys.
		/// </summary>
		public new class FieldKeys
		{
			public static readonly Guid Name = new Guid("94280fcc-efb1-4e04-854f-f8a5cafdb264");

			public static readonly Guid Action = new Guid("fc5b568d-4b23-4bfe-bdb4-169545e712ec");
		}

		/// <summary>
		/// Relation keys; SourceLink, AddedLink and DeletedLink are the ones passed to
		/// GetToOneComplexHierarchyLink.
		/// </summary>
		public new class RelationKeys
		{
			public static readonly Guid SourceLink = new Guid("b0a49e16-0a7e-49a3-a897-b7fdbf3fccee");
			public static readonly Guid AddedLink = new Guid("bac1b7b8-bd2e-4198-beb0-3580ee077534");
			public static readonly Guid DeletedLink = new Guid("37210965-e2fc-4a44-b0ce-87dde109c458");
			public static readonly Guid Object = new Guid("00f158e5-eab7-4006-b672-14b6b6f4c92f");
		}

		/// <summary>
		/// Создаёт объект ссылки "Соответствие сложных иерархических связей".
		/// </summary>
		/// <param name="reference">Ссылка "Соответствие сложных иерархических связей".</param>
		internal HierarchyLinkMatchesReferenceObject(HierarchyLinkMatchesReference reference) : base(reference)
		{
		}

		/// <summary>
		/// Тип класса "Соответствие".
		/// </summary>
		public new HierarchyLinkMatchesType Class
		{
			get
			{
				return (HierarchyLinkMatchesType)base.Class;
			}
		}

		/// <summary>
		/// Наименование.
		/// </summary>
		public StringParameter Name
		{
			get
			{
				return (StringParameter)this[FieldKeys.Name];
			}
		}

		/// <summary>
		/// Действие.
		/// </summary>
		public Int32Parameter Action
		{
			get
			{
				return (Int32Parameter)this[FieldKeys.Action];
			}
		}

		/// <summary>
		/// With all defaults there is no explicit design context, and both the design context and
		/// today's date are applied.
		/// </summary>
		public NomenclatureHierarchyLink GetSourceHierarchyLink(
			DesignContextObject designContext = null,
			bool applyDesignContext = true,
			bool applyDate = true)
		{
			return GetToOneComplexHierarchyLink(RelationKeys.SourceLink, designContext, applyDesignContext, applyDate);
		}

		public NomenclatureHierarchyLink GetAddedHierarchyLink(
			DesignContextObject designContext = null,
			bool applyDesignContext = true,
			bool applyDate = true)
		{
			return GetToOneComplexHierarchyLink(RelationKeys.AddedLink, designContext, applyDesignContext, applyDate);
		}

		public NomenclatureHierarchyLink GetDeletedHierarchyLink(
			DesignContextObject designContext = null,
			bool applyDesignContext = true,
			bool applyDate = true)
		{
			return GetToOneComplexHierarchyLink(RelationKeys.DeletedLink, designContext, applyDesignContext, applyDate);
		}

		/// <summary>
		/// The three public getters differ only in linkGuid, so any change to how settings are
		/// built here affects all three.
		/// </summary>
		private NomenclatureHierarchyLink GetToOneComplexHierarchyLink(
			Guid linkGuid,
			DesignContextObject designContext,
			bool applyDesignContext,
			bool applyDate)
		{
			ConfigurationSettings configurationSettings = new ConfigurationSettings(Reference.Connection)
			{
				DesignContext = designContext,
				ApplyDesignContext = applyDesignContext
			};

			// When applyDate is false, Date and ApplyDate are not touched and keep whatever
			// ConfigurationSettings sets on construction.
			if (applyDate)
			{
				configurationSettings.Date = Texts.TodayText;
				configurationSettings.ApplyDate = true;
			}

			NomenclatureHierarchyLink result = null;

			OneToOneLinkToComplexHierarchy link = Links.ToOneToComplexHierarchy[linkGuid];
			// The read must stay inside the using block so the linked link is resolved under these
			// settings, which are held only until the returned object is disposed.
			using (link.LinkReference.ChangeAndHoldConfigurationSettings(configurationSettings))
			{
				// `as` turns a linked link of any other type into null rather than throwing.
				result = link.LinkedComplexLink as NomenclatureHierarchyLink;
			}

			return result;
		}
	}
}
