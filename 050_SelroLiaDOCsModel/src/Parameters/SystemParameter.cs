/*
 * Exposes a system-defined field of a reference object or hierarchy link as a parameter. Reads ask
 * the owning collection for the value by system type, writes go straight to the owner's
 * SystemFields, and the server value always mirrors the current value. Only StartDate, EndDate,
 * IsActualRevision, AutoSelectRevision and IsStandaloneProduct defer to the base read-only rule;
 * every other system type is read-only.
 */
using System;

using SelroLia.DOCs.Common.Extensions;
using SelroLia.DOCs.Data;
using SelroLia.DOCs.Model.References;
using SelroLia.DOCs.Model.Structure;
using ParameterInfo = SelroLia.DOCs.Model.Structure.ParameterInfo;

namespace SelroLia.DOCs.Model.Parameters
{
	public class SystemParameter : Parameter
	{
		internal SystemParameter(ParameterCollection owner, ParameterInfo info)
			: base(owner, info)
		{
		}

		public override Boolean IsReadOnly
		{
			get
			{
				var systemType = this.ParameterInfo.SystemType;

				// Any system type outside these five returns true, so SetValue throws for it
				// before reaching either switch.
				if (systemType == SystemParameterType.StartDate ||
					systemType == SystemParameterType.EndDate ||
					systemType == SystemParameterType.IsActualRevision ||
					systemType == SystemParameterType.AutoSelectRevision ||
					systemType == SystemParameterType.IsStandaloneProduct)
					return base.IsReadOnly;

				return true;
			}
		}

		/// <summary>
		/// Reported as never null, even when the fetched value is null.
		/// </summary>
		public override Boolean IsNull => false;

		protected override Object GetValue()
		{
			return this.Owner.GetSystemParameterValue(this.ParameterInfo.SystemType);
		}

		protected override void SetValue(Object value)
		{
			if (this.IsReadOnly)
				throw new NotSupportedException();

			// The owner's type chooses which SystemFields receive the value; if the owner is
			// neither kind, the call returns without storing anything.
			if (this.Owner is ReferenceObjectParameters referenceObjectParameters)
			{
				var systemFields = referenceObjectParameters.Object.SystemFields;

				switch (this.ParameterInfo.SystemType)
				{
					case SystemParameterType.StartDate:
						// Casts unbox directly, so a value of another type throws; null is
						// accepted only by the nullable date casts.
						systemFields.StartDate = (DateTime?)value;
						break;
					case SystemParameterType.EndDate:
						systemFields.EndDate = (DateTime?)value;
						break;
					case SystemParameterType.IsActualRevision:
						systemFields.IsActualRevision = (Boolean)value;
						break;
					case SystemParameterType.DesignContextId:
						systemFields.DesignContextId = (Int32)value;
						break;
					case SystemParameterType.OriginalId:
						systemFields.OriginalId = (Int32)value;
						break;
					case SystemParameterType.DeletedInDesignContext:
						systemFields.DeletedInDesignContext = (Boolean)value;
						break;
					case SystemParameterType.IsStandaloneProduct:
						systemFields.IsStandaloneProduct = (Boolean)value;
						break;
					default:
						throw new NotSupportedException(this.ParameterInfo.SystemType.EnumToString());
				}
			}
			else if (this.Owner is ComplexHierarchyLinkParameters enclosureLinkParameters)
			{
				var systemFields = enclosureLinkParameters.Link.SystemFields;

				// Links accept AutoSelectRevision, but IsActualRevision and IsStandaloneProduct
				// reach the default branch and throw here.
				switch (this.ParameterInfo.SystemType)
				{
					case SystemParameterType.StartDate:
						systemFields.StartDate = (DateTime?)value;
						break;
					case SystemParameterType.EndDate:
						systemFields.EndDate = (DateTime?)value;
						break;
					case SystemParameterType.DesignContextId:
						systemFields.DesignContextId = (Int32)value;
						break;
					case SystemParameterType.OriginalId:
						systemFields.OriginalId = (Int32)value;
						break;
					case SystemParameterType.DeletedInDesignContext:
						systemFields.DeletedInDesignContext = (Boolean)value;
						break;
					case SystemParameterType.AutoSelectRevision:
						systemFields.AutoSelectRevision = (Boolean)value;
						break;
					default:
						throw new NotSupportedException(this.ParameterInfo.SystemType.EnumToString());
				}
			}
		}

		protected override Object GetEmptyValue()
		{
			// Date types use DateTime.MinValue as their empty value rather than the type's
			// default.
			if (this.ParameterInfo.Type.IsDateTime)
				return DateTime.MinValue;

			return this.ParameterInfo.Type.DefaultValue;
		}

		protected override Object GetServerValue()
		{
			return this.GetValue();
		}

		/// <summary>
		/// Nothing is stored, because GetServerValue reads the live value again.
		/// </summary>
		protected override void SetServerValue(Object value)
		{
		}

		internal override Parameter Clone(ParameterCollection owner)
		{
			// The ParameterInfo is resolved again against the new owner's available parameters, so
			// the clone uses that collection's version.
			return new SystemParameter(owner, owner.AvailableParameters.GetActualParameterInfo(this.ParameterInfo));
		}

		protected internal override void SetTo(DynamicDataColumn dataColumn, Int32 row)
		{
			var value = this.GetValue();

			// Int32 columns get 0 for null and the Id for desktop or domain objects, so an object
			// with Id 42 writes 42; other values fall through to SetWrappedValue.
			if (dataColumn is Int32DynamicDataColumn int32Column)
			{
				if (value == null)
				{
					int32Column.SetValue(row, 0);
					return;
				}

				if (value is DesktopObject desktopObject)
				{
					int32Column.SetValue(row, desktopObject.Id);
					return;
				}

				if (value is DomainObject domainObject)
				{
					int32Column.SetValue(row, domainObject.Id);
					return;
				}
			}

			dataColumn.SetWrappedValue(row, value);
		}

		public override TypeCode GetTypeCode()
		{
			var value = this.GetValue();

			// A boxed DateTime reports TypeCode.DateTime; other non-null values report Object, and
			// null reports Empty.
			if (value is IConvertible convertible)
				return convertible.GetTypeCode();

			if (value != null)
				return TypeCode.Object;

			return TypeCode.Empty;
		}
	}
}
