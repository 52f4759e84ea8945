/*
 * AccessInfo holds one access-rights entry: an owner, a rights group, a parameter link, where the
 * entry came from, its direction, command and access type, optional validity dates, and
 * added/modified flags. Copies go through Assign, which the copy constructor calls and Clone
 * reaches by reflection. A primary key can be generated lazily as a negative number from a counter
 * shared by all instances. CanBeEditable decides whether an editor of a given access type may
 * change the entry, and MustResetPrimaryKey builds on that decision. Equals and GetHashCode
 * compare entries by key or by content.
 */
using System;
using SelroLia.DOCs.Common;
using SelroLia.DOCs.Model.References.Users;
using SelroLia.DOCs.Model.Structure;
using System.Diagnostics;

namespace SelroLia.DOCs.Model.Access
{
    [DebuggerDisplay("[{PrimaryKey}] AcT:{AccessTypeID} Own:{Owner} Acc:{Access.Name} Link:{Link} Add:{IsAdded} Mod:{IsModified} Edit:{Editable} Inh:{InheritedFrom} Dir:{AccessDirection}")]
    public class AccessInfo : ICloneable
    {
        #region Конструкторы

        /// <summary>
        /// Конструктор
        /// </summary>
        /// <param name="owner"></param>
        /// <param name="access"></param>
        /// <param name="link"></param>
        /// <param name="inheritedFrom"></param>
        /// <param name="xAccessObjectID">Объект сценария</param>
        /// <param name="xReferenceID">Объект прав (Список Доступ к объекту)</param>
        /// <param name="accessDirection"></param>
        /// <param name="accessTypeID"></param>
        /// <param name="commandType"></param>
        public AccessInfo(UserReferenceObject owner, AccessGroup access, ParameterGroup link, AccessInheritedFrom inheritedFrom = AccessInheritedFrom.Own, int xAccessObjectID = 0, int xReferenceID = 0, AccessDirection accessDirection = AccessDirection.Default, AccessCommandType commandType = AccessCommandType.All, AccessTypeID accessTypeID = default(AccessTypeID), DateTime? startDate = null, DateTime? endDate = null, int primaryKey = 0, bool autoGeneratePK = false, bool editable = false)
        {
            this.Owner = owner;
            this.Access = access;
            this.Link = link;
            this.StageID = 0;
            // A newly built entry is marked as added; Clear and a copy from a non-AccessInfo
            // source leave IsAdded false instead.
            this.IsAdded = true;
            this.IsModified = false;
            this.InheritedFrom = inheritedFrom;
            this.xAccessObjectID = xAccessObjectID;
            this.xReferenceID = xReferenceID;
            this.AccessDirection = accessDirection;
            this.CommandType = commandType;
            this.AccessTypeID = accessTypeID;
            this.StartDate = startDate;
            this.EndDate = endDate;
            this.PrimaryKey = primaryKey;
            this.Editable = editable;
            // PrimaryKey is assigned before this flag, so a non-zero primaryKey means the getter
            // never generates a key, even with autoGeneratePK true.
            this.AutoGeneratePK = autoGeneratePK;
        }

        /// <summary>
        /// Конструктор копирования
        /// </summary>
        /// <param name="source"></param>
        public AccessInfo(Object source)
        {
            // Assign clears first, so passing anything that is not an AccessInfo yields an entry
            // with every field reset.
            this.Assign(source);
        }
        #endregion

        #region Свойства
        public bool Editable { get; internal set; }
        public UserReferenceObject Owner { get; internal set; }
        public AccessGroup Access { get; internal set; }
        public ParameterGroup Link { get; internal set; }
        public int StageID { get; internal set; }
        public bool IsAdded { get; internal set; }
        public bool IsModified { get; internal set; }
        public AccessInheritedFrom InheritedFrom { get; set; }
        public AccessDirection AccessDirection { get; set; }
        public DateTime? StartDate { get; internal set; }
        public DateTime? EndDate { get; internal set; }
        public int xAccessObjectID { get; internal set; } // Идентификатор объекта сценариия
        public int xReferenceID { get; internal set; } // Идентификатор сущности прав
        public AccessCommandType CommandType { get; set; }
        public AccessTypeID AccessTypeID { get; set; }

        /// <summary>
        /// Shared by every instance and only ever decremented, so generated keys run -1, -2, -3 and
        /// so on and stay away from 0, which means no key.
        /// </summary>
        private static int _genID = 0;

        /// <summary>
        /// При обращении к PrimaryKey впервые, генерируется новый PrimaryKey
        /// </summary>
        public bool AutoGeneratePK { get; set; }

        private int _primaryKey = 0;

