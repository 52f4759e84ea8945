/*
 * Holds a maintenance schedule: which TaskType flags to run, the time of day, the weekdays, and
 * backup settings, serializable by both DataContract and XML serializers. Days holds one flag per
 * DayOfWeek value, indexed by its numeric value (Sunday = 0). The constructor and the
 * deserializing hook both start Days at Monday to Friday. CanRun needs at least one task and one
 * day.
 */
using System;
using System.Linq;
using System.Runtime.Serialization;
using System.Text;
using System.Xml.Serialization;

namespace SelroLia.DOCs.ServerConfig
{
	[Serializable]
	[DataContract]
	public class TasksConfig
	{
		/// <summary>
		/// Only the time part is used; the default is 23:00:00.
		/// </summary>
		[XmlIgnore]
		internal DateTime _timeOfDay = new DateTime(1, 1, 1, 23, 0, 0);

		[DataMember(Order = 1, EmitDefaultValue = false)]
		[XmlAttribute("tasks")]
		public virtual TaskType Tasks { get; set; }

		public TasksConfig()
		{
			Tasks = TaskType.Backup |
							TaskType.RegenerateIndexes |
							TaskType.Shrink |
							TaskType.RefreshAccesses |
							TaskType.DisableUnusedIndexes |
							TaskType.GatherStatistics;
			SetDefaultDays();
		}

		[DataMember(Order = 7, EmitDefaultValue = false)]
		[XmlAttribute("days")]
		public bool[] Days { get; set; }

		/// <summary>
		/// DataContract deserialization skips the constructor, so this sets the default days before
		/// members are read; a stored Days then replaces them.
		/// </summary>
		[OnDeserializing]
		private void OnDeserializing(StreamingContext context)
		{
			SetDefaultDays();
		}

		[DataMember(Order = 2, EmitDefaultValue = false)]
		[XmlAttribute("time")]
		public virtual DateTime TimeOfDay
		{
			get { return _timeOfDay; }
			// Drops the date and sub-second parts, so any value at 07:30:15.500 is stored as
			// 07:30:15.
			set { _timeOfDay = new DateTime(1, 1, 1, value.Hour, value.Minute, value.Second); }
		}

		[DataMember(Order = 3, EmitDefaultValue = false)]
		[XmlAttribute("backupPath")]
		public virtual string BackupPath { get; set; }

		[DataMember(Order = 4, EmitDefaultValue = false)]
		[XmlAttribute("backupFormat")]
		public virtual string BackupFormat { get; set; }

		[DataMember(Order = 5, EmitDefaultValue = false)]
		[XmlAttribute("backupCompression")]
		public virtual bool BackupCompression { get; set; }

		[DataMember(Order = 6, EmitDefaultValue = false)]
		[XmlAttribute("backupCompressionOption")]
		public virtual string BackupCompressionOption { get; set; }

		/// <summary>
		/// config[DayOfWeek.Monday] reads Days[1].
		/// </summary>
		public bool this[DayOfWeek day]
		{
			get { return Days[(int)day]; }
			set { Days[(int)day] = value; }
		}

		[XmlIgnore]
		public bool CanRun
		{
			get
			{
				return Tasks != TaskType.None && Days.Any(d => d);
			}
		}

		public override string ToString()
		{
			var result = new StringBuilder();

			result.Append($"TasksConfig: {Tasks.ToString()} at {_timeOfDay:T}");

			bool isFirst = true;
			for (int i = 0; i < Days.Length; i++)
			{
				if (Days[i])
				{
					// With Monday and Friday set, this appends " on Monday, Friday".
					result.Append(isFirst ? " on " : ", ");
					result.Append((DayOfWeek)i);
					isFirst = false;
				}
			}

			return result.ToString();
		}

		[XmlIgnore]
		public bool IsEmptyDays
		{
			// True when Days cannot back the indexer.
			get { return (Days == null) || (Days.Length != 7); }
		}

		public void SetDefaultDays()
		{
			Days = new[]
				{
					false,
					true,
					true,
					true,
					true,
					true,
					false,
				};
		}
	}
}
