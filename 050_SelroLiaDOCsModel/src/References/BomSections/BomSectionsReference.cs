/*
 * Declares the specification sections reference, whose id is a system parameter group id, and its
 * section object, which adds no fields of its own. The reference can be opened on a server
 * connection or built by the nested factory from a master parameter group. The factory supplies no
 * class tree.
 */
using System;

using SelroLia.DOCs.Common;
using SelroLia.DOCs.Model.Classes;
using SelroLia.DOCs.Model.Structure;

namespace SelroLia.DOCs.Model.References.BomSections
{
	/// <summary>
	/// Справочник разделов спецификации.
	/// </summary>
	public class BomSectionsReference : SpecialReference<BomSectionsReferenceObject>
	{
		public static readonly Guid ReferenceId = SystemParameterGroups.BomSections;

		public BomSectionsReference(ServerConnection connection)
			: base(connection, ReferenceId)
		{
		}

		private BomSectionsReference(ParameterGroup masterGroup)
			: base(masterGroup)
		{
		}

		/// <summary>
		/// The class object is not consulted, so one object type serves every class of this
		/// reference.
		/// </summary>
		protected override BomSectionsReferenceObject CreateReferenceObjectForClass(ClassObject classObject)
		{
			return new BomSectionsReferenceObject(this);
		}

		public class Factory : SpecialReferenceFactory<BomSectionsReference, ClassTree>
		{
			internal Factory()
			{
			}

			public override BomSectionsReference CreateReference(ParameterGroup masterGroup)
			{
				return new BomSectionsReference(masterGroup);
			}

			public override ClassTree CreateClassTree(ParameterGroup masterGroup)
			{
				// The reference's classes need no types of their own.
				return null;
			}
		}
	}

	/// <summary>
	/// Раздел спецификации.
	/// </summary>
	public class BomSectionsReferenceObject : SpecialReferenceObject<BomSectionsReference>
	{
		internal BomSectionsReferenceObject(BomSectionsReference reference)
			: base(reference)
		{
		}
	}
}
