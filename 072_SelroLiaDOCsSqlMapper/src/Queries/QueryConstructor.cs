/*
 * Writes comma-separated field lists into a StringBuilder and wraps them onto indented lines. Five
 * overloads share one layout: list items written as strings, mapped by a function or written by a
 * callback, and dictionary pairs mapped or written the same two ways. Each overload throws
 * ArgumentException on an empty collection and puts ", " between items. When the per-line counter
 * reaches the limit, it adds a line break after that separator.
 */
namespace SelroLia.DOCs.SqlMapper.Queries;

using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Text;
internal static class QueryConstructor
{
    /// <summary>
    /// The limit is checked before each following item. The counter restarts at zero on the item
    /// that opens a new line, so the first line holds four items and each later line holds five.
    /// </summary>
    private const int _maxFieldsInLine = 4;
    /// <summary>
    /// CRLF plus eight spaces, so wrapped items start indented on a new line, while the preceding
    /// ", " stays at the end of the old line.
    /// </summary>
    private const string _lineSplitter = "\r\n        ";

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static void BuildFields(this StringBuilder builder, List<string> fields)
    {
        if(fields.Count == 0)
            throw new ArgumentException("Empty fields");

        // Counts the first item, which is already written. Tracing a to f: b, c and d raise the
        // count to 4, so e gets a line break and a count of 0. The output is "a, b, c, d, " and
        // then a new line starting with e.
        var fieldsInLine = 1;
        builder.Append(fields[0]);

        for(int i = 1; i < fields.Count; i++)
        {
            _ = builder.Append(", ");
            if(fieldsInLine >= _maxFieldsInLine)
            {
                _ = builder.Append(_lineSplitter);
                fieldsInLine = 0;
            }
            else
                ++fieldsInLine;

            _ = builder.Append(fields[i]);
        }
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static void BuildFields<TField>(this StringBuilder builder, List<TField> fields, Func<TField, string> getValue)
    {
        if(fields.Count == 0)
            throw new ArgumentException("Empty fields");

        var fieldsInLine = 1;
        _ = builder.Append(getValue(fields[0]));

        for(int i = 1; i < fields.Count; i++)
        {
            _ = builder.Append(", ");
            if(fieldsInLine >= _maxFieldsInLine)
            {
                _ = builder.Append(_lineSplitter);
                fieldsInLine = 0;
            }
            else
                ++fieldsInLine;

            _ = builder.Append(getValue(fields[i]));
        }
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static void BuildFields<TField>(this StringBuilder builder, List<TField> fields, Action<TField> buildValue)
    {
        if(fields.Count == 0)
            throw new ArgumentException("Empty fields");

        var fieldsInLine = 1;
        // The callback must append the item to this same builder itself, because this method
        // writes only the separators and line breaks between calls.
        buildValue(fields[0]);

        for(int i = 1; i < fields.Count; i++)
        {
            _ = builder.Append(", ");
            if(fieldsInLine >= _maxFieldsInLine)
            {
                _ = builder.Append(_lineSplitter);
                fieldsInLine = 0;
            }
            else
                ++fieldsInLine;

            buildValue(fields[i]);
        }
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static void BuildFields<TKey, TValue>(this StringBuilder builder, Dictionary<TKey, TValue> fields, Func<KeyValuePair<TKey, TValue>, string> getValue)
    {
        if(fields.Count == 0)
            throw new ArgumentException("Empty fields");

        // Starts at zero because the first pair also runs the wrap check and raises the count to
        // 1. This gives the same four-then-five layout as the list overloads.
        var fieldsInLine = 0;
        var needSeparate = false;

        foreach(var pair in fields)
        {
            if(needSeparate)
                _ = builder.Append(", ");
            else
                needSeparate = true;

            if(fieldsInLine >= _maxFieldsInLine)
            {
                _ = builder.Append(_lineSplitter);
                fieldsInLine = 0;
            }
            else
                ++fieldsInLine;

            _ = builder.Append(getValue(pair));
        }
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static void BuildFields<TKey, TValue>(this StringBuilder builder, Dictionary<TKey, TValue> fields, Action<KeyValuePair<TKey, TValue>> buildValue)
    {
        if(fields.Count == 0)
            throw new ArgumentException("Empty fields");

        var fieldsInLine = 0;
        var needSeparate = false;

        foreach(var pair in fields)
        {
            if(needSeparate)
                _ = builder.Append(", ");
            else
                needSeparate = true;

            if(fieldsInLine >= _maxFieldsInLine)
            {
                _ = builder.Append(_lineSplitter);
                fieldsInLine = 0;
            }
            else
                ++fieldsInLine;

            buildValue(pair);
        }
    }
}
