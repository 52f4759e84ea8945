/*
 * Provides three concrete kinds of resource link, each computing Value from its own fields in
 * UpdateValue. Labour links use employment, basic rate, quantity and duration; material and
 * spending links use price times quantity. ResourceLinkReference chooses which kind to create from
 * the resource kind of the class.
 */
using System;
using SelroLia.DOCs.Model.Parameters;
using SelroLia.DOCs.Model.References.Resources;
using SelroLia.DOCs.Model.Structure;
using SelroLia.DOCs.Model.Views;
using SelroLia.DOCs.Model.Classes;
using SelroLia.DOCs.Model.References.Links;
using SelroLia.DOCs.Resources.Strings;

namespace SelroLia.DOCs.Model.References.Projects
{
	public class LabourResourceLinkObject : ResourceLinkReferenceObject
	{
		#region Constructors

		internal LabourResourceLinkObject(ResourceLinkReference reference) : base(reference)
		{
			// Duration is taken from the master task when there is one, and is 1 otherwise; it is
			// kept only in memory, not in a field of the object.
			Duration = BaseTask != null ? BaseTask.Duration : 1;
		}

		#endregion

		#region Fields

		public static class LabourFields
		{
			public static readonly Guid Employment = new Guid("3dc191c5-420c-4d47-b955-ddfef72bf7c4");
			public static readonly Guid BasicRate = new Guid("cda31792-7d96-45a0-8146-9ca1f692ce8f");
		}

		#endregion

		#region Properties

		public double Employment
		{
			get { return this[LabourFields.Employment].GetDouble(); }
			set { this[LabourFields.Employment].Value = value; }
		}

		public double BasicRate
		{
			get { return this[LabourFields.BasicRate].GetDouble(); }
			set { this[LabourFields.BasicRate].Value = value; }
		}

		public void SetDuration(int duration)
		{
			// An unchanged duration does nothing; otherwise the new duration is applied and Value
			// is recomputed inside one BeginChanges/EndChanges pair.
			if (Duration == duration)
				return;

			BeginChanges(true);
			Duration = duration;
			UpdateValue();
			EndChanges();
		}

		protected int Duration
		{
			get;
			set;
		}

		#endregion

		public override void UpdateValue()
		{
			// For example, employment 0.5, basic rate 100, quantity 2 and duration 10 give 0.5 ×
			// 100 × 2 × 10 = 1000.
			Value = Employment * BasicRate * Quantity * Duration;
		}
	}

	public class MaterialResourceLinkObject : ResourceLinkReferenceObject
	{
		#region Constructors

		internal MaterialResourceLinkObject(ResourceLinkReference reference) : base(reference)
		{
		}

		#endregion

		#region Fields

		public static class MaterialFields
		{
			public static readonly Guid SpendingType = new Guid("27de62fd-4ad9-4083-8a79-4ed4868afed7");
			public static readonly Guid AutoCalc = new Guid("7011b0d0-f244-4706-8d3c-f29a0e64cf8f");
			public static readonly Guid Price = new Guid("da3ef9b6-04e0-455f-aa13-de217b452157");
		}

        #endregion

        #region Properties

        public ResourceSpendingType SpendingType
        {
            get { return (ResourceSpendingType)this[MaterialFields.SpendingType].GetInt32(); }
            // Stored as its integer value and cast back to the enum on read.
            set { this[MaterialFields.SpendingType].Value = (int)value; }
        }


        public bool AutoCalc
		{
			get { return this[MaterialFields.AutoCalc].GetBoolean(); }
			set { this[MaterialFields.AutoCalc].Value = value; }
		}

		public double Price
		{
			get { return this[MaterialFields.Price].GetDouble(); }
			set { this[MaterialFields.Price].Value = value; }
		}

        #endregion

        public override void UpdateValue()
		{
			// For example, price 12.5 and quantity 4 give 50; AutoCalc and SpendingType play no
			// part.
			Value = Price * Quantity;
		}
	}

	public class SpendingResourceLinkObject : ResourceLinkReferenceObject
	{
		#region Constructors

		internal SpendingResourceLinkObject(ResourceLinkReference reference) : base(reference)
		{
		}

		#endregion

		#region Fields

		public static class SpendingFields
		{
			public static readonly Guid Price = new Guid("3e7c0b17-5209-457d-a7a7-b15ee96ed375");
		}

        #endregion

        #region Properties

        public double Price
        {
            get { return this[SpendingFields.Price].GetDouble(); }
            set { this[SpendingFields.Price].Value = value; }
        }

        #endregion

        public override void UpdateValue()
		{
			// Uses the same formula as for materials, with this class's own Price field.
			Value = Price * Quantity;
		}

    }
}
