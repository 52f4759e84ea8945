/*
 * Holds parameters for copying objects: a mode, a set of flags, a reference id, the object ids, a
 * class id remapping, an optional parent id and a comment. The four bool properties keep no state
 * of their own. Each reads or writes one bit of Options, so only Options is serialized and the
 * bools follow it after deserialization.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace SelroLia.DOCs.Data
{
	[DataContract]
	public class CopyObjectsParameters
	{
		/// <summary>
		/// Each value is a distinct bit, so flags combine; e.g. CopyChildren | CheckedIn is 5.
		/// </summary>
		[DataContract]
		[Flags]
		public enum CopyObjectsParametersOptions
		{
			[EnumMember]
			None = 0,
			[EnumMember]
			CopyChildren = 1,
			[EnumMember]
			CopyLinkedObjects = 2,
			[EnumMember]
			CheckedIn = 4,
			[EnumMember]
			IsCreateDuplicate = 8,
		}

        [DataMember(Order = 1, EmitDefaultValue = false)]
        public virtual CopyObjectsMode Mode { get; set; }

        [DataMember(Order = 2, EmitDefaultValue = false)]
        public virtual CopyObjectsParametersOptions Options { get; set; }

		/// <summary>
		/// True only when every bit of option is set; passing None, which is 0, always gives true.
		/// </summary>
		private bool GetOptionValue(CopyObjectsParametersOptions option) => (Options & option) == option;

		/// <summary>
		/// Setting ORs the bit in; clearing ANDs with its complement and leaves other bits alone;
		/// e.g. Options 5 with CheckedIn cleared becomes 1.
		/// </summary>
		private void SetOptionValue(CopyObjectsParametersOptions option, bool value)
		{
			if (value)
				Options |= option;
			else
				Options &= ~option;
		}

		public bool CopyChildren
		{
			get => GetOptionValue(CopyObjectsParametersOptions.CopyChildren);
			set => SetOptionValue(CopyObjectsParametersOptions.CopyChildren, value);
		}

		public bool CopyLinkedObjects
		{
			get => GetOptionValue(CopyObjectsParametersOptions.CopyLinkedObjects);
			set => SetOptionValue(CopyObjectsParametersOptions.CopyLinkedObjects, value);
		}

		[DataMember(Order = 3, EmitDefaultValue = false)]
		public virtual int ReferenceId { get; set; }

		[DataMember(Order = 4, EmitDefaultValue = false)]
		public virtual List<int> Objects { get; set; }

		[DataMember(Order = 5, EmitDefaultValue = false)]
		public virtual Dictionary<int, int> ChangeClassMap { get; set; }

		[DataMember(Order = 6, EmitDefaultValue = false)]
		public virtual int? ParentId { get; set; }

		/// <summary>
		/// A string's default is null, so this empty initial value is still written despite
		/// EmitDefaultValue = false.
		/// </summary>
		[DataMember(Order = 7, EmitDefaultValue = false)]
		public virtual string Comment { get; set; } = string.Empty;

		public bool CheckedIn
		{
			get => GetOptionValue(CopyObjectsParametersOptions.CheckedIn);
			set => SetOptionValue(CopyObjectsParametersOptions.CheckedIn, value);
		}

		/// <summary>
		/// This has no DataMember attribute, so it is not part of the data contract and is not
		/// serialized.
		/// </summary>
		public int CopySettingsUserId { get; set; }

		public bool IsCreateDuplicate
		{
			get => GetOptionValue(CopyObjectsParametersOptions.IsCreateDuplicate);
			set => SetOptionValue(CopyObjectsParametersOptions.IsCreateDuplicate, value);
		}
	}
}
