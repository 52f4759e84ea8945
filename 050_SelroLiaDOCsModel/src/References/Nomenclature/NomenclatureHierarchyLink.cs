using System;
using System.Collections.Generic;
using System.Linq;

using SelroLia.DOCs.Data;
using SelroLia.DOCs.Model.Macros.ObjectModel;
using SelroLia.DOCs.Model.Parameters;
using SelroLia.DOCs.Model.References.Links;
using SelroLia.DOCs.Model.Structure;
using SelroLia.DOCs.RPC.Client;
using SelroLia.DOCs.Security;
using Parameter = SelroLia.DOCs.Model.Parameters.Parameter;
using ParameterInfo = SelroLia.DOCs.Model.Structure.ParameterInfo;

namespace SelroLia.DOCs.Model.References.Nomenclature
{
	using Resources = SelroLia.DOCs.Resources;
    /// <summary>
    /// НоменклатураВСоставеСпецификации
    /// </summary>
    public class NomenclatureHierarchyLink : SpecialComplexHierarchyLink<NomenclatureReference, NomenclatureReferenceObject>
    {
        /// <summary>
        /// Constructed only from within this assembly, always bound to the given nomenclature
        /// reference.
        /// </summary>
        internal NomenclatureHierarchyLink(NomenclatureReference reference) : base(reference)
        {
        }

        /// <summary>
        /// Набор служебных имен объекта.
        /// </summary>
        public static class FieldKeys
        {
            /// <summary>
            /// Количество
            /// </summary>
            public static readonly Guid Amount = new Guid("3F5FC6C8-D1BF-4C3D-B7FF-F3E636603818");
            /// <summary>
            /// Входит в спецификацию
            /// </summary>
            public static readonly Guid UseInSpecification = new Guid("C2FD9563-B002-4463-A466-EF5BCA9E0C48");
            /// <summary>
            /// Включать в состав
            /// </summary>
            public static readonly Guid UseInStructure = new Guid("3BADFA37-4910-4519-B4B1-C872071A0D16");
            /// <summary>
            /// Тип структуры
            /// </summary>
            public static readonly Guid StructureType = new Guid("8CD7E21A-EE4D-4BE0-A1D2-1454D3777DB1");
            /// <summary>
            /// Раздел спецификации
            /// </summary>
            public static readonly Guid BomSection = new Guid("7e2425f7-15ea-4921-be03-b60db93fbe28");
            /// <summary>
            /// Примечание
            /// </summary>
            public static readonly Guid Remarks = new Guid("a3d509de-a28f-4719-936b-fb2da0ca72ce");
            /// <summary>
            /// Позиция
            /// </summary>
            public static readonly Guid Position = new Guid("ab34ef56-6c68-4e23-a532-dead399b2f2e");
            /// <summary>
            /// Количество на изделие
            /// </summary>
            public static readonly Guid AmountForAssembly = new Guid("ce785c4a-64df-4e37-9bd8-731bf9d92e0b");
            /// <summary>
            /// Количество на комплект
            /// </summary>
            public static readonly Guid AmountForComplect = new Guid("e9f83d59-6e92-4250-8c1c-e7f0a3e18d60");
            /// <summary>
            /// Единица измерения
            /// </summary>
            public static readonly Guid Unit = new Guid("444377c3-f73b-439a-b997-9b20c5707231");
            /// <summary>
            /// Информация о содержимом структуры и метка об изменении относительно других структур.
            /// </summary>
            public static readonly Guid StructureLinkInfo = new Guid("45a088e2-fb4f-4c3f-9f26-4ebd60a72420");
            /// <summary>
            /// Габаритные размеры. XMin.
            /// </summary>
            public static readonly Guid XMin = new Guid("622672f0-e22f-48cc-b108-59e0eb4d3849");
            /// <summary>
            /// Габаритные размеры. XMax.
            /// </summary>
            public static readonly Guid XMax = new Guid("411c40cf-d7f6-4448-b19b-f70f52b128d5");
            /// <summary>
            /// Габаритные размеры. YMin.
            /// </summary>
            public static readonly Guid YMin = new Guid("1e626816-f807-4d3c-920f-df13cad3e8be");
            /// <summary>
            /// Габаритные размеры. YMax.
            /// </summary>
            public static readonly Guid YMax = new Guid("ad918dbc-ee13-4fc1-a12c-e66fec4a0691");
            /// <summary>
            /// Габаритные размеры. ZMin.
            /// </summary>
            public static readonly Guid ZMin = new Guid("656e2c9f-ae03-453a-a4a9-7d6c5c11d9ba");
            /// <summary>
            /// Габаритные размеры. ZMax.
            /// </summary>
            public static readonly Guid ZMax = new Guid("4c91c03e-8a6a-43f4-9d0f-0189c8708b56");
            /// <summary>
            /// Размещение.
            /// </summary>
            public static readonly Guid Placement = new Guid("a1d96d55-a26c-40f9-93b8-99e49957d4a8");
            /// <summary>
            /// Идентификатор объекта-источника модели (при синхронизации со СПП).
            /// </summary>
            public static readonly Guid CadObjectIdentifier = new Guid("91f29022-b8ce-4eb9-8639-2357671ed028");
            /// <summary>
            /// Контекст документа-источника модели (при синхронизации со СПП .
            /// </summary>
            public static readonly Guid CadDocumentContext = new Guid("d2292671-f409-47ca-8df7-d50d60d72d80");
            /// <summary>
            /// Передавать в модель (при синхронизации со СПП).
            /// </summary>
            public static readonly Guid PassToCad = new Guid("e122972e-8a68-4bbb-8f9d-d1a005b16b22");
        }

