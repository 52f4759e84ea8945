/*
 * Holds CAD variables with unique names and writes changed ones back through the CAD service.
 * Connector and Fragment fill Service, Document and OwnerId when they hand out a collection. Save
 * needs Service and Document to be set, and it replaces the contents with what the service
 * returns.
 */
namespace SelroLia.DOCs.Model.FilePreview.CADService
{
	using System.Collections;
	using System.Collections.Generic;
	using System.Linq;

	using SelroLia.DOCs.Model.FilePreview.Contract;
	using SelroLia.DOCs.Model.FilePreview.Service;

	/// <summary>
	/// Represents a collection of SelroLiaCAD variables.
	/// </summary>
	public class VariableCollection : IEnumerable<Variable>
	{
		#region private definitions

		private readonly List<Variable> _variables;
		internal CADServiceProxy Service { get; set; }
		internal string OwnerId { get; set; }
		internal CadDocument Document { get; set; }

		#endregion

		#region constructor

		public VariableCollection()
		{
			_variables = new List<Variable>();
		}

		/// <summary>
		/// The given list is used as the backing store itself and is not copied.
		/// </summary>
		public VariableCollection(List<Variable> variables)
		{
			_variables = variables;
		}

		#endregion

		#region property

		public bool IsActive => (Service != null && Document != null);

		public int Count => _variables.Count;

		#endregion

		#region public methods

		public bool Add(Variable variable)
		{
			// Refuses a variable already owned by any collection, as well as an empty or repeated
			// name; an accepted variable is marked modified.
			if (string.IsNullOrEmpty(variable.Name) ||
				variable.Owner != null)
			{
				return false;
			}
			if (_variables.Find(v => v.Name == variable.Name) != null)
			{
				return false;
			}

			variable.Owner = this;
			variable.SetModify(true);
			_variables.Add(variable);

			return true;
		}

		public int AddRange(params Variable[] variables)
		{
			// Counts only accepted variables: three inputs in which one name is repeated return 2.
			int result = 0;
			if (variables != null)
			{
				foreach (var variable in variables)
				{
					if (Add(variable))
					{
						result++;
					}
				}
			}
			return result;
		}

		public bool Save()
		{
			if (IsActive == false)
			{
				return false;
			}

			if (_variables.Any(v => v.IsModify) == false)
			{
				return true;
			}

			// Filled through the private list rather than Add, because Add would refuse these
			// already-owned variables.
			VariableCollection modifiedVariables = new VariableCollection();
			modifiedVariables._variables.AddRange(_variables.Where(v => v.IsModify));

			var savedVariables = Service.SaveVariables(Document.CadDocumentData, OwnerId, modifiedVariables);
			if (savedVariables != null)
			{
				// The contents are replaced by the service's result, so variables missing from it
				// leave this collection; a null result leaves the list untouched, and Save returns
				// false.
				_variables.Clear();
				foreach (var savedVariable in savedVariables._variables)
				{
					_variables.Add(savedVariable);
					savedVariable.SetModify(false);
					savedVariable.Owner = this;
				}
			}

			return savedVariables != null;
		}

		public Variable Get(string name)
		{
			return _variables.Find(v => v.Name == name);
		}

		public void ForEach(System.Action<Variable> action)
		{
			if (action != null)
			{
				_variables.ForEach(action);
			}
		}

		#endregion

		#region методы интерфейсов

		public IEnumerator<Variable> GetEnumerator()
		{
			return _variables.GetEnumerator();
		}

		IEnumerator IEnumerable.GetEnumerator()
		{
			return GetEnumerator();
		}

		#endregion
	}
}
