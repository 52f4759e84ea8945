/*
 * Base object for a task's resource link: it holds the linked resource, the quantity, a computed
 * value and a spending type. It routes the quantity and the subclasses' rate and price fields to
 * computing parameters. UpdateValue does nothing here; the labour, material and spending
 * subclasses override it. Saving an object under edit makes its master task recompute costs in the
 * task's save set.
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
	/// <summary>
	/// Описывает справочный объект 'Оъект обеспечения задач ресурсами'.
	/// </summary>
	public class ResourceLinkReferenceObject : SpecialReferenceObject<ResourceLinkReference>
	{
		#region Constructors

		internal ResourceLinkReferenceObject(ResourceLinkReference reference) : base(reference)
		{
		}

		#endregion

		#region Fields

		public static class Fields
		{
			public static readonly Guid Resource = new Guid("4a3bf9e9-3cae-40c3-a731-141199711f04");
			public static readonly Guid Quantity = new Guid("36c93524-b6eb-48fb-9499-8aa8100fbcf1");
			public static readonly Guid Value = new Guid("1f6ce71c-0968-4bdd-a02d-10b226c9330f");
			public static readonly Guid SpendingType = new Guid("a8d2c6aa-55e3-4235-936c-d4c9079c167f");
		}

        #endregion

        #region Properties

        public ResourceReferenceObject Resource
		{
			get { return Links.ToOne[Fields.Resource].LinkedObject as ResourceReferenceObject; }
			set { Links.ToOne[Fields.Resource].SetLinkedObject(value); }
		}

		public double Quantity
		{
			get { return this[Fields.Quantity].GetDouble(); }
			set { this[Fields.Quantity].Value = value; }
		}

		public double Value
		{
			get { return this[Fields.Value].GetDouble(); }
			set { this[Fields.Value].Value = value; }
		}

		public int SpendingValueType
		{
			get { return this[Fields.SpendingType].GetInt32(); }
			set { this[Fields.SpendingType].Value = value; }
		}

		#endregion

		#region Parameters

		protected override ReferenceObjectParameters CreateParameters()
		{
			return new Parameters(this);
		}

		private class Parameters : ReferenceObjectParameters
		{
			public Parameters(ResourceLinkReferenceObject owner) : base(owner)
			{
			}

			protected override Parameter CreateParameter(ParameterInfo info)
			{
				// Quantity, employment, basic rate and both price fields get a
				// ResourceLinkComputingParameter; every other field gets the default parameter
				// from the base.
				if (info.Guid == Fields.Quantity ||
					info.Guid == LabourResourceLinkObject.LabourFields.Employment ||
					info.Guid == LabourResourceLinkObject.LabourFields.BasicRate ||
					info.Guid == MaterialResourceLinkObject.MaterialFields.Price ||
					info.Guid == SpendingResourceLinkObject.SpendingFields.Price)
				{
					return new ResourceLinkComputingParameter(this, info);
				}
				return base.CreateParameter(info);
			}
		}

		#endregion

		/// <summary>
		/// Subclasses override this to recompute Value from their own fields.
		/// </summary>
		public virtual void UpdateValue()
		{
			// Пустая реализация
		}

		public BaseTaskObject BaseTask
		{
			get { return MasterObject as BaseTaskObject; }
		}

		protected override void OnSave(bool isAdded)
		{
			base.OnSave(isAdded);
			// Runs after the base save. If the task has no save set, one is created first, and
			// then SaveSet is passed to UpdateCosts.
			if (BaseTask != null && Changing)
			{
				if (BaseTask.SaveSet == null)
					BaseTask.CreateSaveSet();

				BaseTask.UpdateCosts(BaseTask.SaveSet);
			}
		}
	}
}
