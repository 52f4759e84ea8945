/*
 * Groups one deadlock's locked resources with its ordinary and victim processes. AnalyzeProcesses
 * links each resource to those processes. Only the three lists are data members.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.Xml.Serialization;
using SelroLia.DOCs.Common;
using SelroLia.DOCs.DatabaseToolkit.Deadlocks;

namespace SelroLia.DOCs.DatabaseToolkit
{
	[Serializable]
	[DataContract]
	[XmlRoot("DeadlockInfo")]
	public class ToolkitDeadlockInformation : ToolkitBaseItem, ICloneable
	{
		[DataMember(Order = 100, EmitDefaultValue = false)]
		public virtual List<ItemLock> LockedResources { get; set; }
		[DataMember(Order = 101, EmitDefaultValue = false)]
		public virtual List<DeadlockProcess> ProcessList { get; set; }
		[DataMember(Order = 102, EmitDefaultValue = false)]
		public virtual List<DeadlockProcess> VictimProcessList { get; set; }

		public override object Clone()
		{
			return new ToolkitDeadlockInformation
			{
				LockedResources = CloneHelper.Clone(this.LockedResources, false) as List<ItemLock>,
				ProcessList = CloneHelper.Clone(this.ProcessList, false) as List<DeadlockProcess>,
				VictimProcessList = CloneHelper.Clone(this.VictimProcessList, false) as List<DeadlockProcess>
			};
		}
		/// <summary>
		/// Each locked resource is cleared first and then offered every ordinary process, followed
		/// by every victim process. This means calling this again rebuilds the links from a cleared
		/// state. Null lists are skipped.
		/// </summary>
		public void AnalyzeProcesses()
		{
			LockedResources?.ForEach(lockedResource =>
			{
				lockedResource.ClearProcesses();
				InternalAnalyzeProcesses(lockedResource, ProcessList);
				InternalAnalyzeProcesses(lockedResource, VictimProcessList);
			});
		}

		/// <summary>
		/// A null process list leaves the resource unchanged.
		/// </summary>
		private static void InternalAnalyzeProcesses(ItemLock lockedResource, List<DeadlockProcess> processes)
		{
			processes?.ForEach(process =>
			{
				lockedResource.AnalyzeProcess(process);
			});
		}
	}
}