        /// <summary>
        /// Имена связей, которые могут быть у объекта справочника 'НоменклатураВСоставеСпецификации'.
        /// </summary>
        public static class RelationKeys
        {
            /// <summary>
            /// Категории.
            /// </summary>
            public static readonly Guid Categories = new Guid("707efe0e-5884-49b1-b9dc-37f1ec42175a");
            /// <summary>
            /// Координаты.
            /// </summary>
            public static readonly Guid Coordinates = new Guid("c889e5cd-f188-4306-89a1-39a3e8248d44");
        }

        #region Parameters

        /// <summary>
        /// Количество.
        /// </summary>
        public DoubleParameter Amount
        {
            // The cast assumes the parameter registered under this key is a DoubleParameter; a
            // differently typed parameter makes the getter throw InvalidCastException.
            get { return (DoubleParameter)this[FieldKeys.Amount]; }
        }

        /// <summary>
        /// Единица измерения.
        /// </summary>
        public StringParameter Unit
        {
            get { return (StringParameter)this[FieldKeys.Unit]; }
        }

        /// <summary>
        /// Примечание.
        /// </summary>
        public StringParameter Remarks
        {
            get { return (StringParameter)this[FieldKeys.Remarks]; }
        }

        /// <summary>
        /// Входит в спецификацию.
        /// </summary>
        public BooleanParameter UseInSpecification
        {
            get { return (BooleanParameter)this[FieldKeys.UseInSpecification]; }
        }

        /// <summary>
        /// Включать в состав.
        /// </summary>
        public BooleanParameter UseInStructure
        {
            get { return (BooleanParameter)this[FieldKeys.UseInStructure]; }
        }

        /// <summary>
        /// Раздел спецификации.
        /// </summary>
        public StringParameter BomSection
        {
            get { return (StringParameter)this[FieldKeys.BomSection]; }
        }

        /// <summary>
        /// Позиция.
        /// </summary>
        public Int32Parameter Position
        {
            get { return (Int32Parameter)this[FieldKeys.Position]; }
        }

        /// <summary>
        /// Количество на изделие.
        /// </summary>
        public DoubleParameter AmountForAssembly
        {
            get { return (DoubleParameter)this[FieldKeys.AmountForAssembly]; }
        }

        /// <summary>
        /// Количество на комплект.
        /// </summary>
        public DoubleParameter AmountForComplect
        {
            get { return (DoubleParameter)this[FieldKeys.AmountForComplect]; }
        }

        /// <summary>
        /// Габаритные размеры. XMin.
        /// </summary>
        public DoubleParameter XMin
        {
            get { return (DoubleParameter)this[FieldKeys.XMin]; }
        }

        /// <summary>
        /// Габаритные размеры. XMax.
        /// </summary>
        public DoubleParameter XMax
        {
            get { return (DoubleParameter)this[FieldKeys.XMax]; }
        }

        /// <summary>
        /// Габаритные размеры. YMin.
        /// </summary>
        public DoubleParameter YMin
        {
            get { return (DoubleParameter)this[FieldKeys.YMin]; }
        }

        /// <summary>
        /// Габаритные размеры. YMax.
        /// </summary>
        public DoubleParameter YMax
        {
            get { return (DoubleParameter)this[FieldKeys.YMax]; }
        }

