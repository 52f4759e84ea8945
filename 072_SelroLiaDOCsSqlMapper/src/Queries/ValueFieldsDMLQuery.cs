namespace SelroLia.DOCs.SqlMapper.Queries;

using System.Collections.Generic;
using System.Collections.ObjectModel;

using System.Runtime.CompilerServices;

using SelroLia.DOCs.SqlMapper.Databases;

/// <summary>
/// Представляет запрос манипуляции с полями таблицы со значениями
/// </summary>
public abstract class ValueFieldsDMLQuery : TableDMLQuery
{
    /// <summary>
    /// Starts with room for eight fields and grows past that. Fields wraps this same list, so later
    /// additions show through it.
    /// </summary>
    protected readonly List<ValueField> _fields = new(8);

    /// <summary>
    /// Создание нового экземпляра класса
    /// </summary>
    /// <param name="database">База данных</param>
    /// <param name="tableName">Имя таблицы</param>
    /// <param name="alias">Псевдоним</param>
    protected ValueFieldsDMLQuery(Database database, string tableName, string alias) : base(database, tableName, alias)
    {
    }

    /// <summary>
    /// Получить поля
    /// </summary>
    public ReadOnlyCollection<ValueField> Fields => _fields.AsReadOnly();

    /// <summary>
    /// Appends as given, keeping insertion order. A null field or a repeated name is not rejected
    /// here.
    /// </summary>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    internal void AddFieldCore(ValueField field) => _fields.Add(field);
}
