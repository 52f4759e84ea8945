namespace SelroLia.DOCs.SqlMapper.Queries;

using System;

using SelroLia.DOCs.SqlMapper.Databases;

/// <summary>
/// Представляет поле идентификатора
/// </summary>
public abstract class IdentityField
{
    /// <summary>
    /// Создание нового экземпляра класса
    /// </summary>
    /// <param name="database">База данных</param>
    /// <param name="name">Имя</param>
    /// <param name="sequenceName">Имя генератора значений последовательности</param>
    /// <param name="type">Тип значения поля</param>
    /// <param name="increment">Приращение</param>
    /// <param name="minValue">Минимальное значиние</param>
    /// <param name="maxValue">Максимальное значение</param>
    protected IdentityField(Database database, string name, string sequenceName, DataTypes type, long increment, long minValue, long maxValue)
    {
        // Database and a non-blank Name are required. SequenceName may be null or empty.
        Database = database ?? throw new ArgumentNullException(nameof(database));
        Name = string.IsNullOrWhiteSpace(name) ? throw new ArgumentNullException(nameof(name)) : name;
        SequenceName = sequenceName;
        Type = type;
        // Increment, MinValue and MaxValue are stored as given, with no check between them.
        // MinValue above MaxValue or a zero Increment is accepted here.
        Increment = increment;
        MinValue = minValue;
        MaxValue = maxValue;
    }

    /// <summary>
    /// Получить базу данных
    /// </summary>
    public Database Database { get; }

    /// <summary>
    /// Получить имя
    /// </summary>
    public string Name { get; }

    /// <summary>
    /// Получить имя генератора значений последовательности
    /// </summary>
    public string SequenceName { get; }

    /// <summary>
    /// Получить тип значения поля
    /// </summary>
    public DataTypes Type { get; }

    /// <summary>
    /// Получить приращение
    /// </summary>
    public long Increment { get; }

    /// <summary>
    /// Получить минимальное значиние
    /// </summary>
    public long MinValue { get; }

    /// <summary>
    /// Получить максимальное значение
    /// </summary>
    public long MaxValue { get; }

    /// <summary>
    /// Subclasses write the field's definition. The stored Type, sequence and range values are
    /// available to them for this.
    /// </summary>
    internal abstract void BuildSql(System.Text.StringBuilder builder);

    /// <summary>
    /// Получить имя поля идентификатора
    /// </summary>
    public override string ToString() => Name;
}
