using System;


namespace SelroLia.DOCs.Database.ChangingData
{
    /// <summary>
    /// Represents an interface implemented by the InsertQuery and BatchInsertQuery types.
    /// </summary>
    public interface IInsertQuery
    {
        /// <summary>
        /// Gets or sets an object that is used to read the identifier values entered by <see cref="IInsertQuery"/>.
        /// </summary>
        IdentityReader IdentityReader { get; set; }

        /// <summary>
        /// Gets the name of the table being updated.
        /// </summary>
        String TableName { get; }
    }
}
