/*
 * Wraps the file-link settings stored for one parameter group on a class object, loading them
 * lazily and writing or clearing them through that class object. The group and class come either
 * from the values fixed by the second constructor, or, when those fields are null, from the owner
 * given to the first constructor, read again on every access. Data loads on first read through
 * Reload. Save writes only after a load or an assignment, and Remove clears the stored settings
 * and resets the loaded flag so the next read reloads.
 */
using JetBrains.Annotations;

using System;

using SelroLia.DOCs.Model.Classes;
using SelroLia.DOCs.Model.Structure;

namespace SelroLia.DOCs.Model.References.Files
{
    public class FileLinkAdditionalSettings
    {
        public FileLinkAdditionalSettings([NotNull] ILinkAdditionalSettingsOwner owner)
        {
            if (owner == null)
            {
                throw new ArgumentNullException(nameof(owner));
            }

            _owner = owner;
        }

        /// <summary>
        /// Checks the group and class at once and throws on a mismatch, whereas the owner-based
        /// constructor is only checked when IsValid is read.
        /// </summary>
        public FileLinkAdditionalSettings(ParameterGroup linkGroup, ClassObject linkClass)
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

        private ILinkAdditionalSettingsOwner _owner;
        private ParameterGroup _linkGroup;
        private ClassObject _linkClass;

        private FileLinkAdditionalSettingsData _data;
        public FileLinkAdditionalSettingsData Data
        {
            get
            {
                // An invalid link yields null rather than an exception, so callers must handle a
                // missing settings object.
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
            set
            {
                // Marking the value as loaded stops a later read from calling Reload and
                // overwriting what was assigned, including an assigned null.
                IsLoaded = true;
                _data = value;
            }
        }

        public bool IsLoaded { get; private set; }

        public void Reload()
        {
            if (LinkClass == null || LinkGroup == null)
            {
                _data = null;
            }
            else
            {
                _data = LinkClass.GetGroupSettings<FileLinkAdditionalSettingsData>(FileLinkAdditionalSettingsData.Id, LinkGroup);
            }

            IsLoaded = true;
        }

        public bool Save()
        {
            if (!IsValid)
            {
                return false;
            }

            if (!IsLoaded)
            {
                // Nothing was read or assigned, so nothing can have changed and there is nothing
                // to write.
                return true;
            }
            
            var success = LinkClass.SetGroupSettings(FileLinkAdditionalSettingsData.Id, LinkGroup, Data);
            // After null is saved successfully, the flag is cleared so the next read of Data
            // reloads from the class instead of returning the cached null.
            if (success && _data == null)
            {
                IsLoaded = false;
            }

            return success;
        }

        public bool Remove()
        {
            if (!IsValid)
            {
                return false;
            }
            
            var success = LinkClass.ClearGroupSettings(FileLinkAdditionalSettingsData.Id, LinkGroup);

            if (success)
            {
                _data = null;
                IsLoaded = false;
            }

            return success;
        }

        public bool IsValid
        {
            get => IsValidLinkClass(LinkGroup, LinkClass);
        }

        public ParameterGroup LinkGroup
        {
            // The owner is asked each time, so changes to the owner's group are seen without
            // rebuilding this object.
            get => _linkGroup ?? _owner.ParameterGroup;
        }

        public ClassObject LinkClass
        {
            get => _linkClass ?? _owner.ClassOfGroup;
        }

        private static bool IsValidLink(ParameterGroup link)
            => link != null && link.SlaveGroup != null && link.SlaveGroup.Guid == Common.SystemParameterGroups.Files;

        private static bool IsValidLinkClass(ParameterGroup link, ClassObject linkClass)
            => IsValidLink(link) && linkClass != null && linkClass.ParameterGroups.Contains(link);
    }
}
