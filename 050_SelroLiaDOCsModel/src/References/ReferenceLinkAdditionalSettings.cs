/*
 * Caches a settings object kept on a parameter group under a class id, loading it on first read
 * and writing or clearing it on request. Group and class are either fixed and checked at
 * construction, or read from the owner each time they are used. Save writes only after a load or
 * assignment, and Remove resets the cache so the next read reloads.
 */
using System;

using SelroLia.DOCs.Model.References.Files;

namespace SelroLia.DOCs.Model.References
{
    /// <summary>
    /// Предоставляет доступ к дополнительным параметрам ссылочной группы
    /// </summary>
    public class ReferenceLinkAdditionalSettings
    {
        /// <summary>
        /// Set only by the owner constructor; LinkGroup and LinkClass fall back to it when the
        /// fixed fields are null.
        /// </summary>
        private ILinkAdditionalSettingsOwner _owner;
        private Structure.ParameterGroup _linkGroup;
        private Classes.ClassObject _linkClass;

        private ReferenceLinkAdditionalSettingsData _data;

        public ReferenceLinkAdditionalSettings(ILinkAdditionalSettingsOwner owner)
        {
            _owner = owner ?? throw new ArgumentNullException(nameof(owner));
        }

        /// <summary>
        /// Throws on a bad group or class; Create runs the same checks and returns null instead.
        /// </summary>
        public ReferenceLinkAdditionalSettings(Structure.ParameterGroup linkGroup, Classes.ClassObject linkClass)
        {
            if (!IsValidLink(linkGroup))
            {
                throw new InvalidOperationException("Invalid link!");
            }

            if (!IsValidLinkClass(linkGroup, linkClass))
            {
                throw new InvalidOperationException("Invalid link Class!");
            }

            _linkGroup = linkGroup;
            _linkClass = linkClass;
        }
        
        public ReferenceLinkAdditionalSettingsData Data
        {
            get
            {
                if (!IsValid)
                {
                    return null;
                }

                if (!IsLoaded)
                {
                    Reload();
                }

                return _data;
            }
            // Marking the data as loaded stops a later read from replacing the assigned value with
            // stored settings.
            set
            {
                IsLoaded = true;
                
                _data = value;
            }
        }
        
        public static ReferenceLinkAdditionalSettings Create(Structure.ParameterGroup linkGroup, Classes.ClassObject linkClass)
        {
            return !IsValidLink(linkGroup) || !IsValidLinkClass(linkGroup, linkClass) ? null : new ReferenceLinkAdditionalSettings(linkGroup, linkClass);
        }

        public void Reload()
        {
            // With no link group the stored settings are not read and the data becomes null; a null
            // class reads the settings stored under class id 0.
            if (LinkGroup is null)
            {
                _data = null;
            }
            else
            {
                _data = LinkGroup.GetGroupSettings<ReferenceLinkAdditionalSettingsData>(ReferenceLinkAdditionalSettingsData.Id, LinkClass?.Id ?? 0);
            }

            IsLoaded = true;
        }

        public bool Save()
        {
            if (!IsValid)
            {
                return false;
            }

            // Nothing was read or assigned, so there is nothing to write and this counts as
            // success.
            if (!IsLoaded)
            {
                return true;
            }

            // Data is read here when the settings are valid and loaded, so it returns the cached
            // value without reloading.
            var result = LinkGroup.SetGroupSettings(ReferenceLinkAdditionalSettingsData.Id, LinkClass?.Id ?? 0, Data);

            // After null is saved, the next read fetches whatever the group now stores.
            if (result && _data is null)
            {
                IsLoaded = false;
            }
            
            return result;
        }

        public bool Remove()
        {
	        if (!IsValid)
	        {
	            return false;
	        }
	        
	        var result = LinkGroup.ClearGroupSettings(ReferenceLinkAdditionalSettingsData.Id, LinkClass?.Id ?? 0);
            
            if (result)
            {
                _data = null;
                IsLoaded = false;
            }
            
            return result;
        }

        public bool IsValid => IsValidLinkClass(LinkGroup, LinkClass);

        private static bool IsValidLink(Structure.ParameterGroup link)
        {
            return link is { SlaveGroup: not null };
        }

        private static bool IsValidLinkClass(Structure.ParameterGroup link, Classes.ClassObject linkClass)
        {
            // A null class is accepted and maps to class id 0 in every read and write.
            return IsValidLink(link) && (linkClass is null || linkClass.ParameterGroups.Contains(link));
        }

        public bool IsLoaded { get; private set; }

        /// <summary>
        /// A group fixed at construction takes precedence over the owner's group.
        /// </summary>
        public Structure.ParameterGroup LinkGroup => _linkGroup ?? _owner?.ParameterGroup;
        
        public Classes.ClassObject LinkClass => _linkClass ?? _owner?.ClassOfGroup;
    }
}
