/*
 * Adds objects to the appendant objects of the current process and returns nothing. The Object
 * argument names a variable. CacheMetadata verifies it as an accessor of the Object supported type
 * before the workflow runs. Execute then resolves the value or values behind it through
 * GetObjectAccessorValues and passes them on to IncludeAppendantObjects.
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
    public sealed class IncludeAppendantObjectProcessActivity : CodeActivity
    {
        #region Свойства (общие)
        public static readonly string Name = Texts.IncludeAppendantObjectProcessText;

        public IncludeAppendantObjectProcessActivity()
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
        /// Verification runs before base.CacheMetadata, which then registers Object as an argument
        /// by reflection so Execute can read it.
        /// </summary>
        protected override void CacheMetadata(CodeActivityMetadata metadata)
        {
            metadata.VerifyAccessorVariable(Object, DefaultSupportedType.Object);
            base.CacheMetadata(metadata);
        }

        protected override void Execute(CodeActivityContext context)
        {
            // The resolved values go straight to the include call, without any filtering in this
            // activity.
            var appendantObjects = context.GetObjectAccessorValues(Object, false);

            context.IncludeAppendantObjects(appendantObjects);
        }

        #endregion Методы (переопределение)
    }
}
