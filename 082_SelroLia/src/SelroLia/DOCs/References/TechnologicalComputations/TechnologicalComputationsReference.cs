/*
 * Reference of computation records whose object and class tree the nested factory builds from one
 * master parameter group; each class of the computations type yields a plain computation object.
 */
using SelroLia.DOCs.Model.Classes;
using SelroLia.DOCs.Model.References;
using SelroLia.DOCs.Model.Structure;

namespace SelroLia.DOCs.References.TechnologicalComputations
{
	/// <summary>
	/// Список "Технологические расчёты" технологического элемента (процесса, операции, перехода,
	/// выбора заготовки): the reference its computations table is read through.
	/// </summary>
	public class TechnologicalComputationsReference : SpecialReference<TechnologicalComputation>
	{
		/// <summary>
		/// Private, so only code inside this class, such as its Factory, can construct it.
		/// </summary>
		private TechnologicalComputationsReference(ParameterGroup masterGroup)
			: base(masterGroup)
		{ }

		new public TechnologicalComputationsTypes Classes
		{
			// An explicit cast, so a tree of another type throws InvalidCastException.
			get { return (TechnologicalComputationsTypes)base.Classes; }
		}

		protected override TechnologicalComputation CreateReferenceObjectForClass(ClassObject classObject)
		{
			// A class of any other type yields null rather than an object.
			if (!(classObject is TechnologicalComputationsType))
				return null;

			return new TechnologicalComputation(this);
		}

		public class Factory : SpecialReferenceFactory<TechnologicalComputationsReference, TechnologicalComputationsTypes>
		{
			public override TechnologicalComputationsReference CreateReference(ParameterGroup masterGroup)
			{
				return new TechnologicalComputationsReference(masterGroup);
			}

			public override TechnologicalComputationsTypes CreateClassTree(ParameterGroup masterGroup)
			{
				return new TechnologicalComputationsTypes(masterGroup);
			}
		}
	}
}
