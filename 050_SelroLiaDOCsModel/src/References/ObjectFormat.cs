/*
 * Holds the display format of a reference or one-to-many group as a list of per-parameter entries,
 * built from an ObjectFormatInfo that is either passed in or deserialized from XML through the
 * master group's connection. Each ObjectParameterFormat resolves its optional to-one link and its
 * parameter when it is constructed, and builds a ReferencePath only when first asked. FillSettings
 * and FillSettingsAsync collect the override formats of the master group and of every class in its
 * class tree. They then register the referenced parameter ids in the load settings, under a
 * relation when a parameter is reached through a link.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using SelroLia.DOCs.Data;
using SelroLia.DOCs.Model.Classes;
using SelroLia.DOCs.Model.Configuration;
using SelroLia.DOCs.Model.Search.Path;
using SelroLia.DOCs.Model.Structure;
using ParameterGroup = SelroLia.DOCs.Model.Structure.ParameterGroup;
using ParameterInfo = SelroLia.DOCs.Model.Structure.ParameterInfo;

namespace SelroLia.DOCs.Model.References
{
    /// <summary>
    /// The list holds one entry per item of Source, and it is empty when Source is null or has no
    /// items.
    /// </summary>
    public class ObjectFormat : List<ObjectParameterFormat>
    {
        internal ObjectFormat(ParameterGroup masterGroup, ObjectFormatInfo source)
        {
            _masterGroup = masterGroup;
            _source = source;

            if (Source != null && Source.Count > 0)
            {
                // Each entry receives this object so that its Initialize can reach MasterGroup
                // while the list is still being filled.
                AddRange(Source.Select(o => new ObjectParameterFormat(this, o)));
            }
        }

        /// <summary>
        /// DeserializeData reads MasterGroup.Connection, so _masterGroup has to be assigned before
        /// _source is deserialized.
        /// </summary>
        internal ObjectFormat(ParameterGroup masterGroup, string source)
        {
            _masterGroup = masterGroup;
            _source = DeserializeData(source);

            if (Source != null && Source.Count > 0)
            {
                AddRange(Source.Select(o => new ObjectParameterFormat(this, o)));
            }
        }

        private readonly ParameterGroup _masterGroup;
        private readonly ObjectFormatInfo _source;

        internal ObjectFormatInfo Source => _source;

        public ParameterGroup MasterGroup => _masterGroup;

        public ObjectFormatType Type => (ObjectFormatType)Source.Type;

        public string Format => Source.Format;

        internal string SerializeData()
        {
            // Global formats and a missing source both serialize to an empty string, and
            // DeserializeData turns a blank string back into a null Source, so a Global format
            // does not survive a round trip.
            if (Source == null || Source.Type == SelroLia.DOCs.Data.ObjectFormatType.Global)
            {
                return string.Empty;
            }

            return XmlSerializerManager.Serialize(Source, MasterGroup.Connection, true, true);
        }

        internal ObjectFormatInfo DeserializeData(string source)
        {
            if (string.IsNullOrWhiteSpace(source))
            {
                return null;
            }

            return XmlSerializerManager.Deserialize<ObjectFormatInfo>(source, MasterGroup.Connection, true);
        }

        public static void FillSettings(LoadSettings loadSettings, bool loadLinks)
        {
            if (loadSettings == null)
            {
                return;
            }

            var masterGroup = loadSettings.MasterGroup;

            // Only reference groups and one-to-many table groups go on; any other group leaves the
            // settings untouched.
            if (masterGroup == null || (!masterGroup.IsReference && !masterGroup.IsTableOneToMany))
            {
                return;
            }

            // The master group's own format comes first and each class's format follows; null
            // formats are filtered out in the next step.
            var objectFormats = new List<ObjectFormat> { masterGroup.ObjectFormat };

            var classTree = masterGroup.Classes;
            if (classTree != null)
            {
                objectFormats.AddRange(classTree.AllClasses.Select(cl => cl.ObjectFormat));
            }

            var overrideParameters = objectFormats
                .Where(o => o != null && o.Source != null && o.Type == ObjectFormatType.Override)
                .SelectMany(o => o);

            // When loadLinks is false, entries reached through a link are dropped, so only the
            // master group's own parameters are loaded.
            var parameters = (loadLinks ? overrideParameters : overrideParameters.Where(p => p.Link == null)).ToArray();

            if (parameters.Length == 0)
            {
                return;
            }

            // Unlinked entries share key 0. For example, two entries through link 7 and one
            // without a link form two groups: key 0 adds its ids directly to loadSettings, and key
            // 7 adds its ids to the settings returned by AddRelation(7).
            foreach (var values in parameters.GroupBy(o => o.Link != null ? o.Link.Id : 0))
            {
                var settings = loadSettings;

                if (values.Key != 0)
                {
                    settings = loadSettings.AddRelation(values.Key);
                    // When no relation settings come back, that group's parameters are skipped
                    // rather than added to the master settings.
                    if (settings == null)
                    {
                        continue;
                    }
                }

                // Entries whose parameter did not resolve are skipped, and an id used by several
                // formats is added only once per group.
                foreach (var parameterId in values.Select(g => g.Parameter).Where(p => p != null).Select(p => p.Id).Distinct())
                {
                    settings.Add(parameterId);
                }
            }
        }

        /// <summary>
        /// Works the same way as FillSettings, except that the class tree is fetched through
        /// GetClassesAsync with the token.
        /// </summary>
        public static async ValueTask FillSettingsAsync(LoadSettings loadSettings, bool loadLinks, CancellationToken token)
        {
            if (loadSettings == null)
            {
                return;
            }

            var masterGroup = loadSettings.MasterGroup;
            if (masterGroup == null || (!masterGroup.IsReference && !masterGroup.IsTableOneToMany))
            {
                return;
            }

            var objectFormats = new List<ObjectFormat> { masterGroup.ObjectFormat };
            var classTree = await masterGroup.GetClassesAsync(token).ConfigureAwait(false);
            if (classTree != null)
            {
                objectFormats.AddRange(classTree.AllClasses.Select(cl => cl.ObjectFormat));
            }

            var overrideParameters = objectFormats
                .Where(o => o != null && o.Source != null && o.Type == ObjectFormatType.Override)
                .SelectMany(o => o);

            var parameters = (loadLinks ? overrideParameters : overrideParameters.Where(p => p.Link == null)).ToArray();

            if (parameters.Length == 0)
            {
                return;
            }

            foreach (var values in parameters.GroupBy(o => o.Link != null ? o.Link.Id : 0))
            {
                var settings = loadSettings;

                if (values.Key != 0)
                {
                    settings = loadSettings.AddRelation(values.Key);
                    if (settings == null)
                    {
                        continue;
                    }
                }

                foreach (var parameterId in values.Select(g => g.Parameter).Where(p => p != null).Select(p => p.Id).Distinct())
                {
                    settings.Add(parameterId);
                }
            }
        }
    }

    /// <summary>
    /// The link and the parameter are resolved once in the constructor and do not change
    /// afterwards.
    /// </summary>
    public class ObjectParameterFormat
    {
        private readonly ObjectFormat _objectFormat;
        private readonly ObjectParameterFormatInfo _source;

        private ParameterGroup _link;
        private ParameterInfo _parameter;
        private ReferencePath _path;

        internal ObjectParameterFormat(ObjectFormat objectFormat, ObjectParameterFormatInfo source)
        {
            _source = source;
            _objectFormat = objectFormat;

            Initialize();
        }

        internal ObjectParameterFormatInfo Source => _source;

        internal ObjectFormat ObjectFormat => _objectFormat;

        private void Initialize()
        {
            // A link is kept only if LinkId parses as a Guid, is found among the master group's
            // relations, is a to-one link and has a slave group; otherwise it stays null.
            if (!string.IsNullOrEmpty(Source.LinkId) && Guid.TryParse(Source.LinkId, out var linkId))
            {
                _link = ObjectFormat.MasterGroup.GetRelations().Find(linkId);
                if (_link != null)
                {
                    if (!_link.IsLinkToOne || _link.SlaveGroup == null)
                    {
                        _link = null;
                    }
                }
            }

            if (!string.IsNullOrEmpty(Source.ParameterId) && Guid.TryParse(Source.ParameterId, out Guid id))
            {
                // An empty LinkId means the parameter belongs to the master group itself. A LinkId
                // that is set but failed to resolve leaves the parameter null, even when
                // ParameterId is valid.
                if (string.IsNullOrEmpty(Source.LinkId))
                {
                    _parameter = ((GuidDomainObjectCollection<ParameterInfo>)ObjectFormat.MasterGroup.OneToOneParameters).Find(id);
                }
                else if (_link != null)
                {
                    _parameter = ((GuidDomainObjectCollection<ParameterInfo>)_link.SlaveGroup.OneToOneParameters).Find(id);
                }
            }
        }

        public ParameterGroup Link => _link;

        public ParameterInfo Parameter => _parameter;

        public ReferencePath Path
        {
            get
            {
                // The path is built on first access and cached. When neither link nor parameter
                // resolved, it stays null and every later call returns null.
                if (_path == null)
                {
                    if (Link != null || Parameter != null)
                    {
                        // The path starts at the master group, goes through the link's group when
                        // there is one, and ends at the parameter.
                        _path = new ReferencePath(ObjectFormat.MasterGroup);

                        if (Link != null)
                        {
                            _path.AddGroup(Link);
                        }

                        if (Parameter != null)
                        {
                            _path.AddParameter(Parameter);
                        }
                    }
                }

                return _path;
            }
        }

        public string Format => Source.Format;
    }
}
