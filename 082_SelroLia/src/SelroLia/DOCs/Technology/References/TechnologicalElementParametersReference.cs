/*
 * Reference of technological element parameters; its nested factory builds the reference and its
 * class tree from one master parameter group, and each class of the parameter type yields a plain
 * parameter object.
 */
using SelroLia.DOCs.Model.Classes;
using SelroLia.DOCs.Model.References;
using SelroLia.DOCs.Model.Structure;

namespace SelroLia.DOCs.Technology.References
{
	/// <summary>
	/// Параметры технологического элемента: список связи <see cref="TechnologicalElement.RelationKeys.TEParameters"/>.
	/// </summary>
	public class TechnologicalElementParametersReference : SpecialReference<TechnologicalElementParameter>
	{
		/// <summary>
		/// Private, so only code inside this class, such as its Factory, can construct it.
		/// </summary>
		private TechnologicalElementParametersReference(ParameterGroup masterGroup)
			: base(masterGroup)
		{ }

		/// <summary>
		/// Re-types the base tree by explicit cast, which throws InvalidCastException for any other
		/// tree type.
		/// </summary>
		new public TechnologicalElementParameterTypes Classes
		{
			get { return (TechnologicalElementParameterTypes)base.Classes; }
		}

		protected override TechnologicalElementParameter CreateReferenceObjectForClass(ClassObject classObject)
		{
			// Any other class type yields null rather than an object.
			if (!(classObject is TechnologicalElementParameterType))
				return null;

			return new TechnologicalElementParameter(this);
		}

		public class Factory : SpecialReferenceFactory<TechnologicalElementParametersReference, TechnologicalElementParameterTypes>
		{
			public override TechnologicalElementParametersReference CreateReference(ParameterGroup masterGroup)
			{
				return new TechnologicalElementParametersReference(masterGroup);
			}

			public override TechnologicalElementParameterTypes CreateClassTree(ParameterGroup masterGroup)
			{
				return new TechnologicalElementParameterTypes(masterGroup);
			}
		}
	}
}
