/*
 * A disposable, named tree of settings: child nodes are created, fetched, listed and deleted by
 * key, and typed values are read with a fallback default.
 */
using System;
using System.Collections.Generic;

namespace SelroLia.DOCs.Common.Configuration
{
    public interface IConfiguration : IDisposable
    {
        String Name { get; }

        IConfiguration CreateNode(String key);
        IConfiguration GetNode(String key);
        IEnumerable<IConfiguration> GetNodes();
        void DeleteNode(String key);

        T GetValue<T>(String key, T defaultValue = default);
        void SetValue<T>(String key, T value);
        void DeleteValue(String key);
    }
}
