/*
 * Pairs a reference object with an accumulated count and the distinct parents it was reached from;
 * the constructor records the first occurrence and Add merges later ones.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SelroLia.DOCs.Model;
using SelroLia.DOCs.Model.References;

namespace GetReferenceObjects
{
    /// <summary>
    /// Объект, содержащий информацию о числе объектов и об объекте
    /// </summary>
    public class ReferenceObjectWithData
    {
        public ReferenceObjectWithData(ReferenceObject targetObject, int count, ReferenceObject parent)
        {
            Parents = new List<ReferenceObject>();

            TargetObject = targetObject;
            Count = count;
            // A null parent leaves Parents empty, as for an object with no parent.
            if (parent != null)
                Parents.Add(parent);
        }

        /// <summary>
        /// Объект
        /// </summary>
		public ReferenceObject TargetObject { get; set; }

        /// <summary>
        /// Число объектов
        /// </summary>
		public int Count { get; set; }

        /// <summary>
        /// Родители
        /// </summary>
		public List<ReferenceObject> Parents { get; set; }

        public void Add(ReferenceObject parent, int count)
        {
            // Contains uses Equals, so a parent already listed is not added again.
            if (!Parents.Contains(parent))
                Parents.Add(parent);
            // Count grows even for a repeated parent: created with 2, then Add(same parent, 3),
            // gives Count 5 with one parent.
            Count += count;
        }
    }
}