        /// <summary>
        /// Габаритные размеры. ZMin.
        /// </summary>
        public DoubleParameter ZMin
        {
            get { return (DoubleParameter)this[FieldKeys.ZMin]; }
        }

        /// <summary>
        /// Габаритные размеры. ZMax.
        /// </summary>
        public DoubleParameter ZMax
        {
            get { return (DoubleParameter)this[FieldKeys.ZMax]; }
        }

        /// <summary>
        /// Размещение.
        /// </summary>
        public StringParameter Placement
        {
            get { return (StringParameter)this[FieldKeys.Placement]; }
        }
        #endregion Parameters

        #region StructureTypes

        /// <summary>
        /// Типы структур, в которые включена 'НоменклатураВСоставеСпецификации'.
        /// </summary>
        [Obsolete("Hierarchy links can now have only one structure type. Use ComplexHierarchyLink.SystemFields.StructureTypeId or ComplexHierarchyLink.SystemFields.StructureType instead")]
        public new StructureTypesCollection StructureTypes
        {
            get
            {
                // Kept only for source compatibility: every read throws, so callers must switch to
                // the single structure type on the base link.
                throw new NotSupportedException();
            }
        }
        #endregion

        #region Parameters
        /// <summary>
        /// Контекст документа-источника модели (при синхронизации со СПП)
        /// </summary>
        public ByteArrayParameter CadDocumentContext
        {
            get { return (ByteArrayParameter)this[FieldKeys.CadDocumentContext]; }
        }

        /// <summary>
        /// Идентификатор объекта-источника модели (при синхронизации со СПП)
        /// </summary>
        public GuidParameter CadObjectIdentifier
        {
            get { return (GuidParameter)this[FieldKeys.CadObjectIdentifier]; }
        }

        /// <summary>
        /// Передавать в модель (при синхронизации со СПП)
        /// </summary>
        public BooleanParameter PassToCad
        {
            get { return (BooleanParameter)this[FieldKeys.PassToCad]; }
        }

        /// <summary>
        /// Связь по ключу 'Categories'
        /// </summary>
        public OneToManyLink CategoriesLink
        {
            get { return Links.ToMany.Find(RelationKeys.Categories) as OneToManyLink; }
        }

        #endregion Parameters

        #region Internal
        /// <summary>
        /// Идентификатор структуры изделия, в которой данная связь используется.
        /// </summary>
        public int ProductStructure
        {
            // Zero means the link is not tied to any product structure, which
            // ProductStructureLinkInfo reports as Original.
            get;
            internal set;
        }

        /// <summary>
        /// Идентификатор структуры изделия, для которой была добавлена данная связь.
        /// </summary>
        public int? InsertedProductStructureId
        {
            // Null when the load data carried zero, so a zero id never reaches this property
            // through either OnUpdateHierarchyLink overload.
            get;
            internal set;
        }

        /// <summary>
        /// Идентификатор связи, скопированной для вставки.
        /// </summary>
        internal int? OriginalLinkId { get; set; }

        /// <summary>
        /// The numeric values 0 to 3 are what StructureLinkInfoParameter returns, so reordering or
        /// inserting members changes the stored meaning.
        /// </summary>
        private enum ProductStructureLinkInfoType
        {
            Original,
            Added,
            Modified,
            Excluded
        }

        /// <summary>
        /// The checks run in a fixed order: a link outside any structure is Original even if
        /// deleted, and a deleted link is Excluded even if it has no original. Only an
        /// OriginalLinkId of exactly 0 means Added; a null id falls through to Modified.
        /// </summary>
        private ProductStructureLinkInfoType ProductStructureLinkInfo
        {
            get
            {
                if (ProductStructure == 0)
                    return ProductStructureLinkInfoType.Original;
                if (IsInRecycleBin)
                    return ProductStructureLinkInfoType.Excluded;
                if (OriginalLinkId == 0)
                    return ProductStructureLinkInfoType.Added;
                return ProductStructureLinkInfoType.Modified;
            }
        }

        /// <summary>
        /// Returns the master object id only when this reference is the slave side of the
        /// product-structure-to-nomenclature link group and a master is loaded; otherwise 0 means
        /// no structure.
        /// </summary>
        private int GetProductStructureId()
        {
            if (Reference.IsSlave && Reference.LinkInfo.LinkGroup.Guid == SelroLia.DOCs.References.ProductStructure.ProductStructureReferenceObject.RelationKeys.PSToNomenclatureLink && Reference.LinkInfo.MasterObject != null)
            {
                return Reference.LinkInfo.MasterObject.Id;
            }

            return 0;
        }

