/*
 * Serves as the base for reference objects whose string value is computed from an expression.
 * Subclasses supply the field guids, the calculation and the set of same-type objects.
 * Recalculation runs only inside an edit started with BeginChanges, and saving first gives the
 * object a unique, valid name.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using SelroLia.DOCs.Model;
using SelroLia.DOCs.Model.Parameters;
using SelroLia.DOCs.Model.References;
using SelroLia.DOCs.Resources.Strings;

namespace SelroLia.Model.Technology.References
{
	public abstract class BaseComputableParameter<TReference> : SpecialReferenceObject<TReference>, IComputableParameter where TReference : Reference
	{
		protected abstract Guid NameGuid { get; }
		protected abstract Guid ValueGuid { get; }
		protected abstract Guid ExpressionGuid { get; }

		public abstract string CalculateValue();

		protected abstract IEnumerable<ReferenceObject> GetSameTypeObjects();

		public BaseComputableParameter(TReference reference) 
			: base(reference)
		{
		}
		
		public StringParameter Name => (StringParameter)ParameterValues[NameGuid];

		public StringParameter Value => (StringParameter)ParameterValues[ValueGuid];

		public StringParameter Expression => (StringParameter)ParameterValues[ExpressionGuid];

		/// <summary>
		/// True only while RecalculateValue is computing and writing the value. It is reset in
		/// finally even when the calculation throws.
		/// </summary>
		public bool Recalculating { get; protected set; }

		public void RecalculateValue()
		{
			if (Changing)
			{
				try
				{
					Recalculating = true;
					UpdateValue(CalculateValue());
				}
				finally
				{
					Recalculating = false;
				}
			}
			else
			{
				throw new InvalidOperationException("Нельзя осуществлять пересчет значения параметра не вызвав BeginChanges()");
			}
		}

		/// <summary>
		/// An empty result is written directly, while a non-empty one is written after first
		/// clearing the field.
		/// </summary>
		void UpdateValue(string value)
		{
			if (!string.IsNullOrEmpty(value))
			{
				Value.Value = string.Empty;
			}
			Value.Value = value;
		}

		protected override bool OnSaving()
		{
			// The reference's object list is loaded before the name is rebuilt.
			Reference.Objects.Load();

			if (IsAdded || IsModified)
			{
				string baseName = Name.Value;
				if (string.IsNullOrEmpty(baseName))
				{
					baseName = Texts.ParameterText;
				}

				// An empty name falls back to the default parameter text. A name that fails
				// validation cancels the save before base.OnSaving runs.
				var name = GetUniqueParamName(baseName);
				if (!ValidateName(name))
					return false;

				Name.Value = name;
			}

			return base.OnSaving();
		}

		protected virtual bool ValidateName(string name)
		{
			// Rejects empty names, names that do not start with a letter and names containing a
			// space. The "_n" suffix added by GetUniqueParamName passes.
			if (name.Length == 0)
				return false;

			// Первый символ - буква?
			if (!char.IsLetter(name[0]))
				return false;

			// Нет пробелов?
			if (name.Contains(' '))
				return false;

			return true;
		}

		protected bool NameIsUnique(string name)
		{

			// The comparison is case-sensitive, and only objects on the same side of the
			// piece-parameter class inheritance count as conflicts.
			return !Reference.Objects.Any(item => item.SystemFields.Guid != SystemFields.Guid
				&& String.Compare(name, item[NameGuid].GetString(), false) == 0
				&& item.Class.IsInherit(Technology.References.TechnologyElements.TechnologicalParameters.TechnologicalParametersClassTree.Types.PieceTechnologicalParameter) == Class.IsInherit(Technology.References.TechnologyElements.TechnologicalParameters.TechnologicalParametersClassTree.Types.PieceTechnologicalParameter));

		}

		/// <summary>
		/// Appends the first free "_n" suffix. With "Param" and "Param_1" taken by other objects,
		/// "Param" becomes "Param_2". The object's own name is excluded from the check.
		/// </summary>
		protected string GetUniqueParamName(string baseName)
		{
			HashSet<string> at = new HashSet<string>();

			IEnumerable<ReferenceObject> cs = GetSameTypeObjects();

			foreach (ReferenceObject ro in cs)
			{
				if (ro.Guid != Guid)
					at.Add(ro[NameGuid].GetString());
			}

			int i = 1;
			string name = baseName;
			while (at.Contains(name))
			{
				name = string.Format("{0}_{1}", baseName, i);
				i++;
			}

			return name;
		}

		protected override void OnParameterChanged(Parameter p, object oldValue)
		{
			// Null-safe, and the expression hook runs before the base handler.
			if (p?.ParameterInfo.Guid == ExpressionGuid)
			{
				OnExpressionChanged();
			}

			base.OnParameterChanged(p, oldValue);
		}

		protected virtual void OnExpressionChanged()
		{
		}

	}
}
