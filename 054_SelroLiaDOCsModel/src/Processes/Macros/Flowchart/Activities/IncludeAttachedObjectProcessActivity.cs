/*
 * Adds objects to the attached objects of the current process and produces no result. The Object
 * argument names a variable. CacheMetadata verifies it as an accessor of the Object supported
 * type. Execute resolves the values behind it through GetObjectAccessorValues and passes them to
 * IncludeObjects. It mirrors IncludeAppendantObjectProcessActivity except for the target
 * collection.
 */
using System;
using System.Activities;
using System.ComponentModel;
using System.Linq.Expressions;
using SelroLia.DOCs.Model.Macros.Flowchart.Classes;
using SelroLia.DOCs.Model.Macros.Flowchart.Extensions;
using SelroLia.DOCs.Model.Macros.Flowchart.Helpers;
using SelroLia.DOCs.Model.Macros.ObjectModel.Types;
using SelroLia.DOCs.Model.Processes.Macros.ObjectModel.Types.Extensions;
using SelroLia.DOCs.Model.Processes.Resources.Strings;

namespace SelroLia.DOCs.Model.Processes.Macros.Flowchart.Activities
{
    public sealed class IncludeAttachedObjectProcessActivity : CodeActivity
    {
        #region Свойства (общие)
        public static readonly string Name = Texts.IncludeAttachedObjectProcessText;

        public IncludeAttachedObjectProcessActivity()
        {
            DisplayName = Name;
        }

        #endregion Свойства (общие)

        #region Свойства (Параметры)
        [Browsable(false)]
        [DefaultValue(null)]
        [VariableExpression]
        public InArgument<string> Object { get; set; }

        #endregion Свойства (Параметры)

        #region Методы (переопределение)
        /// <summary>
        /// Verification comes before base.CacheMetadata, which registers Object as an argument by
        /// reflection for use in Execute.
        /// </summary>
        protected override void CacheMetadata(CodeActivityMetadata metadata)
        {
            metadata.VerifyAccessorVariable(Object, DefaultSupportedType.Object);
            base.CacheMetadata(metadata);
        }

        protected override void Execute(CodeActivityContext context)
        {
            // The resolved values are handed unchanged to IncludeObjects.
            var objects = context.GetObjectAccessorValues(Object, false);

            context.IncludeObjects(objects);
        }

        #endregion Методы (переопределение)
    }
}
