/*
 * Evaluates macro path expressions against a reference object, either the current object of a
 * MacroContext or an object passed in. Each Try method returns false only when no ReferenceObject
 * is available; otherwise it uses the code block's PathPerformer if one is set and falls back to
 * resolving Path or StringPath directly. Link paths yield the linked ReferenceObject or null,
 * while parameter paths yield the raw value, with DomainObject and DesktopObject results replaced
 * by their string form. One shared Instance is exposed, and the protected constructor still allows
 * derived contexts.
 */
using System;
using SelroLia.DOCs.Model.References;
using SelroLia.DOCs.Model.Search.Path;
using SelroLia.DOCs.Model.Search.Path.Performers;

namespace SelroLia.DOCs.Model.Macros.Analyzers
{
    internal class ReferenceContext : IFormulaContext
    {
        protected ReferenceContext()
        {
        }

        /// <summary>
        /// The class has no fields, so this single shared object can serve every caller.
        /// </summary>
        public static IFormulaContext Instance { get; } = new ReferenceContext();

        public PathPerformer Build(PathPerformerSettings settings)
        {
            return PathPerformer.Build(settings);
        }

        public bool TryCalculateCurrentObject(MacroContext context, out object result)
        {
            result = context.ReferenceObject;
            // False tells the caller there is no current object; a non-null object always gives
            // true.
            return result != null;
        }

        public bool TryCalculateCurrentObjectLinkPath(MacroContext context, StringPathCodeBlock codeBlock, out object result)
        {
            ReferenceObject referenceObject = context.ReferenceObject;
            if (referenceObject is null)
            {
                result = null;
                return false;
            }
            // A null result still counts as success: the object existed, but the path led nowhere.
            result = codeBlock.PathPerformer != null ? codeBlock.PathPerformer.GetOneValue(referenceObject, null) : CalculateObjectLinkPathCore(referenceObject, codeBlock);
            return true;
        }

        public bool TryCalculateObjectLinkPath(object obj, StringPathCodeBlock codeBlock, out object result)
        {
            ReferenceObject referenceObject = obj as ReferenceObject;
            if (referenceObject is null)
            {
                result = null;
                return false;
            }
            result = codeBlock.PathPerformer != null ? codeBlock.PathPerformer.GetOneValue(referenceObject, null) : CalculateObjectLinkPathCore(referenceObject, codeBlock);
            return true;
        }

        private static ReferenceObject CalculateObjectLinkPathCore(ReferenceObject referenceObject, StringPathCodeBlock codeBlock)
        {
            // Path is preferred over StringPath; any value that is not a ReferenceObjectValue,
            // including a plain parameter, yields null.
            if((codeBlock.Path != null ? referenceObject.GetObjectValue(codeBlock.Path, false) : referenceObject.GetObjectValue(codeBlock.StringPath, false)) is not ReferenceObjectValue refObjectValue)
            {
                return null;
            }
            return refObjectValue.Object;
        }

        public bool TryCalculateCurrentObjectParameterPath(MacroContext context, StringPathCodeBlock codeBlock, out object result)
        {
            ReferenceObject referenceObject = context.ReferenceObject;
            if (referenceObject is null)
            {
                result = null;
                return false;
            }
            result = codeBlock.PathPerformer != null ? codeBlock.PathPerformer.GetOneValue(referenceObject, null) : CalculateObjectParameterPathCore(referenceObject, codeBlock);
            // Domain and desktop objects are replaced by their ToString text, so the caller
            // receives a string rather than the object itself.
            if (result is DomainObject || result is DesktopObject)
            {
                result = result.ToString();
            }
            return true;
        }

        public bool TryCalculateObjectParameterPath(object obj, StringPathCodeBlock codeBlock, out object result)
        {
            ReferenceObject referenceObject = obj as ReferenceObject;
            if (referenceObject is null)
            {
                result = null;
                return false;
            }
            result = codeBlock.PathPerformer != null ? codeBlock.PathPerformer.GetOneValue(referenceObject, null) : CalculateObjectParameterPathCore(referenceObject, codeBlock);
            if (result is DomainObject || result is DesktopObject)
            {
                result = result.ToString();
            }
            return true;
        }

        private static object CalculateObjectParameterPathCore(ReferenceObject referenceObject, StringPathCodeBlock codeBlock)
        {
            if (codeBlock.Path == null)
            {
                // Unlike the link variant, Value is read directly from the result of
                // GetObjectValue with no type check.
                return referenceObject.GetObjectValue(codeBlock.StringPath, false).Value;
            }
            return referenceObject.GetObjectValue(codeBlock.Path, false).Value;
        }
    }
}