        /// <summary>
        /// Позволяет обновить связку состава (на платформах до версии 12) и свойства ProductStructure и InsertedProductStructureId (с версии 12), 
        /// если информация о спецификации со структурой, связанные свойства заданы.
        /// </summary>
        private void UpdateObsoleteProductStructureData(HierarchyLinkData linkInfo)
        {
            // Links outside a structure leave linkInfo untouched, so the structure fields keep
            // whatever the base save wrote.
            var obsoleteProductStructureId = GetProductStructureId();
            if (obsoleteProductStructureId == 0)
                return;

            var parentObject = ParentObject;
            // The parent's own positive structure id wins over the master id; for example a parent
            // id of 0 and a master id of 57 gives 57.
            linkInfo.ProductStructure = parentObject == null || parentObject.ProductStructureId <= 0
                ? obsoleteProductStructureId
                : parentObject.ProductStructureId;

            // Without a value the field keeps what the base save set.
            if (InsertedProductStructureId.HasValue)
                linkInfo.InsertedProductStructure = InsertedProductStructureId.Value;

            // О проблемах совместимости со старыми клиентскими приложениями в ChangeProductStructureLinks.
            linkInfo.OriginalLinkId = OriginalLinkId;
        }
        #endregion Internal

        #region Methods

        /// <summary>
        /// Отменяет ранее сделанные изменения и начинает новую группу изменений объекта.
        /// </summary>
        /// <param name="forceEndChanges">Если равно true, то окончание группы изменений выполняется в любом случае.</param>
        public void BeginChanges(bool forceEndChanges)
        {
            // BeginChanges resets the modified flag, so it has to run first, or setting the flag
            // would be lost.
            BeginChanges();
            ParameterValues.IsModified = forceEndChanges;
        }

        /// <summary>
        /// Тип структуры связи задан и текущий пользователь может редактировать объекты в нём.
        /// </summary>
        private bool HasEditableStructure => SystemFields.StructureType?.ValidateEditByCurrentUser() == true;

        /// <summary>
        /// Данная связка может быть изменена?
        /// </summary>
        protected override bool OnValidateEdit(bool throwOnError)
        {
            // Only links already in the database are checked; a link that is still being added may
            // be edited even without an editable structure.
            if (Reference.ParameterGroup.SupportsStructureTypes && !HasEditableStructure && !IsAdded)
            {
                if (!throwOnError)
                    return false;

                throw new InvalidOperationException(Resources.Strings.Messages.CanNotEditHierarchyLinkWithoutEditableStructures);
            }
            return base.OnValidateEdit(throwOnError);
        }

        /// <summary>
        /// Вызывается при удалении связки.
        /// </summary>
        protected override void OnDelete()
        {
            // The base deletion runs first, so the child's reloaded parents no longer include this
            // link when they are counted.
            base.OnDelete();
            if (Reference.LinkedToProductStructure)
            {
                if (ChildObject != null)
                {
                    // Only equipment and technological nodes are removed with their last link;
                    // other child classes stay.
                    if (ChildObject.Class.IsEquipment || ChildObject.Class.IsTechnologicalNode)
                    {
                        ChildObject.Parents.Reload();
                        if (ChildObject.Parents.GetHierarchyLinks().Count == 0)
                        {
                            // A child added but never saved only needs its checkout undone; there
                            // is nothing to delete on the server.
                            if (ChildObject.LockState == ReferenceObjectLockState.CheckedOutForAdd)
                            {
                                ChildObject.UndoCheckOut();
                            }
                            else
                            {
                                // Pending edit or delete checkouts are dropped so the child
                                // returns to NotLocked and can be checked out for deletion.
                                if (ChildObject.LockState == ReferenceObjectLockState.CheckedOutForEdit ||
                                    ChildObject.LockState == ReferenceObjectLockState.CheckedOutForDelete)
                                {
                                    ChildObject.UndoCheckOut();
                                }
                                if (ChildObject.LockState == ReferenceObjectLockState.None)
                                {
                                    // Still locked at this point means someone else holds the
                                    // child, so deletion is refused with an exception.
                                    ChildObject.CheckOut(true);
                                    // The child is checked out for deletion and checked in; then
                                    // the checked-in objects are cleared from the recycle bin, so
                                    // the removal is final.
                                    Desktop.Desktop.ClearRecycleBin(Desktop.Desktop.CheckIn(ChildObject, SelroLia.DOCs.Resources.Strings.Texts.RemoveFromProductStructure, false).ToList());
                                }
                                else
                                {
                                    throw new InvalidOperationException(Resources.Strings.Messages.LockedObjectDeleteDenied);
                                }
                            }
                        }
                    }
                }
            }

            // Raised even when no child was removed; IsDeleted stays false here.
            Reference.RaiseNomenclatureHierarchyLinkChanged(new NomenclatureHierarchyLinkChangedEventArgs(this));
        }

