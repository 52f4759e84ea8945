/*
 * Ties a surface on a technological step to that step's parameters. When the surface is first
 * saved, OnSave runs CreateStepParameters. It compares the surface's parameter names with the
 * step's parameter names. It then creates or rewrites one step parameter per surface parameter,
 * each with a formula that reads its value from this surface. When the copy number parameter
 * changes, every surface parameter expression that holds a ТЭ_ТП call is rebuilt with the new copy
 * number. The ParametersData ids reach the base class through the overridden properties.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using SelroLia.DOCs.Model;
using SelroLia.DOCs.Model.Parameters;
using SelroLia.DOCs.Model.References;
using SelroLia.Model.Technology.References;

namespace SelroLia.Technology.References
{
	public class TechnologicalStepSurface : TechnologicalSurface<TechnologicalStepSurfaceReference, TechnologicalStepSurfaceParametersReference>
	{
		/// <summary>
		/// Fixed parameter ids that the overridden Get properties below return, so the base class
		/// can find this surface's text, copy number, link and parameter-list fields.
		/// </summary>
		public static class ParametersData
		{
			public static readonly Guid SrfcTxt = new Guid("0257E21A-385C-44DF-A933-29CE6E7071CB");
			public static readonly Guid CopyNmbr = new Guid("58BA5720-9747-4DC5-B6BC-E842534F0774");
			public static readonly Guid SurfaceLinksTE = new Guid("936E9428-A8ED-4120-9511-E847A3A5F4A6");
			public static readonly Guid SurfaceParameters = new Guid("85215E13-125D-4075-889C-7E60615A7D8D");
		}

		/// <summary>
		/// Matches a ТЭ_ТП call that stands alone or is bounded by whitespace and captures its
		/// first two quoted arguments. ExplicitCapture keeps only the named groups.
		/// </summary>
		private const string TE_TPExpressionSearchString = @"(^|\s)ТЭ_ТП\[\s*\""(?<TEName>.+)\""\s*,\s*\""(?<TEParam>.+)\""\s*,\s*.+\s*\](\s|$)";

		internal TechnologicalStepSurface(TechnologicalStepSurfaceReference reference) : base(reference)
		{
		}

		#region Описание технологических параметров
		public override Guid GetSurfaceLinksTE
		{
			get { return TechnologicalStepSurface.ParametersData.SurfaceLinksTE; }
		}

		public override Guid GetSurfaceParameters
		{
			get { return TechnologicalStepSurface.ParametersData.SurfaceParameters; }
		}

		public override Guid GetSrfcTxt
		{
			get { return TechnologicalStepSurface.ParametersData.SrfcTxt; }
		}

		public override Guid GetCopyNmbr
		{
			get { return TechnologicalStepSurface.ParametersData.CopyNmbr; }
		}
		#endregion

		public TechnologicalStep GetStep()
		{
			// Gives null when the master object is not a TechnologicalStep. The sync code below
			// uses the result without a check, so it expects a step master.
			return MasterObject as TechnologicalStep;
		}

		protected override void OnSave(bool isAdded)
		{
			base.OnSave(isAdded);

			// Step parameters are generated only on the first save, after the base class has
			// stored the surface.
			if (isAdded)
			{
				CreateStepParameters();
			}
		}

		#region Синхронизация с параметрами шага
		private void CreateStepParameters()
		{
			TechnologicalStep step = GetStep();
			string[] masterStepParameters = GetMasterStepParameters();

			foreach (var parameterDesc in GetSurfaceParameterDescriptions())
			{
				// A name already on the step is not duplicated. Its existing parameter gets the
				// new formula instead.
				if (!masterStepParameters.Contains(parameterDesc.Name))
				{
					TechnologicalStepParameter parameter = step.StepParameterReferenceInstance.CreateReferenceObject();
					parameter.Name.Value = parameterDesc.Name;
					// isText comes from the surface parameter, so a text value reads the text and a
					// number reads the nominal value. For example, numeric name "D" on surface text "S" gives
					// ТЭ["S"].ТекЭкземп["D"].Номинал.
					parameter.Expression.Value = BuildStepParameterFormula(parameterDesc.Name, parameterDesc.IsText);

					// Обновление значения влечет за собой установку типа параметра,
					// который нам как раз и нужно определить
					parameter.RecalculateValue();
					parameter.EndChanges();
				}
				else
				{
					// Contains matched this exact name, so First always finds an entry. The
					// comparison here ignores case.
					TechnologicalStepParameter parameter = step.StepParameterReferenceInstance.Objects.OfType<TechnologicalStepParameter>().First(item =>
						{
							return string.Compare(item.Name.ToString(), parameterDesc.Name, true) == 0;
						});

					using (EditSession session = new EditSession(parameter, true))
					{
						parameter.Expression.Value = BuildStepParameterFormula(parameterDesc.Name, parameterDesc.IsText);

						// Обновление значения влечет за собой установку типа параметра,
						// который нам как раз и нужно определить
						parameter.RecalculateValue();
						session.EndChanges();
					}
				}
			}
			// Refreshed once, after every parameter has been created or updated.
			step.RefreshText();
		}
		#endregion

		private string BuildStepParameterFormula(string parameterName, bool isText)
		{
			// This Guid parses to the same value as ParametersData.SrfcTxt, so the formula names
			// the surface by its text value.
			return string.Format("ТЭ[\"{0}\"].ТекЭкземп[\"{1}\"].{2}", this[new Guid("0257e21a-385c-44df-a933-29ce6e7071cb")].ToString(), parameterName, isText ? "Текст" : "Номинал");
		}

		private string[] GetMasterStepParameters()
		{
			List<string> masterStepParameters = new List<string>();
			TechnologicalStep operation = GetStep();

			// Loads the step's parameters before listing them, so the names come from the stored
			// collection.
			operation.StepParameterReferenceInstance.Objects.Load();
			foreach (var item in operation.StepParameterReferenceInstance.Objects.OfType<TechnologicalStepParameter>())
			{
				masterStepParameters.Add(item.Name.ToString());
			}
			return masterStepParameters.ToArray();
		}

		private IEnumerable<SurfaceParameterDescription> GetSurfaceParameterDescriptions()
		{
			SurfaceParametersReferenceInstance.Objects.Load();
			foreach (var obj in SurfaceParametersReferenceInstance.Objects.OfType<ReferenceObject>())
			{
				string name = obj[new Guid("84d392ae-f206-494b-8fae-27e072d95bf4")].ToString();

				double val;
				// A value that does not parse as a double marks the parameter as text. For
				// example, "12.5" is numeric and "H7" is text.
				bool isText = !double.TryParse(obj[new Guid("72b236f7-53c3-4676-8e63-c48298751414")].ToString(), out val);

				yield return new SurfaceParameterDescription { Name = name, IsText = isText };
			}
		}

		// Вычисляет выражение по умолчанию для переданного параметра
		protected override string BuildDefaultExpressionForParameter(Parameter parameter)
		{
			// For example, SrfcTxt "S", field name "Ra" and copy number 1 give ТЭ_ТП["S","Ra", 1].
			return BuildTE_TPExpression(SrfcTxt.ToString(), parameter.ParameterInfo.FieldName, CopyNmbr.ToString());
		}

		protected override void OnParameterChanged(Parameter p, object oldValue)
		{
			base.OnParameterChanged(p, oldValue);

			if (p != null && p.ParameterInfo.Guid == GetCopyNmbr)
			{
				foreach (SelroLia.Model.Technology.References.TechnologicalStepSurfaceParameter obj in this.SurfaceParametersReferenceInstance.Objects.OfType<SelroLia.Model.Technology.References.TechnologicalStepSurfaceParameter>())
				{
					// Only the first match in each expression is used. The new expression holds
					// just the rebuilt call, so any other text in it is dropped.
					MatchCollection m = Regex.Matches(obj.Expression, TE_TPExpressionSearchString, RegexOptions.ExplicitCapture);
					if (m.Count > 0)
					{
						Match match = m[0];
						if (match.Groups.Count > 0)
						{
							var teNameGr = match.Groups["TEName"];
							var teParamGr = match.Groups["TEParam"];
							if (teNameGr != null && teParamGr != null)
							{
								using (EditSession session = new EditSession(obj, true))
								{
									obj.Expression.Value = BuildTE_TPExpression(teNameGr.Value, teParamGr.Value, CopyNmbr.ToString());
									session.EndChanges();
									// The UI object is refreshed after the edit session commits,
									// so it shows the new expression.
									obj.UpdateUIObject();
								}
							}
						}
					}
				}
			}
		}

		private string BuildTE_TPExpression(string teName, string teParameter, string copyNumber)
		{
			// The copy number is written without quotes, unlike the two names.
			return string.Format("ТЭ_ТП[\"{0}\",\"{1}\", {2}]", teName, teParameter, copyNumber);
		}

		/// <summary>
		/// Pairs a surface parameter name with whether its value failed to parse as a number.
		/// </summary>
		private class SurfaceParameterDescription
		{
			public string Name { get; set; }

			public bool IsText { get; set; }
		}
	}
}