        public Int32 PrimaryKey
        {
            get
            {
                // Generation happens on the first read, not at construction. The flag is then
                // cleared, so later reads return the same value. For example, the first two
                // entries read in a process get -1 and -2.
                if (_primaryKey == 0 && this.AutoGeneratePK)
                {
                    _primaryKey = System.Threading.Interlocked.Decrement(ref _genID);
                    this.AutoGeneratePK = false;
                }
                return _primaryKey;
            }
            // The setter leaves AutoGeneratePK alone: setting 0 while the flag is still true makes
            // the next read generate a fresh key.
            set { _primaryKey = value; }
        }
        #endregion

        #region Методы
        /// <summary>
        /// Очистить 
        /// </summary>
        public void Clear()
        {
            this.Owner = null;
            this.Access = null;
            this.Link = null;
            this.StageID = 0;
            this.IsAdded = false;
            this.IsModified = false;
            this.InheritedFrom = AccessInheritedFrom.Own;
            this.xAccessObjectID = 0;
            this.xReferenceID = 0;
            this.AccessDirection = AccessDirection.Default;
            this.CommandType = AccessCommandType.All;
            this.AccessTypeID = default(AccessTypeID);
            this.PrimaryKey = 0;
            this.AutoGeneratePK = false;
            this.Editable = false;
            this.StartDate = null;
            this.EndDate = null;
        }

        /// <summary>
        /// Присвоить атрибуты из другого объекта
        /// </summary>
        /// <param name="source"></param>
        public void Assign(Object source)
        {
            // Without this guard, Clear would wipe the source, because it is this object, before
            // anything was copied.
            if (this == source)
                return;

            this.Clear();

            AccessInfo sourceObjectInfo = source as AccessInfo;
            if (sourceObjectInfo == null)
                return;

            this.Owner = sourceObjectInfo.Owner;
            this.Access = sourceObjectInfo.Access;
            this.Link = sourceObjectInfo.Link;
            this.StageID = sourceObjectInfo.StageID;
            this.IsAdded = sourceObjectInfo.IsAdded;
            this.IsModified = sourceObjectInfo.IsModified;
            this.InheritedFrom = sourceObjectInfo.InheritedFrom;
            this.xAccessObjectID = sourceObjectInfo.xAccessObjectID;
            this.xReferenceID = sourceObjectInfo.xReferenceID;
            this.AccessDirection = sourceObjectInfo.AccessDirection;
            this.CommandType = sourceObjectInfo.CommandType;
            this.AccessTypeID = sourceObjectInfo.AccessTypeID;
            // Reading the source's PrimaryKey can generate its key and clear its flag. Because
            // AutoGeneratePK is copied afterwards, both objects end up with the same key and a
            // false flag.
            this.PrimaryKey = sourceObjectInfo.PrimaryKey;
            this.AutoGeneratePK = sourceObjectInfo.AutoGeneratePK;
            this.Editable = sourceObjectInfo.Editable;
            this.StartDate = sourceObjectInfo.StartDate;
            this.EndDate = sourceObjectInfo.EndDate;
        }

        public Object Clone()
        {
            // The runtime type is used, so a derived class needs a constructor that accepts this
            // instance, as the Object constructor here does.
            return Activator.CreateInstance(this.GetType(), this);
        }
        public void ResetAccessGroupKey()
        {
            if (Access == null) return;
            // The current group is replaced with a newly constructed AccessGroup built from it, so
            // this entry stops sharing the previous instance.
            this.Access = new AccessGroup(this.Access);
        }

