/*
 * A complex branching step, built on StateObject. It only publishes the Guid keys of its entry
 * point, its default branch field and its macro link, with no typed properties over them.
 */
using System;

namespace SelroLia.DOCs.Model.References.Procedures
{
	/// <summary>
	/// Шаг "Сложное ветвление": переход выбирает метод макроса, иначе переход по умолчанию.
	/// </summary>
	public class ComplexConditionBranchingObject : StateObject
	{
		public static class Fields
		{
			public static readonly Guid EntryPoint = new Guid( "6e548c50-41d9-5e64-8244-6f4b77e0384e" );
			public static readonly Guid DefaultBranch = new Guid( "3a1a492f-1ca3-5a89-8c9f-82213a9c0632" );
		}

		public static class Relations
		{
			public static readonly Guid Macro = new Guid( "8164eda8-7eeb-5871-9e4b-cd091e878e4f" );
		}

		/// <summary>
		/// Internal, so this step kind is created only inside the library from a StateReference.
		/// </summary>
		internal ComplexConditionBranchingObject( StateReference reference )
			: base( reference )
		{
		}
	}
}
