namespace SelroLia.DOCs.Server.Common.Validators
{
    /// <summary>
    /// How SqlValidatorsManager checks the values put into a query text.
    /// </summary>
    public enum SqlValidatorMode
    {
        /// <summary>
        /// The values are put in unchecked (and the default): for values that are SQL themselves,
        /// such as sub-query texts, argument type lists ("integer,integer"), paths and passwords.
        /// </summary>
        None = 0,

        /// <summary>
        /// Each value must be a number, a Guid, a date or a plain name (letters, digits, "_", "$",
        /// "#" and "."), so no value can change the statement's syntax.
        /// </summary>
        Syntax = 1,
    }
}
