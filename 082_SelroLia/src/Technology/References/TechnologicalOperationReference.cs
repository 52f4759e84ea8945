/*
 * Builds the reference for technological operations and picks which operation object to create
 * from flags on the operation's class. The nested factory makes both the reference and its class
 * tree from one master parameter group. CreateReferenceObjectForClass maps each class to a
 * concrete operation type.
 */
using SelroLia.DOCs.Model;
using SelroLia.DOCs.Model.Classes;
using SelroLia.DOCs.Model.References;
using SelroLia.DOCs.Model.Structure;
using SelroLia.DOCs.Model.References.Users;

namespace SelroLia.Technology.References
{
    public class TechnologicalOperationReference : SpecialReference<TechnologicalOperation>
    {
		#region Constructors

        /// <summary>
        /// Private, so instances come only through the nested Factory.
        /// </summary>
        private TechnologicalOperationReference(ParameterGroup masterGroup)
            : base(masterGroup)
        {
        }
 
        #endregion Constructors

		#region Properties

        /// <summary>
        /// The as-cast yields null instead of throwing when the base tree is not a
        /// TechnologyOperationTypeTree.
        /// </summary>
        public TechnologyOperationTypeTree Classes
        {
            get
            {
                return base.Classes as TechnologyOperationTypeTree;
            }
        }		
		
		#endregion	// Properties
		
		#region Methods

        /// <summary>
        /// Returns null for a class that is not a TechnologicalOperationType, and throws for one
        /// that is but has none of the flags checked below.
        /// </summary>
        protected override TechnologicalOperation CreateReferenceObjectForClass(ClassObject classObject)
        {
            TechnologicalOperationType technologicalOperation = classObject as TechnologicalOperationType;

            if (technologicalOperation == null)
            {
                return null;
            }

            // Flags are tested in order and the first true one wins, so a class flagged both
            // control and base becomes an OperationControl; reordering these branches changes
            // which type is built.
            if (technologicalOperation.IsOperationControl)
            {
                return new OperationControl(this);
            }
            else if (technologicalOperation.IsOperationGalvanic)
            {
                return new OperationGalvanic(this);
            }
            else if (technologicalOperation.IsOperationTermo)
            {
                return new OperationTermo(this);
            }
            else if (technologicalOperation.IsTypicalOperation)
            {
                return new TypicalTechnologyOperation(this);
            }
            else if (technologicalOperation.IsOperationBase)
            {
                return new TechnologicalOperation(this);
            }

            // The message includes this reference's runtime type name and the rejected class.
            throw new System.ArgumentException(
                string.Format(SelroLia.DOCs.Resources.Strings.Messages.ClassNotSupportedError, this.GetType().Name, classObject), "classObject");
        }

		#endregion // Methods
		
		#region Nested Types
		
		internal class Factory : SpecialReferenceFactory<TechnologicalOperationReference, TechnologyOperationTypeTree>
		{
			public Factory()
			{
			}
			
			public override TechnologicalOperationReference CreateReference(ParameterGroup masterGroup)
			{
				return new TechnologicalOperationReference(masterGroup);
			}
			
			/// <summary>
			/// Builds the class tree over the same kind of master group passed to CreateReference.
			/// </summary>
			public override TechnologyOperationTypeTree CreateClassTree(ParameterGroup masterGroup)
			{
				return new TechnologyOperationTypeTree(masterGroup);
			}
		}
		
		#endregion // Nested types
	}
}
