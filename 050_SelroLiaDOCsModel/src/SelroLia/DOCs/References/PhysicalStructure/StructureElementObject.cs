/*
 * Represents one element of a physical structure tree. SetProductProperties fills the element from
 * a nomenclature object and from the hierarchy link that places it under its parent. GetXElement
 * turns the element and its structure-element children into nested XML. Element and attribute
 * names come from localized text resources, made usable as XML names by GetValidXName, so they
 * follow the current resource strings.
 */
using System;
using System.Linq;
using System.Xml.Linq;
using SelroLia.DOCs.Model.References;
using SelroLia.DOCs.Model.References.Files;
using SelroLia.DOCs.Model.References.Nomenclature;
using SelroLia.DOCs.Model.Parameters;
using SelroLia.DOCs.Resources.Strings;

namespace SelroLia.DOCs.References.PhysicalStructure
{
	public class StructureElementObject : PhysicalStructureReferenceObject
	{
		/// <summary>
		/// Name is always set, while denotation and variant are set only when the object is a
		/// NomenclatureObject. Every file of the nomenclature object is linked under a fixed
		/// relation GUID. Without a link, amount and position become 0 and the BOM section becomes
		/// empty.
		/// </summary>
		public void SetProductProperties(NomenclatureReferenceObject nomRefObject, NomenclatureHierarchyLink link)
		{
			NomenclatureObject nomObject = nomRefObject as NomenclatureObject;

			Name.Value = nomRefObject.Name;

			if (nomObject != null)
			{
				Denotation.Value = nomObject.Denotation;
				VariationDescription.Value = nomObject.VariantName;
			}

			foreach (FileObject fileObject in nomRefObject.GetFiles())
				AddLinkedObject(new Guid("59033c18-6c7c-4beb-a104-94eccad4eb81"), fileObject);

			Amount.Value = (link != null) ? link.Amount.Value : 0;
			Position.Value = (link != null) ? link.Position.Value : 0;
			BOMSection.Value = (link != null) ? link.BomSection.Value : string.Empty;
		}
		/// <summary>
		/// Builds the children first, recursively, then adds attributes only for non-empty values.
		/// Amount and position are written only when the parent is a structure element, so the root
		/// carries no quantity. File names are joined with "; ".
		/// </summary>
		public XElement GetXElement()
		{
			XElement xelement = new XElement(GetValidXName(Texts.Element), Children.OfType<StructureElementObject>().Select(ch => ch.GetXElement()));

			if (!string.IsNullOrEmpty(Name.Value))
				xelement.SetAttributeValue(GetValidXName(Texts.NameText), Name.Value);

			if (!string.IsNullOrEmpty(Denotation.Value))
				xelement.SetAttributeValue(GetValidXName(Texts.Denotation), Denotation.Value);

			if (!string.IsNullOrEmpty(VariationDescription.Value))
				xelement.SetAttributeValue(GetValidXName(Texts.Variant), VariationDescription.Value);

			if (Parent is StructureElementObject)
			{
				xelement.SetAttributeValue(GetValidXName(Texts.Amount), Amount.Value);
				xelement.SetAttributeValue(GetValidXName(Texts.Position), Position.Value);
				if (!string.IsNullOrEmpty(BOMSection.Value))
					xelement.SetAttributeValue(GetValidXName(Texts.Section), BOMSection.Value);
			}

			if (PhysicalStructureFiles.Any())
				xelement.SetAttributeValue(GetValidXName(Texts.FilesText), string.Join("; ", PhysicalStructureFiles.OfType<FileObject>().Select(f => f.Name)));

			return xelement;
		}

		/// <summary>
		/// Trims the text and turns inner spaces into underscores, since XML names cannot contain
		/// spaces; for example, " Part list " becomes "Part_list".
		/// </summary>
		private static string GetValidXName(string str)
		{
			return str.Trim().Replace(' ', '_');
		}

		#region Конструкторы

		internal StructureElementObject(PhysicalStructureReference reference) : base(reference)
		{
		}
		#endregion Конструкторы

		#region Свойства

		public StringParameter Name
		{
			get
			{
				return (StringParameter)this[FieldKeys.Name];
			}
		}
		public DateTimeParameter Date
		{
			get
			{
				return (DateTimeParameter)this[FieldKeys.Date];
			}
		}
		public Int32Parameter ProductStructureId
		{
			get
			{
				return (Int32Parameter)this[FieldKeys.ProductStructureId];
			}
		}
		public DoubleParameter Amount
		{
			get
			{
				return (DoubleParameter)this[FieldKeys.Amount];
			}
		}
		public Int32Parameter Position
		{
			get
			{
				return (Int32Parameter)this[FieldKeys.Position];
			}
		}
		public StringParameter BOMSection
		{
			get
			{
				return (StringParameter)this[FieldKeys.BOMSection];
			}
		}
		public StringParameter VariationDescription
		{
			get
			{
				return (StringParameter)this[FieldKeys.VariationDescription];
			}
		}
		public StringParameter Denotation
		{
			get
			{
				return (StringParameter)this[FieldKeys.Denotation];
			}
		}
		#endregion Свойства
	}
}
