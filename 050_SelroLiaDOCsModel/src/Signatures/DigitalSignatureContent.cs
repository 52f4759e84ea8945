/*
 * Turns a list of signing-parameter strings into the exact byte sequence that a digital signature
 * covers, and converts between that list and its comma-joined stored form. GetData and
 * GetDataAsync first widen a clone of the reference's load settings so that every parsed path,
 * including binary parameters and related objects, is loaded onto the wrapped object. They then
 * resolve each parameter in list order through GetSigningParameterBytes and concatenate the
 * results with no separator. Parameters must be set before either call, and the reference object
 * passed to the constructor supplies all values. Parse reads the stored text and rewrites legacy
 * entries into path form, while ToString joins Parameters back together.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

using SelroLia.DOCs.Common;

namespace SelroLia.DOCs.Model.Signatures
{
    /// <summary>
    /// Holds the reference object whose values are signed; Signature.ValidateDigitalSignature
    /// builds one per verification with the parsed SignedParameters.
    /// </summary>
    public class DigitalSignatureContent
    {
        /// <summary>
        /// Null is rejected here, so later methods dereference the object and its Reference without
        /// further checks.
        /// </summary>
        public DigitalSignatureContent(References.ReferenceObject referenceObject)
        {
            _referenceObject = referenceObject ?? throw new ArgumentNullException(nameof(referenceObject));
        }

        [Obsolete("Use Parameters")]
        public Guid[] ParametersGuids { get; set; }

        /// <summary>
        /// Each entry is either a bracketed path that ReferencePath.TryParse resolves against the
        /// reference's parameter group, or literal text. The order of entries fixes the order of
        /// bytes in GetData, so verification needs the same list in the same order.
        /// </summary>
        public string[] Parameters { get; set; }

        [Obsolete("Not used")]
        public byte[] ReferenceObjectData { get; set; }

        /// <summary>
        /// Returns an empty array when Parameters is null or empty, and no load happens then.
        /// Otherwise the data is loaded once and each parameter's bytes are appended in list order:
        /// entries A and B yielding 3 and 2 bytes give 5 bytes, A's first. A duplicated entry
        /// contributes its bytes twice.
        /// </summary>
        public byte[] GetData()
        {
            if (Parameters.IsNullOrEmpty())
            {
                return Array.Empty<byte>();
            }

            // Must run before the byte loop, because GetSigningParameterBytes reads values with
            // GetObjectValue and expects them to be loaded already.
            LoadSigningParametersData();

            var result = Array.Empty<byte>();
            foreach (var stringValueGuid in Parameters)
            {
                var signingParameterBytes = GetSigningParameterBytes(stringValueGuid);
                result = result.Concat(signingParameterBytes).ToArray();
            }

            return result;
        }

        /// <summary>
        /// Async twin of GetData with the same empty-input rule and byte order; only the loading
        /// step is awaited, and the byte assembly stays synchronous.
        /// </summary>
        public async ValueTask<byte[]> GetDataAsync(CancellationToken token)
        {
            if (Parameters.IsNullOrEmpty())
            {
                return Array.Empty<byte>();
            }

            await LoadSigningParametersDataAsync(token).ConfigureAwait(false);

            var result = Array.Empty<byte>();
            foreach (var stringValueGuid in Parameters)
            {
                var signingParameterBytes = GetSigningParameterBytes(stringValueGuid);
                result = result.Concat(signingParameterBytes).ToArray();
            }

            return result;
        }

        /// <summary>
        /// Builds one load-settings tree covering every parsed parameter path and loads it onto the
        /// reference object in a single RelationTree.Load call.
        /// </summary>
        private void LoadSigningParametersData()
        {
            // Works on a clone so the reference's own settings stay unchanged; binary parameters
            // are switched on so such values can be loaded for signing.
            var loadSettings = _referenceObject.Reference.LoadSettings.Clone();
            loadSettings.LoadBinaryParameters = true;

            foreach (var stringValueGuid in Parameters)
            {
                // Entries that are not paths are literal text and need nothing loaded.
                if (!Search.Path.ReferencePath.TryParse(stringValueGuid, _referenceObject.Reference.ParameterGroup,
                        out var path))
                {
                    continue;
                }

                // Paths the settings already cover are skipped so they are not added twice.
                if (path.ContainsInLoadSettings(loadSettings))
                {
                    continue;
                }

                // Innermost relation built so far for this path; while it is null, items attach to
                // the root settings.
                References.RelationLoadSettings relation = null;
                foreach (var pathItem in path)
                {
                    if (pathItem is Search.Path.GroupPathItem groupPathItem)
                    {
                        // Every group item other than the master group nests a further relation
                        // under the previous one: a path master, G1, G2, P gives
                        // root.AddRelation(G1).AddRelation(G2), with P added to the G2 relation.
                        if (!ReferenceEquals(groupPathItem.Group, loadSettings.MasterGroup))
                        {
                            relation = relation == null
                                ? loadSettings.AddRelation(groupPathItem.Group)
                                : relation.AddRelation(groupPathItem.Group);
                        }
                    }
                    else if (pathItem is Search.Path.ParameterPathItem parameterPathItem)
                    {
                        // A parameter met before any non-master group belongs to the master group
                        // and goes into the root settings.
                        if (relation == null)
                        {
                            loadSettings.Add(parameterPathItem.Parameter);
                        }
                        else
                        {
                            relation.Add(parameterPathItem.Parameter);
                        }
                    }
                }
            }

            References.Links.RelationTree.Load(_referenceObject, loadSettings, true, false);
        }

        /// <summary>
        /// Same construction as LoadSigningParametersData, except that relation creation and the
        /// final load are awaited and observe the token; adding parameters stays synchronous.
        /// </summary>
        private async ValueTask LoadSigningParametersDataAsync(CancellationToken token)
        {
            var loadSettings = _referenceObject.Reference.LoadSettings.Clone();
            loadSettings.LoadBinaryParameters = true;

            foreach (var stringValueGuid in Parameters)
            {
                if (!Search.Path.ReferencePath.TryParse(stringValueGuid, _referenceObject.Reference.ParameterGroup,
                        out var path))
                {
                    continue;
                }

                if (path.ContainsInLoadSettings(loadSettings))
                {
                    continue;
                }

                References.RelationLoadSettings relation = null;
                foreach (var pathItem in path)
                {
                    if (pathItem is Search.Path.GroupPathItem groupPathItem)
                    {
                        if (!ReferenceEquals(groupPathItem.Group, loadSettings.MasterGroup))
                        {
                            relation = relation == null
                                ? await loadSettings.AddRelationAsync(groupPathItem.Group, token).ConfigureAwait(false)
                                : await relation.AddRelationAsync(groupPathItem.Group, token).ConfigureAwait(false);
                        }
                    }
                    else if (pathItem is Search.Path.ParameterPathItem parameterPathItem)
                    {
                        if (relation == null)
                        {
                            loadSettings.Add(parameterPathItem.Parameter);
                        }
                        else
                        {
                            relation.Add(parameterPathItem.Parameter);
                        }
                    }
                }
            }

            await References.Links.RelationTree.LoadAsync(_referenceObject, loadSettings, true, false, token: token)
                .ConfigureAwait(false);
        }

        /// <summary>
        /// Resolves one entry to bytes. An unparseable entry is encoded as literal text. A path
        /// ending in file content yields file signing data. A name or parameter path yields its
        /// values' text in code page 1251. Collections concatenate their elements' bytes in
        /// enumeration order, and elements that cannot supply a value add nothing.
        /// </summary>
        private byte[] GetSigningParameterBytes(string parameter)
        {
            byte[] GetStringValueParameterBytes(string stringValue)
            {
                // The code page is fixed, so signing and verifying must both use it; characters it
                // cannot represent are replaced by the encoding's fallback.
                return Encoding.GetEncoding(1251).GetBytes(stringValue);
            }

            References.ObjectValue objectValue;
            if (Search.Path.ReferencePath.TryParse(parameter, _referenceObject.Reference.ParameterGroup, out var path))
            {
                // The file-content item is stripped so the remaining path resolves to the object
                // or linked objects whose file data is signed.
                if (path.CurrentItem is Search.Path.FileContentPathItem)
                {
                    path.RemoveLast();
                    objectValue = _referenceObject.GetObjectValue(path, false);

                    // A null value reached through a link means nothing is linked, so there are no
                    // bytes. Otherwise the wrapped object's own file data is used when it is a
                    // FileObject, and there are no bytes when it is not.
                    if (objectValue is References.NullObjectValue)
                    {
                        if (path.CurrentItem is Search.Path.LinkPathItem)
                        {
                            return Array.Empty<byte>();
                        }

                        return (_referenceObject as References.Files.FileObject)?.GetSigningReferenceObjectData() ?? Array.Empty<byte>();
                    }

                    // Several linked objects: each FileObject's data is appended in collection
                    // order, and non-file objects add nothing.
                    if (objectValue.IsCollection)
                    {
                        var referenceObjectValues = (References.ObjectValueCollection)objectValue;
                        var result = Array.Empty<byte>();
                        foreach (var referenceObjectValue in referenceObjectValues)
                        {
                            if (referenceObjectValue is References.ReferenceObjectValue refObjectValue)
                            {
                                var objectDataBytes = (refObjectValue.Object as References.Files.FileObject)?.GetSigningReferenceObjectData() ?? Array.Empty<byte>();
                                result = result.Concat(objectDataBytes).ToArray();
                            }
                        }

                        return result;
                    }
                    else
                    {
                        if (objectValue is References.ReferenceObjectValue refObjectValue)
                        {
                            return (refObjectValue.Object as References.Files.FileObject)
                                       ?.GetSigningReferenceObjectData() ?? Array.Empty<byte>();
                        }
                    }

                    return Array.Empty<byte>();
                }
                else if (path.CurrentItem is Search.Path.NamePathItem)
                {
                    objectValue = _referenceObject.GetObjectValue(path, false);
                    if (objectValue is References.NullObjectValue)
                    {
                        return Array.Empty<byte>();
                    }

                    if (objectValue.IsCollection)
                    {
                        var referenceObjectValues = (References.ObjectValueCollection)objectValue;
                        var result = Array.Empty<byte>();
                        foreach (var referenceObjectValue in referenceObjectValues)
                        {
                            if (referenceObjectValue is References.NullObjectValue)
                                continue;
                            var byteValue = GetStringValueParameterBytes(referenceObjectValue.Value.ToString());
                            if (byteValue != null)
                            {
                                result = result.Concat(byteValue).ToArray();
                            }
                        }

                        return result;
                    }
                    else
                    {
                        return GetStringValueParameterBytes(objectValue.Value.ToString());
                    }
                }
                else
                {
                    // Any other path is read as a parameter; values that are not
                    // ParameterObjectValue, or whose Value is null, add nothing.
                    objectValue = _referenceObject.GetObjectValue(path, false);
                    if (objectValue.IsCollection)
                    {
                        var parameterObjectValueCollection = (References.ObjectValueCollection)objectValue;
                        var result = Array.Empty<byte>();
                        foreach (var parameterObjectValue in parameterObjectValueCollection)
                        {
                            if (parameterObjectValue is References.ParameterObjectValue pov && pov.Value != null)
                            {
                                var byteValue = GetStringValueParameterBytes(pov.Value.ToString());
                                if (byteValue != null)
                                {
                                    result = result.Concat(byteValue).ToArray();
                                }
                            }
                        }

                        return result;
                    }
                    else
                    {
                        if (objectValue is References.ParameterObjectValue pov && pov.Value != null)
                        {
                            return GetStringValueParameterBytes(pov.Value.ToString());
                        }
                    }
                }
            }
            else
            {
                // Not a path, so the entry itself is signed as literal text; "abc" gives its three
                // encoded bytes.
                return GetStringValueParameterBytes(parameter);
            }

            return Array.Empty<byte>();
        }

        /// <summary>
        /// Builds a text form of the signed values. Unparseable entries appear verbatim and
        /// parameter values appear in their default text form, all run together without separators.
        /// Unlike GetData it loads nothing first, so it reads whatever the object already holds.
        /// </summary>
        [Obsolete]
        public string GetSigningParametersValuesString()
        {
            if (Parameters.IsNullOrEmpty())
            {
                return string.Empty;
            }

            StringBuilder stringBuilder = new StringBuilder();
            foreach (var stringValueGuid in Parameters)
            {
                if (!Search.Path.ReferencePath.TryParse(stringValueGuid, _referenceObject.Reference.ParameterGroup,
                        out var path))
                {
                    stringBuilder.Append(stringValueGuid);
                    continue;
                }

                var value = _referenceObject.GetObjectValue(path, false);

                if (value.IsCollection)
                {
                    foreach (var objectValue in (References.ObjectValueCollection) value)
                    {
                        if (objectValue is References.ParameterObjectValue pov && pov.Value != null)
                        {
                            stringBuilder.Append(pov.Value);
                        }
                    }
                }
                else
                {
                    if (value is References.ParameterObjectValue pov && pov.Value != null)
                    {
                        stringBuilder.Append(pov.Value);
                    }
                }
            }

            return stringBuilder.ToString();
        }

        /// <summary>
        /// Joins Parameters in order with the separator; a null or empty array gives an empty
        /// string. Parse reads this form back.
        /// </summary>
        public override string ToString()
        {
            if (Parameters == null)
            {
                return string.Empty;
            }

            return string.Join(SigningParametersSeparator, Parameters);
        }

        /// <summary>
        /// Legacy reader: it keeps only GUID items, sets the flag when the ReferenceObjectData
        /// marker appears, and drops anything else. It splits on the separator's first character
        /// only.
        /// </summary>
        [Obsolete("Use Parse(string parametersString)")]
        public static List<Guid> Parse(string parametersString, out bool hasReferenceObjectData)
        {
            hasReferenceObjectData = false;
            if (string.IsNullOrEmpty(parametersString))
            {
                return new List<Guid>();
            }

            var split = parametersString.Split(SigningParametersSeparator[0]);
            if (parametersString.Length == 0)
            {
                return new List<Guid>();
            }

            List<Guid> guids = new List<Guid>();
            foreach (var item in split)
            {
                if (Guid.TryParse(item, out var parameterGuid))
                {
                    guids.Add(parameterGuid);
                }
                else if (item == ReferenceObjectDataString)
                {
                    hasReferenceObjectData = true;
                }
            }
            return guids;
        }

        /// <summary>
        /// Splits on the first character of SigningParametersSeparator and normalises each item,
        /// keeping empty items, so "a,,b" yields three entries with an empty middle one. A GUID
        /// item followed by ReferenceObjectData becomes "[&lt;guid&gt;]" and "[$FileContent]".
        /// </summary>
        public static List<string> Parse(string parametersString)
        {
            if (string.IsNullOrEmpty(parametersString))
            {
                return new List<string>();
            }

            var split = parametersString.Split(SigningParametersSeparator[0]);
            if (split.Length == 0)
            {
                return new List<string>();
            }

            var result = new List<string>();
            foreach (var item in split)
            {
                result.Add(ParseSignatureParameter(item));
            }

            return result;
        }

        private readonly References.ReferenceObject _referenceObject;

        /// <summary>
        /// Parse splits on the first character only, while ToString joins with the whole string;
        /// the two agree while the value is one character long.
        /// </summary>
        public static string SigningParametersSeparator = ",";
        [Obsolete("Not used")]
        public static string ReferenceObjectDataString = "ReferenceObjectData";

        /// <summary>
        /// Rewrites a legacy GUID into bracketed path form, so 0f8fad5b-d9cb-469f-a165-70867728950e
        /// becomes [0f8fad5b-d9cb-469f-a165-70867728950e], and maps the ReferenceObjectData marker
        /// to [$FileContent]. Anything else passes through unchanged, so entries already converted
        /// stay the same when parsed again.
        /// </summary>
        private static string ParseSignatureParameter(string item)
        {
            if (Guid.TryParse(item, out var guid))
            {
                return $"[{guid}]";
            }

            if (item == "ReferenceObjectData")
            {
                return "[$FileContent]";
            }

            return item;
        }
    }
}
