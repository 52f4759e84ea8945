/*
 * Defines a reference object that exposes a name and a parameter type, read from its parameter
 * values by two fixed field guids, together with the reference that holds such objects. The
 * reference is built only through its nested Factory, which also supplies an
 * AvailableParametersTypeTree as its class tree.
 */
using System;

using SelroLia.DOCs.Model;
using SelroLia.DOCs.Model.Classes;
using SelroLia.DOCs.Model.Parameters;
using SelroLia.DOCs.Model.References;
using SelroLia.DOCs.Model.References.Files;
using SelroLia.DOCs.Model.Search;
using SelroLia.DOCs.Model.Structure;
using SelroLia.Technology;

namespace SelroLia.Model.Technology.References
{
	public class AvailableDSEParameter : SpecialReferenceObject<AvailableDSEParameterReference>
	{
		/// <summary>
		/// Internal, so objects are created by the reference rather than by outside callers.
		/// </summary>
		internal AvailableDSEParameter(AvailableDSEParameterReference reference) : base(reference)
		{
		}

		/// <summary>
		/// Возвращает или задаёт наименование параметра
		/// </summary>
		public StringParameter Name => (StringParameter)ParameterValues[Fields.Name];

		/// <summary>
		/// Тип параметра (объекта)
		/// </summary>
		public GuidParameter ParameterType => (GuidParameter)ParameterValues[Fields.DSEParameterType];

		/// <summary>
		/// Константы доступных параметров DSE
		/// </summary>
		public static class Fields
		{
			/// <summary>
			/// Guid для системного поля "Наименование"
			/// </summary>
			public static readonly Guid Name = new Guid("32e9b526-534f-4df3-b6e8-380423455b0d");

			/// <summary>
			/// Guid для системного поля "Типы параметров DSE"
			/// </summary>
			public static readonly Guid DSEParameterType = new Guid("b7a1af11-59ba-4a4c-b7b9-af2fa55b0143");
		}
	}

	public class AvailableDSEParameterReference : SpecialReference<AvailableDSEParameter>
	{
		/// <summary>
		/// Private, so Factory.CreateReference is the way to build one.
		/// </summary>
		AvailableDSEParameterReference(ParameterGroup masterGroup)
			: base(masterGroup)
		{

		}

		/// <summary>
		/// Hides the base Classes with the specific tree type. The as-cast gives null when the base
		/// tree is of another type.
		/// </summary>
		public new AvailableParametersTypeTree Classes => base.Classes as AvailableParametersTypeTree;

		/// <summary>
		/// Every class yields the same object type, and the class object is not used.
		/// </summary>
		protected override AvailableDSEParameter CreateReferenceObjectForClass(ClassObject classObject)
		{
			return new AvailableDSEParameter(this);
		}

		internal class Factory : SpecialReferenceFactory<AvailableDSEParameterReference, AvailableParametersTypeTree>
		{
			public override AvailableDSEParameterReference CreateReference(ParameterGroup masterGroup)
			{
				return new AvailableDSEParameterReference(masterGroup);
			}

			public override AvailableParametersTypeTree CreateClassTree(ParameterGroup masterGroup)
			{
				return new AvailableParametersTypeTree(masterGroup);
			}
		}
	}
}
