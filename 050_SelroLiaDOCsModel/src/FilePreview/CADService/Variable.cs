/*
 * Models a CAD variable whose setters raise a modified flag only when the new value differs from
 * the current one, so a collection can save just the changed entries. Variable<T> adds a typed
 * view over the untyped value, and StringVariable and DoubleVariable fix that type to string and
 * double. CopyFrom copies state straight into the fields, so it leaves the modified flag as it
 * was.
 */
namespace SelroLia.DOCs.Model.FilePreview.CADService
{
	/// <summary>
	/// Represents a SelroLiaCAD variable.
	/// </summary>
	public abstract class Variable
	{
		#region private property

		private object _value;
		private bool _isExternal;
		private bool _isModify;

		private string _name = string.Empty;
		private string _expression = string.Empty;
		private string _description = string.Empty;
		private string _groupName = string.Empty;

		#endregion

		#region public

		protected Variable()
		{
		}

		/// <summary>
		/// A variable created by name counts as modified, whereas the parameterless constructor
		/// leaves the flag false.
		/// </summary>
		protected Variable(string name) : this()
		{
			_name = name;
			_isModify = true;
		}

		public string Name
		{
			get => _name;
			internal set
			{
				if (_name != value)
				{
					SetModify();
					_name = value;
				}
			}
		}

		public object Value
		{
			get => _value;
			set
			{
				// Values are compared as object references, so a newly boxed number marks the
				// variable modified even when it equals the old one.
				if (_value != value)
				{
					SetModify();
					_value = value;
				}
			}
		}

		public string Expression
		{
			get => _expression;
			set
			{
				if (_expression != value)
				{
					SetModify();
					_expression = value;
				}
			}
		}

		public string Description
		{
			get => _description;
			set
			{
				if (_description != value)
				{
					SetModify();
					_description = value;
				}
			}
		}

		public bool IsExternal
		{
			get => _isExternal;
			set
			{
				if (_isExternal != value)
				{
					SetModify();
					_isExternal = value;
				}
			}
		}

		public string GroupName
		{
			get => _groupName;
			set
			{
				if (_groupName != value)
				{
					SetModify();
					_groupName = value;
				}
			}
		}

		public bool Hidden { get; internal set; }

		public Unit Unit { get; internal set; }
		public bool IsModify => _isModify;

		public VariableCollection Owner { get; internal set; }

		public void SetModify()
		{
			SetModify(true);
		}
		/// <summary>
		/// Lets owning code reset the flag after a read or a save, as VariableCollection does.
		/// </summary>
		protected internal void SetModify(bool value)
		{
			_isModify = value;
		}

		public void CopyFrom(Variable other)
		{
			_name = other.Name;
			_value = other.Value;
			_expression = other.Expression;
			_isExternal = other.IsExternal;
			_description = other.Description;
			_groupName = other.GroupName;
			
			// The unit is copied into a new Unit instance; Hidden and Owner are not copied.
			Unit = other.Unit != null 
				? new Unit()
				{
					ShortName = other.Unit.ShortName,
					FullName = other.Unit.FullName,
					TypeName = other.Unit.TypeName,
				} 
				: null;
		}

		public override string ToString()
		{
			return Name;
		}

		#endregion
	}

	/// <summary>
	/// Represents a variable with a specific data type for its value.
	/// </summary>
	/// <typeparam name="T">Data type for value</typeparam>
	[System.Runtime.Serialization.DataContractAttribute]
	public abstract class Variable<T> : Variable
	{
		protected Variable()
		{
		}
		protected Variable(string name) : base(name)
		{
		}

		public new T Value
		{
			// Converts the stored object to T through TypeHelper.Convert on every read.
			get { return SelroLia.DOCs.Model.Macros.ObjectModel.Types.Helpers.TypeHelper.Convert<T>(base.Value, false, false); }
			set
			{
				base.Value = value;
				// Assigning a typed value clears the expression, which itself marks the variable
				// modified if the expression was not empty.
				base.Expression = string.Empty;
			}
		}
	}

	/// <summary>
	/// Represents a variable whose value is of type <see cref="string"/>.
	/// </summary>
	[System.Runtime.Serialization.DataContractAttribute]
	public class StringVariable : Variable<string>
	{
		public StringVariable()
		{
		}
		public StringVariable(string name) : base(name)
		{
		}
	}

	/// <summary>
	/// Represents a variable whose value is of type <see cref="double"/>.
	/// </summary>
	[System.Runtime.Serialization.DataContractAttribute]
	public class DoubleVariable : Variable<double>
	{
		public DoubleVariable()
		{
		}
		public DoubleVariable(string name) : base(name)
		{
		}
	}
}
