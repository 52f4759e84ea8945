/*
 * Helpers for reference object collections: one gathers the objects already loaded, optionally
 * with the parent and any skipped children of a partial recursive collection, into a set; the
 * other marks parameters of new objects as modified when only some objects of the same class carry
 * an unmodified loaded value for that parameter.
 */
using System;
using System.Collections.Generic;

using SelroLia.DOCs.Common.Extensions;
using SelroLia.DOCs.Model.Parameters;

namespace SelroLia.DOCs.Model.References.Extensions
{
    public static class ReferenceObjectCollectionExtensions
    {
        public static HashSet<ReferenceObject> GetLoadedObjects(this IReferenceObjectCollection objectCollection, Boolean includeParent = false)
        {
            if (objectCollection == null)
            {
                throw new ArgumentNullException(nameof(objectCollection));
            }

            Int32 count = objectCollection.CountLoaded;
            // One extra slot leaves room for the parent; the set also removes duplicates.
            var loaded = new HashSet<ReferenceObject>(count + 1);

            if (includeParent)
            {
                ReferenceObject parent = objectCollection.Parent;
                if (parent != null)
                {
                    loaded.Add(parent);
                }
            }

            // Only the first CountLoaded positions are read, and null entries are skipped.
            for (Int32 i = 0; i < count; i++)
            {
                ReferenceObject loadedObject = objectCollection[i];
                if (loadedObject != null)
                {
                    loaded.Add(loadedObject);
                }
            }

            if (objectCollection is PartialRecursiveCollection partialRecursiveCollection)
            {
                loaded.AddRange(partialRecursiveCollection.GetChildrenSkippedObjects());
            }

            return loaded;
        }

        public static void FillEmptyParameters(IEnumerable<ReferenceObject> objects)
        {
            if (objects == null)
            {
                return;
            }

            // Each class list gets room for every object when the total count is known, otherwise
            // 32.
            Int32 capacityPerClass = objects is ICollection<ReferenceObject> collection ? collection.Count : 32;
            var objectsByClass = new Dictionary<Int32, List<ReferenceObject>>();
            foreach (ReferenceObject referenceObject in objects)
            {
                // Only new objects take part; null and existing objects are ignored.
                if (referenceObject == null || !referenceObject.IsNew)
                {
                    continue;
                }

                Int32 classId = referenceObject.Class.Id;
                if (!objectsByClass.TryGetValue(classId, out List<ReferenceObject> classObjects))
                {
                    objectsByClass.Add(classId, classObjects = new List<ReferenceObject>(capacityPerClass));
                }

                classObjects.Add(referenceObject);
            }

            if (objectsByClass.Count == 0)
            {
                return;
            }

            foreach (List<ReferenceObject> classObjects in objectsByClass.Values)
            {
                Int32 objectsCount = classObjects.Count;

                // For one class, groups the unmodified loaded parameter values of its objects by
                // parameter id.
                var parameters = new Dictionary<Int32, List<Parameter>>(16);
                foreach (ReferenceObject referenceObject in classObjects)
                {
                    foreach (Parameter parameter in referenceObject.ParameterValues.Container.GetLoaded())
                    {
                        if (parameter.IsModified)
                        {
                            continue;
                        }

                        Int32 parameterObjectId = parameter.ParameterInfo.Id;
                        if (!parameters.TryGetValue(parameterObjectId, out List<Parameter> parameterValues))
                        {
                            parameters.Add(parameterObjectId, parameterValues = new List<Parameter>(objectsCount));
                        }

                        parameterValues.Add(parameter);
                    }
                }

                if (parameters.Count == 0)
                {
                    continue;
                }

                foreach (List<Parameter> parameterValues in parameters.Values)
                {
                    // A parameter id with fewer values than objects in the class has all its
                    // collected values marked modified; for three new objects of a class where
                    // only two hold an unmodified value for a parameter, 2 differs from 3 and both
                    // are marked. When all three hold one, nothing changes.
                    if (objectsCount != parameterValues.Count)
                    {
                        for (Int32 i = 0; i < parameterValues.Count; i++)
                        {
                            parameterValues[i].SetModified(true);
                        }
                    }
                }
            }
        }
    }
}
