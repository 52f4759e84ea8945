/*
 * Models a technological parameter whose value is taken from a part, with flags marking it as
 * main, contextual or used for search, and an optional link to a describing object. It exposes
 * Name and Value through the provider interfaces and keeps the remaining provider members only in
 * memory. It returns the stored Value unchanged as its calculated value. Names are stricter than
 * the base rules: they must be non-empty, contain no spaces and be unique.
 */
using System;
using System.Linq;
using SelroLia.DOCs.Model.Parameters;
using SelroLia.DOCs.Model.References;
using SelroLia.DOCs.Model.References.Links;
using SelroLia.DOCs.Model.Structure;
using SelroLia.DOCs.Resources;
using SelroLia.Model.Technology.References.ParametersProvider;
using SelroLia.Model.Technology.Types;

namespace SelroLia.Model.Technology.References.TechnologyElements.TechnologicalParameters
{
	using DOCs.Model.Parameters;

	/// <summary>
	/// Представляет извлекаемый из детали параметр
	/// </summary>
	public class PieceSelectionParameter : BaseComputableParameter<TechnologicalParametersReference>, ITechnologicalParameterParametersProvider, ITechnologicalObjectParametersProvider
	{
		/// <summary>
		/// Guids of this class's own boolean flags, read through ParameterValues below.
		/// </summary>
		public static class Parameters
		{
			public static readonly Guid SearchPieceParameter = new Guid("9b8ebe1d-0f89-45a5-a5a4-68f61a61a5fd");
			public static readonly Guid ContextPieceParameter = new Guid("8cac0802-bffb-4102-8b81-9a5303d93cca");
		}

		public static class ToOneLinks
		{
			public static readonly Guid DescriptionPieceParameter = new Guid("edacb679-c7ab-43ad-a04a-7a7cd522accd");
		}

		string ITechnologicalParameterParametersProvider.Name
		{
			get { return Name; }
			set { Name.Value = value; }
		}

		string ITechnologicalParameterParametersProvider.Value
		{
			get { return Value; }
			set { Value.Value = value; }
		}

		double ITechnologicalParameterParametersProvider.Nominal { get; set; }

		int ITechnologicalParameterParametersProvider.Qualitet { get; set; }

		int ITechnologicalParameterParametersProvider.RoughnessClass { get; set; }

		string ITechnologicalParameterParametersProvider.RoughnessDescription { get; set; }

		double ITechnologicalParameterParametersProvider.UpperAllowance { get; set; }

		double ITechnologicalParameterParametersProvider.LowerAllowance { get; set; }

        string ITechnologicalParameterParametersProvider.Litera { get; set; }

		/// <summary>
		/// Основная
		/// </summary>
		public BooleanParameter IsMain
		{
			// The Guid comes from TechnologicalParameter.TechnologicalParameterParameters rather
			// than from the nested Parameters class.
			get { return (BooleanParameter)ParameterValues[TechnologicalParameter.TechnologicalParameterParameters.IsMain]; }
		}

		/// <summary>
		/// Контекстный параметр
		/// </summary>
		public BooleanParameter IsContextParameter
		{
			get { return (BooleanParameter)ParameterValues[Parameters.ContextPieceParameter]; }
		}

		/// <summary>
		/// Параметр для поиска
		/// </summary>
		public BooleanParameter IsSearchParameter
		{
			get { return (BooleanParameter)ParameterValues[Parameters.SearchPieceParameter]; }
		}

		public OneToOneLink DescriptionPieceParameterLink
		{
			get
			{
				// The link group is looked up first so that a class without this link returns null
				// instead of indexing a missing group.
				return Links.ToOne.LinkGroups.Find(ToOneLinks.DescriptionPieceParameter) != null ? Links.ToOne[ToOneLinks.DescriptionPieceParameter] : null;
			}
		}

		public ReferenceObject DescriptionPieceParameter
		{
			get
			{
				// Null when the link group is absent; otherwise whatever object the link holds.
				return DescriptionPieceParameterLink?.LinkedObject;
			}
		}


		public PieceSelectionParameter(TechnologicalParametersReference reference) : base(reference)
		{

		}

		public override string CalculateValue()
		{
			return Value;
		}

		/// <summary>
		/// Rejects empty names, names containing a space and names NameIsUnique refuses; for
		/// example, "Hole depth" fails on the space, while "HoleDepth" passes if it is unique.
		/// </summary>
		protected override bool ValidateName(string name)
		{
			if (name.Length == 0)
				return false;

			if (name.Contains(' '))
				return false;

			if (!NameIsUnique(name))
				return false;

			return true;
		}

		protected override System.Collections.Generic.IEnumerable<ReferenceObject> GetSameTypeObjects()
		{
			return Reference.Objects.OfType<ReferenceObject>().Where(o => o.Class.IsInherit(Class.Guid));
		}

		protected override Guid NameGuid
		{
			get { return TechnologicalParameter.TechnologicalParameterParameters.Name; }
		}
		protected override Guid ExpressionGuid
		{
			get { return TechnologicalParameter.TechnologicalParameterParameters.Expression; }
		}
		protected override Guid ValueGuid
		{
			get { return TechnologicalParameter.TechnologicalParameterParameters.Value; }
		}
	}
}