        public bool CanBeEditable(AccessTypeID editorTypeID, bool isInherited, bool isStageEditor)
        {
            // Entries from parent objects, automatic inheritance, a subject field or a stage are
            // never editable. InheritedParameter and StageRoles entries pass this check only when
            // isInherited is true.
            if (InheritedFrom == AccessInheritedFrom.ParentObjects || // Нельзя менять наследованные права
                InheritedFrom == AccessInheritedFrom.AutomaticInheritance ||
                InheritedFrom == AccessInheritedFrom.SubjectField ||
                InheritedFrom == AccessInheritedFrom.Stage ||
                (InheritedFrom == AccessInheritedFrom.InheritedParameter && !isInherited) ||
                (InheritedFrom == AccessInheritedFrom.StageRoles && !isInherited))
            {
                return false;
            }

            // The rules below are checked in order and the first match decides. Each rule pairs
            // the entry's command type and access type with the editor's type.
            if (this.CommandType == AccessCommandType.Reference && this.AccessTypeID == AccessTypeID.System && this.AccessTypeID == editorTypeID)
            {
                return true;
            }

            if (this.CommandType == AccessCommandType.All && this.AccessTypeID == AccessTypeID.Reference && this.AccessTypeID == editorTypeID)
            {
                return true;
            }

            // Owner entries with the All command may be edited from a Reference editor, although
            // their own type differs.
            if (this.CommandType == AccessCommandType.All && this.AccessTypeID == AccessTypeID.Owner && editorTypeID == AccessTypeID.Reference)
            {
                return true;
            }

            if (this.CommandType == AccessCommandType.Object && this.AccessTypeID == AccessTypeID.Reference &&
                (editorTypeID == AccessTypeID.Reference || editorTypeID == AccessTypeID.Object))
            {
                // InheritedParameter and StageRoles entries can reach this point only with
                // isInherited true, yet they are still refused here.
                return (InheritedFrom != AccessInheritedFrom.InheritedParameter) && (InheritedFrom != AccessInheritedFrom.StageRoles);
            }

            // Stage-less object entries of the Object or Owner type are editable by an Object
            // editor.
            if (this.CommandType == AccessCommandType.Object && editorTypeID == AccessTypeID.Object && StageID == 0 &&
                (this.AccessTypeID == editorTypeID || this.AccessTypeID == AccessTypeID.Owner))
            {
                return true;
            }

            // Staged entries need a stage editor. For example, an Object-command Owner entry with
            // StageID 5 fails both this rule and the previous one, so it returns false.
            if (this.CommandType == AccessCommandType.Object && this.AccessTypeID == AccessTypeID.Object && this.StageID != 0 &&
                isStageEditor && this.AccessTypeID == editorTypeID)
            {
                return true;
            }

            return false;
        }

        public bool MustResetPrimaryKey(AccessTypeID editorTypeID, bool inherited, bool isStageEditor)
        {
            // A key is reset only for entries the editor may change at all, and only in the
            // Object-command, Object-editor case below.
            if (!CanBeEditable(editorTypeID, inherited, isStageEditor))
                return false;

            if (this.CommandType == AccessCommandType.Object && editorTypeID == AccessTypeID.Object)
            {
                // Either an inherited edit or a Reference-type entry forces a new key.
                if (inherited || this.AccessTypeID == AccessTypeID.Reference)
                    return true;
                // Owner entries count only when they came from somewhere other than a role or the
                // object itself.
                if (this.AccessTypeID == AccessTypeID.Owner && this.InheritedFrom != AccessInheritedFrom.Role && this.InheritedFrom != AccessInheritedFrom.Own)
                    return true;
                if (this.InheritedFrom == AccessInheritedFrom.InheritedParameter)
                {
                    return inherited;
                }
            }

            return false;
        }
        public override int GetHashCode()
        {
            // PrimaryKey, direction and dates are left out of the hash. Every field that does feed
            // it is compared by both branches of Equals. Bits shifted past 32 are lost; for
            // example, StageID contributes only its two lowest bits after the shift by 30.
            var hashCode = this.AccessTypeID.GetHashCode()
                   ^ (this.CommandType.GetHashCode() << 4)
                   ^ (this.InheritedFrom.GetHashCode() << 8)
                   ^ (this.Owner != null ? this.Owner.GetHashCode() << 12 : 0)
                   ^ (this.Access != null ? this.Access.GetHashCode() << 24 : 0)
                   ^ (this.Link != null ? this.Link.GetHashCode() << 28 : 0)
                   ^ (this.StageID != 0 ? this.StageID.GetHashCode() << 30 : 0)
                   ;

            return hashCode;
        }
        public override bool Equals(object obj)
        {
            AccessInfo a = obj as AccessInfo;
            if (a == null) return false;
            // No operator is defined in this class, so this is a reference comparison that
            // short-circuits identical objects.
            if (this == a) return true;

            // Reading PrimaryKey here can generate a key on either object. Matching non-zero keys
            // with the same identity fields are equal, even when direction or dates differ.
            if (this.PrimaryKey != 0 && this.PrimaryKey == a.PrimaryKey &&
                this.AccessTypeID == a.AccessTypeID && this.CommandType == a.CommandType && this.InheritedFrom == a.InheritedFrom &&
                this.Owner == a.Owner && this.Access == a.Access && this.Link == a.Link && this.StageID == a.StageID)
                return true;

            // This branch ignores PrimaryKey, so two entries with different keys but identical
            // content, including dates and direction, are still equal.
            if (this.InheritedFrom == a.InheritedFrom &&
                this.Access == a.Access &&
                this.Owner == a.Owner &&
                this.Link == a.Link &&
                this.StageID == a.StageID &&
                this.AccessDirection == a.AccessDirection &&
                this.CommandType == a.CommandType &&
                this.AccessTypeID == a.AccessTypeID &&
                this.StartDate == a.StartDate &&
                this.EndDate == a.EndDate)
            {
                return true;
            }

            return false;
        }
        #endregion
    }
}
