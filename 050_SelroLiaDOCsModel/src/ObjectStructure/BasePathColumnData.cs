/*
 * Handles paths for column data that store either a ReferencePath or some other path object.
 * ReferencePath values are processed directly, and every other kind goes through six static
 * delegates installed by SetPathFuncs. Serialize, GetMasterGroup and GetOutputGroup try the
 * ReferencePath route first and fall back to the matching delegate, giving null when it is not
 * installed. Because the delegates are static, one SetPathFuncs call affects every instance, and
 * it must happen before any other path kind can be serialized or parsed.
 */
using System;

using SelroLia.DOCs.Model.Search;
using SelroLia.DOCs.Model.Search.Path;
using SelroLia.DOCs.Model.Structure;

namespace SelroLia.DOCs.Model.ObjectStructure
{
    /// <summary>
    /// A base class for Macro column, Parameter column and Dynamic column.
    /// </summary>
    public abstract class BasePathColumnData : BaseColumnData
    {
        /// <summary>
        /// These delegates are shared by all instances and stay null until SetPathFuncs assigns
        /// them.
        /// </summary>
        protected static System.Func<string, ServerConnection, object> _deserializeFunc;
        protected static System.Func<ReferencePath, object> _convertFunc;
        protected static System.Func<object, string> _serializeFunc;
        protected static System.Func<object, ParameterGroup> _masterGroupGetterFunc;
        protected static System.Func<object, ParameterGroup> _outputGroupGetter;
        protected static System.Func<object, Filter, object> _filterAdder;

        /// <summary>
        /// Replaces all six delegates in one call, so a later call overwrites every earlier one.
        /// Passing null for any of them turns off that fallback.
        /// </summary>
        public static void SetPathFuncs(Func<string, ServerConnection, object> deserialize, Func<ReferencePath, object> convert, Func<object, string> serialize, Func<object, ParameterGroup> masterGroupGetterFunc, Func<object, ParameterGroup> outputGroupGetter, Func<object, Filter, object> filterAdder)
        {
            _deserializeFunc = deserialize;
            _convertFunc = convert;
            _serializeFunc = serialize;
            _masterGroupGetterFunc = masterGroupGetterFunc;
            _outputGroupGetter = outputGroupGetter;
            _filterAdder = filterAdder;
        }

        protected string Serialize(object path)
        {
            if (path == null)
            {
                return null;
            }
            if (path is ReferencePath referencePath)
            {
                // A ReferencePath is written in Guid serialization mode, with false as the second
                // argument.
                return referencePath.Serialize(Model.Configuration.ObjectSerializationMode.Guid, false);
            }
            // A non-ReferencePath object with no serializer installed yields null, the same result
            // as a null path.
            if (_serializeFunc != null)
            {
                return _serializeFunc(path);
            }
            return null;
        }

        /// <summary>
        /// Tries three sources in order: parsing s as a ReferencePath relative to masterGroup, then
        /// additionalGetter, then the universal deserializer when allowUniDeser is set. A
        /// ReferencePath found by either of the first two is passed through _convertFunc and
        /// _filterAdder when they are installed, and is returned unchanged otherwise. If nothing
        /// succeeds, the result is null.
        /// </summary>
        protected object Deserialize(string s, ParameterGroup masterGroup, bool allowUniDeser, Func<ReferencePath> additionalGetter = null, Filter filter = null)
        {
            ReferencePath path = null;
            // A null masterGroup skips parsing entirely, and a failed parse resets path to null.
            if (masterGroup == null || !ReferencePath.TryParse(s, masterGroup, out path))
            {
                path = null;
            }

            // This reads Owner.ParameterGroup, so Owner must be set before Deserialize is called.
            // additionalGetter is consulted only when that group exists.
            if (path == null && Owner.ParameterGroup != null)
            {
                path = additionalGetter?.Invoke();
            }

            if (path == null && _deserializeFunc != null && allowUniDeser)
            {
                // The universal deserializer takes the connection from Owner.Owner, so both levels
                // of ownership must be set. Its result is returned as is, without conversion or
                // filter.
                return _deserializeFunc(s, Owner.Owner.Connection);
            }
            if (path != null && _convertFunc != null)
            {
                object result = _convertFunc(path);
                if (filter != null && _filterAdder != null)
                {
                    result = _filterAdder(result, filter);
                }
                return result;
            }
            return path;
        }

        protected ParameterGroup GetMasterGroup(object path)
        {
            if (path is ReferencePath referencePath)
            {
                return referencePath.MasterGroup;
            }
            // A non-ReferencePath path depends on the installed delegate and yields null when none
            // is installed.
            return _masterGroupGetterFunc?.Invoke(path);
        }

        protected ParameterGroup GetOutputGroup(object path)
        {
            if (path is ReferencePath referencePath)
            {
                return referencePath.GetOutputGroup();
            }
            return _outputGroupGetter?.Invoke(path);
        }
    }
}
