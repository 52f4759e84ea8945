/*
 * Defines the class type for the application-relation reference and its class tree. The tree wraps
 * every class Guid in an ApplicationRelationType and looks up the keyed root class.
 */
using System;
using SelroLia.DOCs.Model.Classes;
using SelroLia.DOCs.Model.Structure;
using SelroLia.DOCs.Resources.Strings;

namespace SelroLia.DOCs.References.ApplicationRelation
{
	/// <summary>
	/// Класс объекта справочника "Правила связей приложений"
	/// </summary>
	public class ApplicationRelationType : ClassObject
	{
		internal ApplicationRelationType( ApplicationRelationTypes owner )
			: base( owner )
		{
		}

		public new ApplicationRelationTypes Classes => (ApplicationRelationTypes)base.Classes;

		/// <summary>
		/// Asks IsInherit against the class registered under Keys.ApplicationRelationType.
		/// </summary>
		public bool IsApplicationRelationType => this.IsInherit( ApplicationRelationTypes.Keys.ApplicationRelationType );
	}

	/// <summary>
	/// Список классов объектов справочника "Правил связей приложений"
	/// </summary>
	public class ApplicationRelationTypes : SpecialClassTree<ApplicationRelationType>
	{
		internal ApplicationRelationTypes( ParameterGroup group )
			: base( group )
		{
		}

		public ApplicationRelationType ApplicationRelationType => this.Find( Keys.ApplicationRelationType );

		/// <summary>
		/// classGuid is ignored, so every class gets the same wrapper type and the Class cast on
		/// reference objects succeeds.
		/// </summary>
		protected override ApplicationRelationType CreateClassObject( Guid classGuid )
		{
			return new ApplicationRelationType( this );
		}

		public class Keys
		{
			public static readonly Guid ApplicationRelationType = new Guid( "{86b47630-275a-4c53-b0a2-b67c46bab668}" );
		}
	}
}
