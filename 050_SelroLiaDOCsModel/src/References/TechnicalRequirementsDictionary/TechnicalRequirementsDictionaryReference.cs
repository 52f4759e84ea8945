/*
 * Gives the technical requirements dictionary its own ReferenceId and creates each entry as a
 * TechnicalRequirementsDictionaryReferenceObject. Callers open it over a server connection, while
 * the nested Factory, whose constructor is internal, builds it from a master parameter group and
 * gives it no class tree.
 */
using System;

using SelroLia.DOCs.Common;
using SelroLia.DOCs.Model.Classes;
using SelroLia.DOCs.Model.Structure;

namespace SelroLia.DOCs.Model.References.TechnicalRequirementsDictionary
{
	/// <summary>
	/// Словарь технических требований.
	/// </summary>
	public class TechnicalRequirementsDictionaryReference : SpecialReference<TechnicalRequirementsDictionaryReferenceObject>
	{
		/// <summary>
		/// Код справочника свой для этой сборки (UUID версии 5 от имени поля).
		/// </summary>
		public static readonly Guid ReferenceId = new Guid("025c7781-8347-5bad-8425-6e369502c33e");

		/// <summary>
		/// Passes ReferenceId to the base together with the connection, so the base receives this
		/// reference's id.
		/// </summary>
		public TechnicalRequirementsDictionaryReference(ServerConnection connection)
			: base(connection, ReferenceId)
		{
		}

		/// <summary>
		/// Private: in the shown code only Factory.CreateReference calls it.
		/// </summary>
		private TechnicalRequirementsDictionaryReference(ParameterGroup masterGroup)
			: base(masterGroup)
		{
		}

		/// <summary>
		/// The class argument is not read; every entry gets the same object type.
		/// </summary>
		protected override TechnicalRequirementsDictionaryReferenceObject CreateReferenceObjectForClass(ClassObject classObject)
		{
			return new TechnicalRequirementsDictionaryReferenceObject(this);
		}

		public class Factory : SpecialReferenceFactory<TechnicalRequirementsDictionaryReference, ClassTree>
		{
			internal Factory()
			{
			}

			public override TechnicalRequirementsDictionaryReference CreateReference(ParameterGroup masterGroup)
			{
				return new TechnicalRequirementsDictionaryReference(masterGroup);
			}

			/// <summary>
			/// Returns null, so the reference gets no tree of its own type.
			/// </summary>
			public override ClassTree CreateClassTree(ParameterGroup masterGroup)
			{
				// The reference's classes need no types of their own.
				return null;
			}
		}
	}

	/// <summary>
	/// Запись словаря технических требований.
	/// </summary>
	public class TechnicalRequirementsDictionaryReferenceObject : SpecialReferenceObject<TechnicalRequirementsDictionaryReference>
	{
		/// <summary>
		/// Internal: entries come from CreateReferenceObjectForClass, not from outside code.
		/// </summary>
		internal TechnicalRequirementsDictionaryReferenceObject(TechnicalRequirementsDictionaryReference reference)
			: base(reference)
		{
		}
	}
}
