/*
 * Binds the Codifier reference to its object and class types. A nested factory builds the
 * reference and its CodifierTypes class tree from a parameter group. A public constructor opens
 * the reference on a server connection under the fixed ReferenceId, and
 * CreateReferenceObjectForClass decides which object a class yields.
 */
using System;

using SelroLia.DOCs.Model.Classes;
using SelroLia.DOCs.Model.Structure;

namespace SelroLia.DOCs.Model.References.Codifier
{
	/// <summary>
	/// Справочник "Кодификатор"
	/// </summary>
	public class CodifierReference : SpecialReference<CodifierReferenceObject>
	{
        /// <summary>
        /// Мини-фабрика справочника "Кодификатор".
        /// </summary>
		public class Factory : SpecialReferenceFactory<CodifierReference, CodifierTypes>
        {
			/// <summary>
			/// Internal, so only this assembly can create the factory.
			/// </summary>
			internal Factory()
            {
            }

            /// <summary>
            /// Создает новый объект CodifierReference
            /// </summary>
            /// <param name="masterGroup">Группа, содержащая ссылку</param>
            /// <returns></returns>
			public override CodifierReference CreateReference(ParameterGroup masterGroup)
			{
				return new CodifierReference(masterGroup);
			}

            /// <summary>
            /// Создает новый объект CodifierTypes
            /// </summary>
            /// <param name="masterGroup">Группа, содержащая ссылку</param>
            /// <returns></returns>
			public override CodifierTypes CreateClassTree(ParameterGroup masterGroup)
            {
			    return new CodifierTypes(masterGroup);
            }
        }

		public CodifierReference(ServerConnection connection) : base(connection, ReferenceId)
		{
		}

		private CodifierReference(ParameterGroup masterGroup) : base(masterGroup)
		{
		}

		/// <summary>
		/// Fixed Guid that the connection constructor passes to the base class.
		/// </summary>
		public static readonly Guid ReferenceId = new Guid("bcdde5db-eea4-4917-9b08-646bc82b1a4f");

		/// <summary>
		/// Классификатор справочника.
		/// </summary>
		public new CodifierTypes Classes
		{
			// Hides the base property with the narrower type; the cast throws InvalidCastException
			// if the base classifier is some other tree.
			get { return (CodifierTypes) base.Classes; }
		}
		
        protected override CodifierReferenceObject CreateReferenceObjectForClass(ClassObject classObject)
        {
			// Classes other than CodifierType yield null instead of an object, and every
			// CodifierType gets a plain CodifierReferenceObject.
			if (!(classObject is CodifierType codifierType))
				return null;

			var isCodifier = codifierType.IsCodifier;
			
		    return new CodifierReferenceObject(this);
        }
	}
}
