namespace SelroLia.DOCs.SqlMapper.Databases
{
    /// <summary>
    /// Maps database type descriptions, given as objects or strings, to DataTypes and back to type
    /// names. GetMaxSize returning zero means a variable length, so callers must read zero as no
    /// limit rather than an empty size.
    /// </summary>
    internal abstract class DataTypesConverter
    {
        /// <summary>
        /// Returns the type of a <see cref="DataTypes"/> enumeration from the database.
        /// </summary>
        public abstract DataTypes GetType(object dbType);

        /// <summary>
        /// Returns the type of a <see cref="DataTypes"/> enumeration from the database.
        /// </summary>
        /// <param name="stringDbType">Database type as a string.</param>
        public abstract DataTypes GetType(string stringDbType);

        /// <summary>
        /// Returns the name of the database data type.
        /// </summary>
        public abstract string GetDbTypeName(object dbType);

        /// <summary>
        /// Returns the name of the database data type.
        /// </summary>
        /// <param name="stringDbType">Database type as a string.</param>
        public abstract string GetDbTypeName(string stringDbType);

        /// <summary>
        /// Returns the type name to use.
        /// </summary>
        public abstract string GetDbTypeName(DataTypes type);

        /// <summary>
        /// Returns the maximum length for a type.
        /// Zero means variable length, meaning that there is no limit on the length.
        /// </summary>
        public abstract int GetMaxSize(DataTypes type);
    }
}