        /// <summary>
        /// Восстановление удаленной ранее связки.
        /// </summary>
        /// <returns>true, если восстановить удалось.</returns>
        public bool RestoreLink()
        {
            // Only a link in the recycle bin that belongs to a product structure can be restored;
            // each failure throws instead of returning false.
            if (!IsInRecycleBin)
                throw new InvalidOperationException(Resources.Strings.Messages.CanNotRestoreNotDeletedLinkError);

            if (GetProductStructureId() <= 0)
                throw new InvalidOperationException(Resources.Strings.Messages.CanNotRestoreLinkNotInStructureError);

            Reference.Connection.Server.RestoreHierarchyLinkInPS(Guid, GetProductStructureId());
            // Always true; failures surface as exceptions from the checks or the server call.
            return true;
        }

        /// <summary>
        /// Копирует из другой связи по составу иерархии параметры и настройки применимости вложений.
        /// </summary>
        public override void UpdateFromLink(ComplexHierarchyLink sourceHierarchyLink, bool copyParameters, bool copyApplicability = false)
        {
            base.UpdateFromLink(sourceHierarchyLink, copyParameters, copyApplicability);

            var sourceLink = sourceHierarchyLink as NomenclatureHierarchyLink;
            if (sourceLink != null)
            {
                // A source without an inserted structure id leaves this link's current value in
                // place.
                if (sourceLink.InsertedProductStructureId.HasValue)
                    InsertedProductStructureId = sourceLink.InsertedProductStructureId;
            }
        }

        #region NomenclatureHierarchyLink

        /// <summary>
        /// Копирует из другой связи по составу иерархии параметры, настройки применимости  вложений.
        /// </summary>
        /// <param name="sourceHierarchyLink">Связь, источник значений.</param>
        /// <param name="copyParameters">Копировать ли параметры связи.</param>
        /// <param name="copyContext">Контекст копирования объектов.</param>
        /// <param name="copyApplicability">Копировать ли настройки применимости вложений.</param>
        public override void UpdateFromLink(ComplexHierarchyLink sourceHierarchyLink, bool copyParameters, CopyReferenceObjectsContext copyContext, bool copyApplicability = false)
        {
            base.UpdateFromLink(sourceHierarchyLink, copyParameters, copyContext, copyApplicability);

            var sourceLink = sourceHierarchyLink as NomenclatureHierarchyLink;
            if (sourceLink != null)
            {
                if (sourceLink.InsertedProductStructureId.HasValue)
                    InsertedProductStructureId = sourceLink.InsertedProductStructureId;

                if (copyParameters)
                {
                    // Копировать также все связи, в том числе связки координат
                    var linksCopyContext = new CopyReferenceObjectsContext();
                    sourceHierarchyLink.Links.CopyTo(Links, linksCopyContext);
                }
            }
        }
        #endregion NomenclatureHierarchyLink

        internal override void OnUpdateHierarchyLink(Model.Internal.Loaders.ObjectsMapping table, int row)
        {
            base.OnUpdateHierarchyLink(table, row);

            // Скидываем состояние, если имеется.
            _links?.ResetState();
            ResetLinks();

            var insertedStructureId = table.GetInsertedStructureId(row);
            ProductStructure = table.GetProductStructureId(row);
            // Zero in the table means no inserted structure and is stored as null.
            InsertedProductStructureId = insertedStructureId != 0 ? insertedStructureId : (int?)null;
            OriginalLinkId = table.GetOriginalLinkId(row);
        }

        internal override void OnUpdateHierarchyLink(HierarchyLinkData data)
        {
            base.OnUpdateHierarchyLink(data);
            // Скидываем состояние, если имеется.
            _links?.ResetState();

            ResetLinks();
            ProductStructure = data.ProductStructure;
            InsertedProductStructureId = data.InsertedProductStructure != 0 ? data.InsertedProductStructure : (int?)null;
            OriginalLinkId = data.OriginalLinkId;

            // Unlike the table overload, this path notifies listeners after every update.
            Reference.RaiseNomenclatureHierarchyLinkChanged(new NomenclatureHierarchyLinkChangedEventArgs(this));
        }

