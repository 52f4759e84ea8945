/*
 * Lists the one-to-one parameters of a class as insertable tools in name order, each a GuidTool
 * carrying the parameter's Guid and type icon.
 */
using System;
using System.Linq;

using SelroLia.DOCs.Model.Classes;
using SelroLia.DOCs.Resources;
using Strings = SelroLia.DOCs.Resources.Strings;

namespace SelroLia.DOCs.Model.Macros.Tools
{
    public class ClassObjectParametersGroup : ToolGroup
    {
        public ClassObjectParametersGroup(ClassObject classObject)
            : base(Strings.Texts.ParametersText)
        {
            ClassObject = classObject ?? throw new ArgumentNullException(nameof(classObject));
        }

        public ClassObject ClassObject { get; }

        public override bool IsFolder => false;

        /// <summary>
        /// Reports children even when the class has no one-to-one parameters.
        /// </summary>
        public override bool HasChildren => true;

        protected override void FillChildren()
        {
            foreach (var parameter in ClassObject.OneToOneParameters.OrderBy(p => p.Name))
            {
                // The parameter name serves both as the displayed text and as the code inserted
                // into the macro.
                var prm = new GuidTool(parameter.Name, parameter.Name, parameter.Guid)
                {
                    Icon = parameter.TypeIcon
                };
                Children.Add(prm);
            }
        }
    }
}
