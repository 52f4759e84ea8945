/*
 * Extension methods that read and write CAD model data through one of two API shapes, chosen per
 * call from the loaded API. APILoader.UseObsoleteAPI selects between property-style members and
 * getter methods or static Document3D calls, while object-ID lookups switch on whether
 * APILoader.Version is below 14.0. Each method builds both candidate delegates in a conditional
 * expression and invokes only the selected one, so the member from the other API shape is never
 * called. Results come back as they are, with no caching, so the flag and version are read again
 * on every call.
 */
using System;
using System.Collections;
using SelroLia.Model;
using SelroLia.Model.Model2D;
using SelroLia.Model.Model3D;

namespace SelroLia.DOCsFilePreview
{
    public static class ObsoleteExtensions
    {
        /// <summary>
        /// Read on every access, not stored, so each call sees APILoader's current flag.
        /// </summary>
        private static bool UseObsoleteAPI => APILoader.UseObsoleteAPI;
        private static Version Version => APILoader.Version;

        public static string SafeGetTextAttribute(this ModelObject modelObject, string attrName)
        {
            // The conditional picks a Func, then the trailing () invokes it; only one of the two
            // lambdas ever executes per call.
            return (UseObsoleteAPI ? new Func<string>(() => modelObject.Attributes.GetTextAttribute(attrName))
                                  : new Func<string>(() => modelObject.GetAttributes().GetTextAttribute(attrName)))();
        }

        public static void SafeSetTextAttribute(this ModelObject modelObject, string attrName, string value)
        {
            (UseObsoleteAPI ? new Action(() => modelObject.Attributes.SetTextAttribute(attrName, value))
                            : new Action(() => modelObject.GetAttributes().SetTextAttribute(attrName, value)))();
        }

        public static int SafeGetIntAttribute(this Document document, string attrName)
        {
            return (UseObsoleteAPI ? new Func<int>(() => document.Attributes.GetIntAttribute(attrName))
                                   : new Func<int>(() => document.GetAttributes().GetIntAttribute(attrName)))();
        }

        public static IEnumerable SafeGetFragments(this Document document)
        {
            return (UseObsoleteAPI ? new Func<IEnumerable>(() => document.Fragments)
                                   : new Func<IEnumerable>(() => document.GetFragments()))();
        }

        public static IEnumerable SafeGetPages(this Document document)
        {
            return (UseObsoleteAPI ? new Func<IEnumerable>(() => document.Pages)
                                   : new Func<IEnumerable>(() => document.GetPages()))();
        }

        /// <summary>
        /// Counts pages by taking Count from whichever page collection the selected API returns.
        /// </summary>
        public static int SafeGetPageCount(this Document document)
        {
            return (UseObsoleteAPI ? new Func<int>(() => document.Pages.Count)
                                   : new Func<int>(() => document.GetPages().Count))();
        }

        public static IEnumerable SafeGetOperations(this Document document)
        {
            // On the newer API, 3D collections such as operations come from static Document3D
            // helpers that take the document, not from members of the document.
            return (UseObsoleteAPI ? new Func<IEnumerable>(() => document.Operations)
                                   : new Func<IEnumerable>(() => Document3D.GetOperations(document)))();
        }

        public static IEnumerable SafeGetWorkplanes(this Document document)
        {
            return (UseObsoleteAPI ? new Func<IEnumerable>(() => document.Workplanes)
                                   : new Func<IEnumerable>(() => Document3D.GetWorkplanes(document)))();
        }

        public static IEnumerable SafeGetNodes3D(this Document document)
        {
            return (UseObsoleteAPI ? new Func<IEnumerable>(() => document.Nodes3D)
                                   : new Func<IEnumerable>(() => Document3D.GetNodes3D(document)))();
        }

        public static IEnumerable SafeGetVariables(this Document document)
        {
            return (UseObsoleteAPI ? new Func<IEnumerable>(() => document.Variables)
                                   : new Func<IEnumerable>(() => document.GetVariables()))();
        }

        public static IEnumerable SafeGetTexts(this Document document)
        {
            return (UseObsoleteAPI ? new Func<IEnumerable>(() => document.Texts)
                                   : new Func<IEnumerable>(() => document.GetTexts()))();
        }

        /// <summary>
        /// For fragments the obsolete path reads VariableValues, not a property named Variables.
        /// </summary>
        public static IEnumerable SafeGetVariables(this Fragment fragment)
        {
            return (UseObsoleteAPI ? new Func<IEnumerable>(() => fragment.VariableValues)
                                   : new Func<IEnumerable>(() => fragment.GetVariables()))();
        }

        public static IEnumerable SafeGetLCSs(this Document document)
        {
            return (UseObsoleteAPI ? new Func<IEnumerable>(() => document.LCSs)
                                   : new Func<IEnumerable>(() => Document3D.GetLCSs(document)))();
        }

        public static IEnumerable SafeGetFragments3D(this Document document)
        {
            return (UseObsoleteAPI ? new Func<IEnumerable>(() => document.Fragments3D)
                                   : new Func<IEnumerable>(() => Document3D.GetFragments3D(document)))();
        }

        public static IEnumerable SafeGetFixingVectors(this Document document)
        {
            return (UseObsoleteAPI ? new Func<IEnumerable>(() => document.FixingVectors)
                                   : new Func<IEnumerable>(() => document.GetFixingVectors()))();
        }

        public static ModelObject SafeGetObjectByID(this Document document, uint id)
        {
            return (Version < new Version(14, 0) ? new Func<ModelObject>(() => document.GetObjectByID(id))
                                                 : new Func<ModelObject>(() =>
                                                 {
                                                     var objId = ObjectId.Create(id);
                                                     return objId != null ? document.GetObjectById(objId) : null;
                                                 }))();
        }

        public static uint SafeGetId(this ModelObject modelObject)
        {
            // From 14.0 on, the ID comes from casting ObjectId to uint, so it pairs with the
            // lookup path above for the same version.
            return (Version < new Version(14, 0) ? new Func<uint>(() => modelObject.ID)
                                                 : new Func<uint>(() => (uint)modelObject.ObjectId))();
        }

        public static IEnumerable SafeGetPictures(this Document document)
        {
            return (UseObsoleteAPI ? new Func<IEnumerable>(() => document.Pictures)
                                   : new Func<IEnumerable>(() => document.GetPictures()))();
        }
    }
}
