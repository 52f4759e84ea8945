/*
 * Wraps a "list of variants" technological parameter so it can be read and edited through the
 * parameters-provider interfaces. Name and Value map onto stored parameter values, while the
 * numeric, roughness and Litera members are plain in-memory properties. Edits made through
 * GetChangingManager go through one cached ChangingManager, which reloads a stale object, opens a
 * change session if none is active, writes the value and closes the session it opened.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SelroLia.DOCs.Model.References;
using SelroLia.DOCs.Model.Structure;
using SelroLia.Model.Technology.References.ParametersProvider;
using SelroLia.Model.Technology.Types;

namespace SelroLia.Model.Technology.References.TechnologyElements.TechnologicalParameters
{
	using DOCs.Model.Parameters;

	/// <summary>
	/// Представляет технологический параметр типа "Список вариантов"
	/// </summary>
	public class ListParameter : BaseComputableParameter<TechnologicalParametersReference>, ITechnologicalParameterParametersProvider, ITechnologicalObjectParametersProvider
	{
		private ChangingManager changingManager;

		#region ITechnologicalParameterParametersProvider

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
		/// These auto-properties live only on this instance and are not written to any stored
		/// parameter value.
		/// </summary>
		double ITechnologicalParameterParametersProvider.Nominal { get; set; }

		int ITechnologicalParameterParametersProvider.Qualitet { get; set; }

		int ITechnologicalParameterParametersProvider.RoughnessClass { get; set; }

		string ITechnologicalParameterParametersProvider.RoughnessDescription { get; set; }

		double ITechnologicalParameterParametersProvider.UpperAllowance { get; set; }

		double ITechnologicalParameterParametersProvider.LowerAllowance { get; set; }

        string ITechnologicalParameterParametersProvider.Litera { get; set; }

		#endregion

		public ListParameter(TechnologicalParametersReference reference) : base(reference)
		{

		}

		/// <summary>
		/// No expression is evaluated: the calculated value is the stored Value as is.
		/// </summary>
		public override string CalculateValue()
		{
			return Value;
		}

		/// <summary>
		/// Returns each object in the reference whose class is this object's class or inherits from
		/// it.
		/// </summary>
		protected override IEnumerable<ReferenceObject> GetSameTypeObjects()
		{
			return Reference.Objects.OfType<ReferenceObject>().Where(o => o.Class.IsInherit(Class.Guid));
		}

		protected override Guid NameGuid
		{
			get { return TechnologicalParameter.TechnologicalParameterParameters.Name; }
		}
		protected override Guid ExpressionGuid
		{
			get { return TechnologicalParameter.TechnologicalParameterParameters.Expression; }
		}
		protected override Guid ValueGuid
		{
			get { return TechnologicalParameter.TechnologicalParameterParameters.Value; }
		}

		/// <summary>
		/// Created on the first call and reused afterwards, so every caller shares one manager per
		/// parameter instance.
		/// </summary>
		public IParameterChangingManager GetChangingManager()
		{
			return changingManager ?? (changingManager = new ChangingManager(this));
		}

		private class ChangingManager : IParameterChangingManager
		{
			public ChangingManager(BaseComputableParameter<TechnologicalParametersReference> parameter)
			{
				Parameter = parameter;
			}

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
				set { SetValue(TechnologicalParameter.Value.ParameterInfo, value); }
			}

			public ReferenceObject Parameter { get; private set; }

			/// <summary>
			/// Nothing is buffered, because each setter writes straight to the parameter, so there
			/// is nothing to flush.
			/// </summary>
			void IParameterChangingManager.Flush()
			{

			}

			/// <summary>
			/// Cast anew on each access, so after ValidateIsActual replaces Parameter, every later
			/// read and write targets the reloaded object.
			/// </summary>
			private BaseComputableParameter<TechnologicalParametersReference> TechnologicalParameter
			{
				get { return Parameter as ListParameter; }
			}

			private void SetValue(ParameterInfo info, object value)
			{
				// Read-only parameters and unchanged values return early without opening a change
				// session; for example, setting Name to its current text does nothing.
				if (TechnologicalParameter.CanEdit == false)
				{
					return;
				}

				if (Equals(TechnologicalParameter[info].Value, value))
				{
					return;
				}

				// If the caller already has a session open, the value is written into that session
				// and ending it is left to the caller.
				bool endChangesRequired = TechnologicalParameter.Changing == false;

				if (endChangesRequired)
				{
					// Reloading happens before BeginChanges so the session opens on the current
					// object rather than a stale one.
					ValidateIsActual();
					TechnologicalParameter.BeginChanges(true);
				}

				TechnologicalParameter[info].Value = value;

				if (endChangesRequired)
				{
					TechnologicalParameter.EndChanges();
				}
			}

			private void ValidateIsActual()
			{
				if (Parameter.IsNotActual)
				{
					ReferenceObject actualTechnologicalParameter;
					Parameter.Reload(out actualTechnologicalParameter);

					// When Reload yields no object, the existing reference is kept.
					if (actualTechnologicalParameter != null)
					{
						Parameter = actualTechnologicalParameter as BaseComputableParameter<TechnologicalParametersReference>;
					}
				}
			}
		}
	}
}
