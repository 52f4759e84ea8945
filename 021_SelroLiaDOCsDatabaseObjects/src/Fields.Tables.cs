namespace SelroLia.DOCs.DatabaseObjects
{
	public static partial class Fields
	{
		/// <summary>
		/// Columns of an extended-parameter value table, as the value readers and writers name
		/// them.
		/// </summary>
		public enum Values
		{
            ReferenceId,
            ObjectId,
            ObjectVersion,
            ClientViewId,
            ParameterId,
            Value,
            ObjectPrimaryKey,
        }

		/// <summary>
		/// Columns of the ExtendedParameters table, as the extended-parameter readers and writers
		/// name them. The columns shared with the data-side description come first, in its order.
		/// </summary>
		public enum ExtendedParameters
		{
            PK,
            Type,
            Caption,
            Comment,
            Format,
            DefaultValue,
            Length,
            UnitGuid,
            ListType,
            SystemType,
            CalculationType,
            State,
            ExtendedOptions,
            UserControl,
            PreviousState,
            Activity,
            AdditionalParameterState,
            CalculableType,
            Description,
            Discriminator,
            EditMode,
            EditType,
            GlobalId,
            Id,
            Key,
            NeedToRegenerateAllValues,
            ParameterState,
            Unit,
            UserCaption,
            ValuesMode,
        }

		public enum ExtendedParameterRefLinks
		{
            EntityId,
        }

		/// <summary>
		/// Columns of a reference's change-log (LogData) table.
		/// </summary>
		public enum LogData
		{
            PK,
            Guid,
            EventTime,
            UserId,
            HostId,
            Name,
            Action,
            Description,
        }

		/// <summary>
		/// System columns every reference table carries under these names.
		/// </summary>
		public enum System
		{
            PrimaryKey,
            OwnerID,
        }

		public enum Groups
		{
            Name,
        }
	}
}
