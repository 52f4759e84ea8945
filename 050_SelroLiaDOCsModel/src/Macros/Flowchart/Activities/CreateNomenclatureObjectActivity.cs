/*
 * Obsolete code activity that takes a reference object from a macro variable and creates a
 * nomenclature object from it. The new object is created in the nomenclature reference of that
 * object's own reference, optionally under a parent nomenclature object. It is returned wrapped by
 * the macro context for use in later steps.
 */
using System;
using System.Activities;
using System.ComponentModel;
using SelroLia.DOCs.Model.Macros.Flowchart.Classes;
using SelroLia.DOCs.Model.Macros.Flowchart.Extensions;
using SelroLia.DOCs.Model.Macros.Flowchart.Helpers;
using SelroLia.DOCs.Model.References;
using SelroLia.DOCs.Model.References.Nomenclature;
using SelroLia.DOCs.Resources.Strings;
using SelroLia.DOCs.Model.Macros.ObjectModel.Types;
using SelroLia.DOCs.Model.Macros.ObjectModel.Types.Extensions;

namespace SelroLia.DOCs.Model.Macros.Flowchart.Activities
{
    /// <summary>
    /// Создание объекта позиции из объекта справочника.
    /// </summary>
    /// <remarks>
    /// Переход на параметры действия.
    /// </remarks>
    [Obsolete]
    public sealed class CreateNomenclatureObjectActivity : CodeActivity<object>
    {
        public static readonly string Name = Texts.AttachObjectToNomenclatureText;

        public CreateNomenclatureObjectActivity()
        {
            DisplayName = Name;
        }

        #region Arguments

        [Browsable(false)]
        [DefaultValue(null)]
        [VariableExpression]
        public InArgument<string> Object
        {
            get;
            set;
        }

        [Browsable(false)]
        [DefaultValue(null)]
        [VariableExpression]
        public InArgument<string> ParentObject
        {
            get;
            set;
        }

        #endregion

        #region Code

        protected override void CacheMetadata(CodeActivityMetadata metadata)
        {
            // Only Object is checked at design time, so ParentObject may be left empty.
            metadata.VerifyAccessorVariable(Object, DefaultSupportedType.ReferenceObject);

            base.CacheMetadata(metadata);
        }

        protected override object Execute(CodeActivityContext context)
        {
            try
            {
                var referenceObject = context.GetReferenceObjectValue(Object, true);
                // The parent is read with false where the object is read with true. A parent that
                // is not a NomenclatureObject becomes null through the as-cast.
                var parentObject = context.GetReferenceObjectValue(ParentObject, false) as NomenclatureObject;
                var macroContext = context.GetMacroContext();

                // The nomenclature reference is obtained from the source object's own reference,
                // not from a fixed reference.
                var obj = referenceObject.Reference.GetNomenclatureReference().CreateNomenclatureObject(referenceObject,
                    parentObject);

                // The created object is returned as an object built by the macro context, not as
                // the raw model object.
                return macroContext.CreateObject(obj);
            }
            catch (Exception e)
            {
                throw new ActivityException(this, e);
            }
        }

        #endregion
    }
}
