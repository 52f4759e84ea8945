/*
 * Holds the parameters of technological steps, and every class in it produces a
 * TechnologicalStepParameter. A parameter that is saved for the first time calls RaiseObjectAdded,
 * which fires ObjectAdded. Every ObjectChanged event makes the changed parameter's master step
 * refresh its text. The nested Factory builds the reference together with its class tree.
 */
using System;
using System.Linq;
using SelroLia.DOCs.Model;
using SelroLia.DOCs.Model.Classes;
using SelroLia.DOCs.Model.References;
using SelroLia.DOCs.Model.Structure;
using SelroLia.Model.Technology.References;

namespace SelroLia.Technology.References
{
	public class ObjectAddedEventArgs : EventArgs
	{
		public ReferenceObject AddedObject { get; private set; }

		/// <summary>
		/// The constructor rejects a null parameter, so AddedObject is never null.
		/// </summary>
		public ObjectAddedEventArgs(TechnologicalStepParameter addedObject)
		{
			if (addedObject == null)
				throw new ArgumentNullException("addedObject");
			AddedObject = addedObject;
		}

	}


	public class TechnologicalStepParameterReference : SpecialReference<TechnologicalStepParameter>
	{
		public event EventHandler<ObjectAddedEventArgs> ObjectAdded;

		internal void RaiseObjectAdded(TechnologicalStepParameter technologicalStepParameter)
		{
			// With no subscribers, raising the event does nothing.
			if (ObjectAdded != null)
			{
				ObjectAdded(this, new ObjectAddedEventArgs(technologicalStepParameter));
			}
		}

		private TechnologicalStepParameterReference(ParameterGroup masterGroup) : base(masterGroup)
		{
			// Subscribing in the constructor means every change to a parameter in this reference
			// refreshes the owning step's text.
			ObjectChanged += new EventHandler<ObjectChangedEventArgs>(TechnologicalStepParameterReference_ObjectChanged);
		}

		private void TechnologicalStepParameterReference_ObjectChanged(object sender, ObjectChangedEventArgs e)
		{
			RefreshMasterStepText(e.Object);
		}

		private void RefreshMasterStepText(ReferenceObject parameter)
		{
			// Null objects and objects of other types are ignored.
			if (parameter != null && parameter is TechnologicalStepParameter)
			{
				(((TechnologicalStepParameter)parameter).MasterObject as TechnologicalStep).RefreshText();
			}
		}

		public void ClearMacroParameters()
		{
			// DisposeFormula is called on each object that implements IMacroComputableParameter,
			// and other objects are skipped.
			foreach (SelroLia.Model.Technology.References.IMacroComputableParameter parameter in Objects.OfType<SelroLia.Model.Technology.References.IMacroComputableParameter>())
			{
				parameter.DisposeFormula();
			}
		 }

		public new TechnologyStepParametersTypeTree Classes
		{
			get { return base.Classes as TechnologyStepParametersTypeTree; }
		}

		protected override TechnologicalStepParameter CreateReferenceObjectForClass(ClassObject classObject)
		{
			return new TechnologicalStepParameter(this);
		}

		internal class Factory : SpecialReferenceFactory<TechnologicalStepParameterReference, TechnologyStepParametersTypeTree>
		{
			public override TechnologicalStepParameterReference CreateReference(ParameterGroup masterGroup)
			{
				return new TechnologicalStepParameterReference(masterGroup);
			}

			public override TechnologyStepParametersTypeTree CreateClassTree(ParameterGroup masterGroup)
			{
				return new TechnologyStepParametersTypeTree(masterGroup);
			}
		}
	}
}
