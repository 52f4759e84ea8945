/*
 * Defines the serializable shape of a variable: a shared name, expression, description, external
 * flag, group, hidden flag and unit. Each value kind has a subtype holding a string or a double
 * Value, and the converters map these to and from the CAD-side variable objects.
 */
#region Using Directives

using System.Runtime.Serialization;

using SelroLia.DOCs.Model.FilePreview.CADService;

#endregion

namespace SelroLia.DOCs.Model.FilePreview.Contract.Models
{
    #region VariableData

    /// <summary>
    /// KnownType lets the serializer accept a StringVariableData or DoubleVariableData wherever
    /// VariableData is declared; a new subtype must be listed here too, or it cannot be read or
    /// written through the base type.
    /// </summary>
    [DataContract]
    [KnownType(typeof(StringVariableData))]
    [KnownType(typeof(DoubleVariableData))]
    public abstract class VariableData
    {
        #region Membrs

        #region Properties

        [DataMember(Order = 1, EmitDefaultValue = false)]
        public virtual string Name { get; set; }

        [DataMember(Order = 2, EmitDefaultValue = false)]
        public virtual string Expression { get; set; }

        [DataMember(Order = 3, EmitDefaultValue = false)]
        public virtual string Description { get; set; }

        [DataMember(Order = 4, EmitDefaultValue = false)]
        public virtual bool IsExternal { get; set; }

        [DataMember(Order = 5, EmitDefaultValue = false)]
        public virtual string GroupName { get; set; }

        [DataMember(Order = 6, EmitDefaultValue = false)]
        public virtual bool Hidden { get; set; }

        [DataMember(Order = 7, EmitDefaultValue = false)]
        public virtual UnitData Unit { get; set; }

        #endregion      

        #endregion
    }

	#endregion
	
	#region StringVariableData

	[DataContract]
	public class StringVariableData : VariableData
	{
		#region Members
		
		#region Properties
		
		[DataMember(Order = 100, EmitDefaultValue = false)]
		public virtual string Value { get; set; }
		
		#endregion
		#endregion
	}
	
	#endregion
	
	#region DoubleVariableData

	[DataContract]
	public class DoubleVariableData : VariableData
	{
		#region Members
		
		#region Properties
		
		/// <summary>
		/// Order 100 keeps Value after every base member; with EmitDefaultValue off, a value of 0.0
		/// is omitted and reads back as 0.0 anyway.
		/// </summary>
		[DataMember(Order = 100, EmitDefaultValue = false)]
		public virtual double Value { get; set; }
		
		#endregion
		#endregion
	}
	
	#endregion

	#region UnitData

	/// <summary>
	/// CreateUnit in the variable converter copies these three names field by field.
	/// </summary>
	[DataContract]
	public class UnitData
	{
        #region Membrs

        #region Properties

        [DataMember(Order = 1, EmitDefaultValue = false)]
        public virtual string FullName { get; set; }

        [DataMember(Order = 2, EmitDefaultValue = false)]
        public virtual string ShortName { get; set; }

        [DataMember(Order = 3, EmitDefaultValue = false)]
        public virtual string TypeName { get; set; }

        #endregion

        #endregion
    }

	#endregion
}
