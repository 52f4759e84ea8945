/*
 * Models a technological parameter whose value comes from a component or composition link of the
 * enclosing assembly operation. The component's guid, name, denotation, amount, position and a
 * text template are stored as named entries inside the Expression parameter. Typed properties read
 * those entries and rewrite them through a lazily created ChangingManager, which edits Expression
 * only when the text really differs. The shown Value is the template with its placeholders filled
 * from those entries, built by CalculateValue or CalculateWithUnit. Saving or deleting the
 * parameter makes the selected component recalculate its rest.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using SelroLia.DOCs.Model.Parameters;
using SelroLia.DOCs.Model.References;
using SelroLia.DOCs.Model.References.GlobalParameters;
using SelroLia.DOCs.Model.References.Nomenclature;
using SelroLia.DOCs.Model.References.Units;
using SelroLia.DOCs.Model.Structure;
using SelroLia.Model.Technology.Common.Adapters;
using SelroLia.Model.Technology.Common.Interfaces;
using SelroLia.Model.Technology.References.AssemblyOperationSet;
using SelroLia.Model.Technology.References.ParametersProvider;
using SelroLia.Model.Technology.Types;

namespace SelroLia.Model.Technology.References.TechnologyElements.TechnologicalParameters
{
	public class DSETechnologicalParameter
		: BaseComputableParameter<TechnologicalParametersReference>,
			ITechnologicalParameterParametersProvider,
			ITechnologicalObjectParametersProvider,
			ICalculatedTechnologicalParameterWithUnit,
			IComputableParameter
	{
		public DSETechnologicalParameter(TechnologicalParametersReference reference)
			: base(reference)
		{
		}

		#region ITechnologicalParameterParametersProvider Members
		/// <summary>
		/// The setter writes Name.Value directly, so it skips the edit checks and transaction
		/// handling that ChangingManager.SetValue applies.
		/// </summary>
		string ITechnologicalParameterParametersProvider.Name
		{
			get { return Name; }
			set { Name.Value = value; }
		}

		string ITechnologicalParameterParametersProvider.Value
		{
			get { return Value; }
			set { Value.Value = value; }
		}

		/// <summary>
		/// These interface members are plain auto-properties held only on this instance; none of
		/// them maps to a stored parameter of the object.
		/// </summary>
		double ITechnologicalParameterParametersProvider.Nominal { get; set; }
		int ITechnologicalParameterParametersProvider.Qualitet { get; set; }
		int ITechnologicalParameterParametersProvider.RoughnessClass { get; set; }
		string ITechnologicalParameterParametersProvider.RoughnessDescription { get; set; }
		double ITechnologicalParameterParametersProvider.UpperAllowance { get; set; }
		double ITechnologicalParameterParametersProvider.LowerAllowance { get; set; }
		string ITechnologicalParameterParametersProvider.Litera { get; set; }
		#endregion

		/// <summary>
		/// The unit shown here is the selected component's own Unit text. CalculateWithUnit instead
		/// uses the short name of the measure unit object referenced by this parameter.
		/// </summary>
		public override string CalculateValue()
		{
			return ReplaceTemplateWithValues(ComponentUnit);
		}

		/// <summary>
		/// Same-type objects are all objects of the reference whose class inherits this object's
		/// class, so subclasses count as well.
		/// </summary>
		protected override IEnumerable<ReferenceObject> GetSameTypeObjects()
		{
			return Reference.Objects.OfType<ReferenceObject>()
				.Where(o => o.Class.IsInherit(Class.Guid));
		}

		protected override void OnParameterChanged(Parameter p, object oldValue)
		{
			base.OnParameterChanged(p, oldValue);

			// Only a change of Expression triggers recalculation, because every component field
			// and the template live inside it.
			if (p.ParameterInfo.Guid == ExpressionGuid)
				RecalculateValue();
		}

		/// <summary>
		/// These three overrides tell the base class which stored parameters play the roles of
		/// name, expression and value.
		/// </summary>
		protected override System.Guid NameGuid
		{
			get { return TechnologicalParameter.TechnologicalParameterParameters.Name; }
		}

		protected override System.Guid ExpressionGuid
		{
			get { return TechnologicalParameter.TechnologicalParameterParameters.Expression; }
		}

		protected override System.Guid ValueGuid
		{
			get { return TechnologicalParameter.TechnologicalParameterParameters.Value; }
		}

		public AssemblyComponent SelectedComponent
		{
			get
			{
				Reference materials = null;
				// Walks up from the master's parent and stops at the nearest ancestor that is an
				// assembly operation, however deep it is.
				for (var p = MasterObject.Parent; p != null; p = p.Parent)
				{
					var operation = p as AssemblyTechnologicalOperation;
					if (operation != null)
					{
						materials = operation.OperationSet;
						break;
					}
				}

				// Null is returned when no operation ancestor exists, or when Find gives nothing
				// or an object that is not an AssemblyComponent.
				if (materials == null)
					return null;

				// Refresh runs before the lookup so that Find searches the operation set as it
				// currently is.
				materials.Refresh();
				return materials.Find(ComponentGuid) as AssemblyComponent;
			}

			set
			{
				// ComponentGuid is written first, and each assignment goes through
				// ChangingManager, so each one may open and close its own edit when none is
				// already open. A null value resets the guid to empty, the texts to empty and the
				// numbers to 0.
				ComponentGuid = value == null ? Guid.Empty : value.SystemFields.Guid;
				ComponentName = value == null ? string.Empty : (UseLowerCaseInDSEParameterName ? value.Name.ToLower() : value.Name);
				ComponentDenotation = value == null ? string.Empty : value.Denotation;
				ComponentAmount = value == null ? 0 : value.Rest;
				ComponentPosition = value == null ? 0 : value.Position;

				if (value == null)
					return;

				// Renaming happens only for a newly added parameter, so existing parameters keep
				// the names they already have. A component without a Product passes Guid.Empty,
				// which falls through to the default abbreviation.
				if (IsAdded)
				{
					ChangeParameterName((value.Product == null) ? Guid.Empty : value.Product.Class.Guid);
				}
			}
		}

		public void SetCompositionObject(IComplexHierarchyLink link, MeasureUnits.IUnitConverterService unitConverterService)
		{
			// Only link is checked; unitConverterService is used without a null check.
			if (link == null)
				throw new ArgumentNullException("link");

			ComponentGuid = link.Guid;
			ComponentName = UseLowerCaseInDSEParameterName ? link.Child.Name.ToLower() : link.Child.Name;
			ComponentDenotation = link.Child.Designation;
			ComponentAmount = link.Amount;
			ComponentPosition = link.Position;

			var unitGuid = unitConverterService.FindMeasureUnitGuid(link.Unit);
			// When the converter finds no guid for the link's unit, the previous MeasureUnit value
			// stays.
			if (unitGuid != Guid.Empty)
				this.Modify(param => param[TechnologicalParameter.TechnologicalParameterParameters.MeasureUnit].Value = unitGuid);

			if (IsAdded)
			{
				ChangeParameterName(link.Child);
			}
		}

		public IComplexHierarchyLink GetCompositionObject()
		{
			// Unlike SelectedComponent, this expects the direct parent to be an assembly
			// operation; any other parent makes the cast throw InvalidCastException.
			var operation = (AssemblyTechnologicalOperation)MasterObject.Parent;
			// The group's objects are reloaded before the search, so links added or removed
			// elsewhere are taken into account.
			operation.MaterialObjectsGroup.Objects.Reload();
			foreach (var link in operation.MaterialObjectsGroup.Objects.GetHierarchyLinks())
			{
				if (link.Guid == ComponentGuid)
				{
					return new ComplexHierarchyLinkAdapter(link);
				}
			}
			return null;
		}

		public bool UseLowerCaseInDSEParameterName
		{
			get
			{
				var param = Reference.Connection.References.GlobalParameters.Find(GlobalParameters.Guids.UseLowerCaseInDSEParameterName);
				// Lower case is the default. It is off only when the global parameter exists, is
				// boolean and holds false; a missing or non-boolean parameter gives true.
				return param == null || !param.Class.IsBoolean || param.Value.GetBoolean();
			}
		}

		private void ChangeParameterName(Guid type)
		{
			string paramName;
			// The abbreviation is chosen from the nomenclature type: assembly, detail, material,
			// or a default for anything else. GetUniqueParamName then makes it unique.
			if (type == NomenclatureTypes.Keys.Assembly)
				paramName = "СБ";
			else if (type == NomenclatureTypes.Keys.Detail)
				paramName = "Д";
			else if (type == NomenclatureTypes.Keys.Material)
				paramName = "М";
			else
				paramName = "ДСЕ";

			Name.Value = GetUniqueParamName(paramName);
		}

		private void ChangeParameterName(ICompositionObject materialObject)
		{
			string paramName = materialObject.GetShortTypeName();
			Name.Value = GetUniqueParamName(paramName);
		}

		#region Expression Parameters

		public Guid ComponentGuid
		{
			get
			{
				Guid guid;
				// If the entry is missing or unparsable, TryParse leaves guid as Guid.Empty, and
				// that value is returned.
				Guid.TryParse(Expression.Value.GetParamValue("Guid"), out guid);
				return guid;
			}
			private set
			{
				// Each setter in this region rewrites one named entry of the Expression text and
				// hands the result to ChangingManager.Expression.
				var manager = GetChangingManager();
				manager.Expression = Expression.Value.ReplaceParamValue("Guid", value.ToString());
			}
		}

		public string ComponentName
		{
			get { return Expression.Value.GetParamValue("Name"); }
			set
			{
				var manager = GetChangingManager();
				manager.Expression = Expression.Value.ReplaceParamValue("Name", value);
			}
		}

		public string ComponentDenotation
		{
			get { return Expression.Value.GetParamValue("Denotation"); }
			set
			{
				var manager = GetChangingManager();
				manager.Expression = Expression.Value.ReplaceParamValue("Denotation", value);
			}
		}

		public double ComponentAmount
		{
			get
			{
				double amount;
				// Parsing uses the current culture, as does value.ToString() in the setter. An
				// unparsable entry yields 0.
				double.TryParse(Expression.Value.GetParamValue("Amount"), out amount);
				return amount;
			}
			set
			{
				var manager = GetChangingManager();
				manager.Expression = Expression.Value.ReplaceParamValue("Amount", value.ToString());
			}
		}

		public string ComponentUnit
		{
			get
			{
				var component = SelectedComponent;
				return component == null ? string.Empty : component.Unit;
			}
		}

		public int ComponentPosition
		{
			get
			{
				int position;
				int.TryParse(Expression.Value.GetParamValue("Position"), out position);
				return position;
			}
			set
			{
				var manager = GetChangingManager();
				manager.Expression = Expression.Value.ReplaceParamValue("Position", value.ToString());
			}
		}

		public string Template
		{
			// A missing entry gives an empty template, so ReplaceTemplateWithValues returns an
			// empty string.
			get { return Expression.Value.GetParamValue("Template") ?? string.Empty; }
			set
			{
				var manager = GetChangingManager();
				manager.Expression = Expression.Value.ReplaceParamValue("Template", value);
			}
		}
		#endregion

		public bool ValidateComponentAmount()
		{
			var component = SelectedComponent;
			// Example: component amount 5 and ComponentAmount 3 gives true, while 3 against 5
			// gives false. When no component is found, the check passes.
			return component == null || (component.Amount - ComponentAmount >= 0);
		}

		public void ChangeAssemblyComponentRest()
		{
			var component = SelectedComponent;
			if (component == null)
				return;

			// Edits are opened on the component's master and then on the component, and closed in
			// reverse order. IsRestRecalculated is cleared just before RecalculateRest is called.
			component.MasterObject.BeginChanges();
			component.BeginChanges();
			component.IsRestRecalculated = false;
			component.RecalculateRest();
			component.EndChanges();
			component.MasterObject.EndChanges();
		}

		protected override void OnSave(bool isAdded)
		{
			// The component's rest is recalculated before the base save or delete runs.
			ChangeAssemblyComponentRest();
			base.OnSave(isAdded);
		}

		protected override void OnDelete()
		{
			ChangeAssemblyComponentRest();
			base.OnDelete();
		}

		#region IHaveChangingManager
		public IParameterChangingManager GetChangingManager()
		{
			// One manager is created per parameter instance and then reused on later calls.
			return _changingManager ?? (_changingManager = new ChangingManager(this));
		}

		private ChangingManager _changingManager;
		private class ChangingManager : IParameterChangingManager
		{
			public ChangingManager(DSETechnologicalParameter parameter)
			{
				Parameter = parameter;
			}

			private DSETechnologicalParameter TechnologicalParameter { get { return Parameter as DSETechnologicalParameter; } }

			public string Name
			{
				get { return TechnologicalParameter.Name; }
				set { SetValue(TechnologicalParameter.Name.ParameterInfo, value); }
			}

			public string Expression
			{
				get { return TechnologicalParameter.Expression; }
				set { SetValue(TechnologicalParameter.Expression.ParameterInfo, value); }
			}

			public string Value
			{
				get { return TechnologicalParameter.Value; }
				// Assignments to Value are discarded; the value is produced only by calculation.
				set { return; }
			}

			public ReferenceObject Parameter { get; private set; }

			void IParameterChangingManager.Flush() { }

			#region DSE specific

			public object SelectedComponent
			{
				get { return TechnologicalParameter.SelectedComponent; }
				set { TechnologicalParameter.SelectedComponent = value as AssemblyComponent; }
			}

			public string ComponentName
			{
				get { return TechnologicalParameter.ComponentName; }
				set { TechnologicalParameter.ComponentName = value; }
			}

			public string ComponentDenotation
			{
				get { return TechnologicalParameter.ComponentDenotation; }
				set { TechnologicalParameter.ComponentDenotation = value; }
			}

			public double ComponentAmount
			{
				get { return TechnologicalParameter.ComponentAmount; }
				set { TechnologicalParameter.ComponentAmount = value; }
			}

			public string ComponentUnit
			{
				get { return TechnologicalParameter.ComponentUnit; }
			}

			public int ComponentPosition
			{
				get { return TechnologicalParameter.ComponentPosition; }
				set { TechnologicalParameter.ComponentPosition = value; }
			}

			public string Template
			{
				get { return TechnologicalParameter.Template; }
				set { TechnologicalParameter.Template = value; }
			}
			#endregion

			private void SetValue(ParameterInfo info, object value)
			{
				// A write is dropped silently if the parameter cannot be edited or already holds
				// an equal value.
				if (!TechnologicalParameter.CanEdit)
					return;

				if (Equals(TechnologicalParameter[info].Value, value))
					return;

				// A transaction is opened only if none is already in progress, so setters called
				// inside an outer edit join that edit instead of committing on their own.
				var isStartTransaction = !TechnologicalParameter.Changing;
				if (isStartTransaction)
				{
					ValidateIsActual();
					TechnologicalParameter.BeginChanges();
				}

				TechnologicalParameter[info].Value = value;

				if (isStartTransaction)
				{
					TechnologicalParameter.EndChanges();
				}
			}

			private void ValidateIsActual()
			{
				// A stale object is reloaded, and Parameter is replaced by the reloaded instance.
				// Later accesses through TechnologicalParameter then act on that instance.
				if (Parameter.IsNotActual)
				{
					ReferenceObject reloaded;
					Parameter.Reload(out reloaded);

					if (reloaded != null)
						Parameter = reloaded as DSETechnologicalParameter;
				}
			}
		}
		#endregion

		public void CalculateWithUnit(SelroLia.Model.Technology.MeasureUnits.IUnitConverterService service)
        {
			var link = GetCompositionObject();
			// With no matching composition link the stored value is kept, since the setter rejects null.
			if (link == null)
				return;
			// This refreshes every component field and the measure unit from the current link
			// before the value is built.
			SetCompositionObject(link, service);
			var unit = Reference.Connection.References.Units.Find(GetUnitObjectGuid());
			string unitName = unit == null ? string.Empty : (string)unit.ShortName;
			string newValue = ReplaceTemplateWithValues(unitName);
			// The new value is written inside modifications of both the master and this parameter.
			Master.Modify(master => this.Modify(p => p.Value.Value = newValue));
		}

		/// <summary>
		/// The value is built from the component's data and the template, not computed from an
		/// expression.
		/// </summary>
		public string CalculateValueFromExpression(string newExpression, string defaultValue)
		{
			throw new NotSupportedException();
		}

		/// <summary>
		/// As a technological parameter does it: an edit is started only if none is open, and any
		/// failure cancels the whole edit.
		/// </summary>
		public void Change(string expression, string value)
		{
			try
			{
				if (!Changing)
				{
					BeginChanges(true);
				}
				Expression.Value = expression;
				Value.Value = value;
				EndChanges();
			}
			catch (Exception)
			{
				CancelChanges();
				throw;
			}
		}

		public Guid GetUnitObjectGuid()
        {
			// Returns the guid stored in this object's MeasureUnit parameter, which
			// CalculateWithUnit looks up in the units reference.
			return this[TechnologicalParameter.TechnologicalParameterParameters.MeasureUnit].GetGuid();
        }

		private string ReplaceTemplateWithValues(string unit)
        {
			// Each of the four placeholders is replaced by ComponentName, ComponentDenotation,
			// ComponentPosition or ComponentAmount, in that order. The amount is written in
			// invariant culture and followed by the unit when one is given. Example: amount 2.5
			// with unit "kg" gives "2.5 kg", and with an empty unit gives "2.5".
			return Template.
				Replace("{Наименование}", ComponentName).
				Replace("{Обозначение}", ComponentDenotation).
				Replace("{Позиция}", ComponentPosition.ToString()).
				Replace("{Количество}", ComponentAmount.ToString(System.Globalization.CultureInfo.InvariantCulture) + (string.IsNullOrEmpty(unit) ? string.Empty : string.Format(" {0}", unit)));
        }
	}
}
