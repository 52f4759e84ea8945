using System;

using SelroLia.DOCs.Model.Classes;
using SelroLia.DOCs.Model.Structure;

namespace SelroLia.DOCs.Model.References.RolesMaps.RuntimeRolesMaps.Collisions
{
	/// <summary>
	/// Class tree of collision records. Each class GUID produces a MapCollisionsType.
	/// </summary>
	public class MapCollisionsTypes : SpecialClassTree<MapCollisionsType>
	{
		public class Keys
		{
			static public readonly Guid CollisionItem = new Guid( "e8410345-673b-5fc6-b880-0d5f5f1b0652" );
		}

		internal MapCollisionsTypes( ParameterGroup group ) : base( group )
		{
		}

		protected override MapCollisionsType CreateClassObject( Guid classGuid )
		{
			return new MapCollisionsType( this );
		}
	}
}