        internal override void OnSaveLinkData(ref HierarchyLinkData linkInfo)
        {
            base.OnSaveLinkData(ref linkInfo);
            // Runs after the base save so the structure fields it writes are the final values.
            UpdateObsoleteProductStructureData(linkInfo);
        }

        /// <summary>
        /// Поместить связку имнугри текующего технологического контекста. 
        /// </summary>
        /// <returns>Успешность выполнения.</returns>
        [Obsolete("Use DesignContextObject.Substitute")]
        public bool SubstituteForCurrentDesignContext()
        {
            // A link with unsaved edits cannot be moved, and the link must still be in the main
            // context (DesignContextId not above 0).
            if (Changing)
                throw new InvalidOperationException(Resources.Strings.Messages.SubstituteForCurrentDesignContextForEditObjectError);

            if (Reference.ConfigurationSettings.ActiveDesignContext == null)
                throw new InvalidOperationException(Resources.Strings.Messages.DesignContextNotSetError);

            if (DesignContextId > 0)
                throw new InvalidOperationException(Resources.Strings.Messages.HierarchyLinkNotBelongsToMainContext);

            var linkInfo = ToServerLink();
            // The server saves the link under the active design context. An empty or null result
            // means nothing was saved and the link is left as it was.
            var result = Reference.Connection.Server.SaveComplexHierarchyLinks(Reference.Id, new[] { linkInfo }, null);
            if (result == null || result.Count == 0)
                return false;

            Update(result[0]);
            return true;
        }

        [Obsolete("Use DesignContextObject.CopyMoveChangesAsync")]
        public void ApplyDesignContextChangesToMainContext()
        {
            Reference.Connection.References.DesignContexts.MainContext.MoveChanges(new List<NomenclatureHierarchyLink>{ this });
        }

        [Obsolete("Use DesignContextObject.CopyMoveChangesAsync")]
        public void MoveDesignContextChangesToOtherContext(DesignContextObject designContext)
        {
            if (designContext == null)
                throw new ArgumentNullException(nameof(designContext));

            designContext.MoveChanges(new List<NomenclatureHierarchyLink> { this });
        }

        [Obsolete("Use DesignContextObject.DeleteChanges")]
        public void CancelDesignContextChanges()
        {
            // With no active design context there is nothing to cancel, so the call is a silent
            // no-op.
            if (Reference.ConfigurationSettings.ActiveDesignContext == null)
                return;

            Reference.ConfigurationSettings.ActiveDesignContext.DeleteChanges(new List<NomenclatureHierarchyLink>{ this });
        }

        #endregion Methods

        #region Implementation

        /// <summary>
        /// Создает набор параметров.
        /// </summary>
        protected override ComplexHierarchyLinkParameters CreateParamters() => new NomenclatureComplexHierarchyLinkParameters(this);

        private class NomenclatureComplexHierarchyLinkParameters : SpecialComplexHierarchyLinkParameters<NomenclatureHierarchyLink>
        {
            public NomenclatureComplexHierarchyLinkParameters(NomenclatureHierarchyLink owner) : base(owner)
            {
            }

            protected override Parameter CreateParameter(ParameterInfo info)
            {
                // Only the structure-link-info field gets the computed read-only parameter; all
                // other fields use the base factory.
                if (info.Guid == FieldKeys.StructureLinkInfo)
                    return new StructureLinkInfoParameter(this, info);

                return base.CreateParameter(info);
            }
        }

        /// <summary>
        /// Параметр, содержащий список структур изделия, где используется данная связь, и метка удаления.
        /// </summary>
        public class StructureLinkInfoParameter : Int32Parameter
        {
            public StructureLinkInfoParameter(ParameterCollection owner, ParameterInfo info) : base(owner, info) { }

            /// <summary>
            /// Значение «только для чтения» всегда равно true.
            /// </summary>
            public override bool IsReadOnly
            {
                get { return true; }
            }

            protected override object GetValue()
            {
                // Owner is assumed to be the parameter set of a NomenclatureHierarchyLink; any
                // other owner throws InvalidCastException.
                var link = (NomenclatureHierarchyLink)((ComplexHierarchyLinkParameters)Owner).Link;

                // Null means the link is in no product structure; otherwise 1 is Added, 2 Modified
                // and 3 Excluded.
                if (link.ProductStructureLinkInfo == ProductStructureLinkInfoType.Original)
                    return null;

                return (int)link.ProductStructureLinkInfo;
            }
        }

        #endregion Implementation
    }
}
