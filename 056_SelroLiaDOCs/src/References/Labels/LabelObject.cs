/*
 * Represents a label attached to a project element (its master object) and works out the label's
 * effective date. That date is either the stored fixed date or the master's start or end date
 * shifted by a delay in work time. The result is cached behind a dirty flag. The flag is raised by
 * the constructor's subscription to the master's parameter changes, by date-related edits in
 * OnParameterChanged, and by OnSave. OnParameterChanged also keeps the two delay parameters
 * converted into each other and stops the name and the date from sharing one text position.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using SelroLia.DOCs.Common;
using SelroLia.DOCs.Model;
using SelroLia.DOCs.Model.Parameters;
using SelroLia.DOCs.Model.References;
using SelroLia.DOCs.Model.References.TableSections;
using SelroLia.DOCs.Model.Charts;
using SelroLia.DOCs.Model.References.Links;
using SelroLia.DOCs.Model.References.Links.Extensions;
using SelroLia.DOCs.References.ProjectManagement;
using SelroLia.DOCs.References.StyleSets;
using SelroLia.DOCs.Resources;
using SelroLia.DOCs.Resources.Strings;
using SelroLia.DOCs.Utils;

// ReSharper disable once CheckNamespace
namespace SelroLia.DOCs.References.Labels
{
	/// <summary>
	/// Parameters are reached by the Guids in FieldKeys and the style link by RelationKeys; the
	/// typed properties below only cast the indexed parameter.
	/// </summary>
	public class LabelObject : SpecialReferenceObject<LabelsReference>
	{
		// Guid'ы, с помощью которых можно обратиться к параметрам.
		/// <summary>
		/// Guid'ы, с помощью которых можно обратиться к параметрам.
		/// </summary>
		public class FieldKeys
		{
			/// <summary>
			/// Имя
			/// </summary>
			public static readonly Guid Name = new Guid("2bb40013-1e85-4f6e-85c6-92145487ab31");
			/// <summary>
			/// Фиксированная дата
			/// </summary>
			public static readonly Guid IsFixed = new Guid("1b8f3f46-b179-4497-9a8f-610ba0181349");
			/// <summary>
			/// Дата
			/// </summary>
			public static readonly Guid FixedDate = new Guid("2283c5fe-5cc6-43b9-b486-6abb1bc8181c");
			/// <summary>
			/// Сдвиг
			/// </summary>
			public static readonly Guid Delay = new Guid("7e79a6f5-4db3-4b58-959f-9f3f4e571cd2");
			/// <summary>
			/// Сдвиг (в шагах планирования)
			/// </summary>
			public static readonly Guid DelayInDays = new Guid("f8b6389b-d477-4b00-b1fa-e51006b48eb1");
			/// <summary>
			/// Привязка
			/// </summary>
			public static readonly Guid DependFrom = new Guid("e31c7a13-665c-44cc-aa16-c024b95b0642");
			/// <summary>
			/// Вывести имя
			/// </summary>
			public static readonly Guid ShowNamePosition = new Guid("a796e705-ce86-4c63-b4a0-ec9bf9cf30a3");
			/// <summary>
			/// Вывести дату
			/// </summary>
			public static readonly Guid ShowDatePosition = new Guid("05c67b19-17ea-4736-95d0-a3632031fea7");
			/// <summary>
			/// Цвет (вместо этого параметра целевой объект должен иметь стиль)
			/// </summary>
			public static readonly Guid ColorValue = new Guid("97251737-4feb-4726-b9fc-149579f04662");
			/// <summary>
			/// Фигура (вместо этого параметра целевой объект должен иметь стиль)
			/// </summary>
			public static readonly Guid Shape = new Guid("cd17f211-ffe8-45fe-b951-76af362ae737");
		}

		/// <summary>
		/// Guid'ы, с помощью которых можно обратиться к отношениям.
		/// </summary>
		public class RelationKeys
		{
			/// <summary>
			/// Стиль оформления этапа
			/// </summary>
			public static readonly Guid StyleSet = new Guid("9d847e05-a0f8-4c60-8a44-ff001c31518f");
		}

		/// <summary>
		/// Класс, к которому относится данный объект.
		/// </summary>
		/// <seealso cref="LabelsType"/>
		/// <seealso cref="LabelsTypes"/>
		public new LabelsType Class => (LabelsType)base.Class;

		/// <summary>
		/// Параметр 'Имя'.
		/// </summary>
		public StringParameter Name => (StringParameter)this[FieldKeys.Name];

		/// <summary>
		/// Параметр 'Фиксированная дата'.
		/// </summary>
		public BooleanParameter IsFixed => (BooleanParameter)this[FieldKeys.IsFixed];

		/// <summary>
		/// Параметр 'Дата'.
		/// </summary>
		public DateTimeParameter FixedDate => (DateTimeParameter)this[FieldKeys.FixedDate];

		/// <summary>
		/// Параметр 'Сдвиг'.
		/// </summary>
		public Int64Parameter Delay => (Int64Parameter)this[FieldKeys.Delay];

		/// <summary>
		/// Параметр 'Сдвиг (в шагах планирования)'.
		/// </summary>
		public Int32Parameter DelayInDays => (Int32Parameter)this[FieldKeys.DelayInDays];

		/// <summary>
		/// Параметр 'Привязка'.
		/// </summary>
		public Int32Parameter DependFrom => (Int32Parameter)this[FieldKeys.DependFrom];

		/// <summary>
		/// Параметр 'Вывести имя'.
		/// </summary>
		public Int32Parameter ShowNamePosition => (Int32Parameter)this[FieldKeys.ShowNamePosition];

		/// <summary>
		/// Параметр 'Вывести дату'.
		/// </summary>
		public Int32Parameter ShowDatePosition => (Int32Parameter)this[FieldKeys.ShowDatePosition];

		/// <summary>
		/// Параметр 'Цвет (вместо этого параметра целевой объект должен иметь стиль)'.
		/// </summary>
		public Int32Parameter ColorValue => (Int32Parameter)this[FieldKeys.ColorValue];

		/// <summary>
		/// Параметр 'Фигура (вместо этого параметра целевой объект должен иметь стиль)'.
		/// </summary>
		public Int32Parameter Shape => (Int32Parameter)this[FieldKeys.Shape];

		/// <summary>
		/// Отношение 'Стиль оформления этапа'.
		/// </summary>
		public StyleSetObject StyleSet
		{ 
			// The as cast yields null when nothing is linked or the linked object is not a
			// StyleSetObject.
			get => GetObject(RelationKeys.StyleSet) as StyleSetObject; 
			set => SetLinkedObject(RelationKeys.StyleSet, value); 
		}

		/// <summary>
		/// Raised only through RaiseParameterChanged, for parameters this object rewrites itself
		/// while handling another edit.
		/// </summary>
		public event ParameterChangedEventHandler ParameterChanged;

		/// <summary>
		/// GetFigure reads this table by entry position, so the order of these 17 entries fixes
		/// what each stored Shape number means.
		/// </summary>
		public static Dictionary<int, string> LabelFigures = new Dictionary<int, string>
		{
		{(int) ChartPointStyle.ArrowDown, Texts.ChartFigure_ArrowDown},
		{(int) ChartPointStyle.ArrowLeft, Texts.ChartFigure_ArrowLeft},
		{(int) ChartPointStyle.ArrowRight, Texts.ChartFigure_ArrowRight},
		{(int) ChartPointStyle.ArrowUp, Texts.ChartFigure_ArrowUp},
		{(int) ChartPointStyle.Cross, Texts.ChartFigure_Cross},
		{(int) ChartPointStyle.Circle, Texts.ChartFigure_Circle},
		{(int) ChartPointStyle.Clock, Texts.ChartFigure_Clock},
		{(int) ChartPointStyle.Diamon, Texts.ChartFigure_Diamon},
		{(int) ChartPointStyle.Flag, Texts.ChartFigure_Flag},
		{(int) ChartPointStyle.Null, Texts.ChartFigure_Null},
		{(int) ChartPointStyle.Plus, Texts.ChartFigure_Plus},
		{(int) ChartPointStyle.Square, Texts.ChartFigure_Square},
		{(int) ChartPointStyle.Star, Texts.ChartFigure_Star},
		{(int) ChartPointStyle.TriangleDown, Texts.ChartFigure_TriangleDown},
		{(int) ChartPointStyle.TriangleLeft, Texts.ChartFigure_TriangleLeft},
		{(int) ChartPointStyle.TriangleRight, Texts.ChartFigure_TriangleRight},
		{(int) ChartPointStyle.TriangleUp, Texts.ChartFigure_TriangleUp}
	};

		/// <summary>
		/// None makes GetActualDate return FixedDate; Start and End choose which master date the
		/// delay is added to.
		/// </summary>
		private enum RelativeTo
		{
			None,
			Start,
			End
		}

		/// <summary>
		/// Starts true from the constructor, so the first ActualDate read computes the value.
		/// </summary>
		private bool _changed;
		private DateTime _actualDate;

		/// <summary>
		/// Recomputes only when the flag is set, then clears it; between changes the cached date is
		/// returned.
		/// </summary>
		public DateTime ActualDate
		{
			get
			{
				if (_changed)
				{
					_actualDate = GetActualDate();
					_changed = false;
				}

				return _actualDate;
			}
		}

		/// <summary>
		/// The stored integer is cast straight to LabelTextPosition, and writing goes back through
		/// the integer parameter.
		/// </summary>
		internal LabelTextPosition NamePosition
		{
			get => (LabelTextPosition)ShowNamePosition.Value;
			set => ShowNamePosition.Value = (int)value;
		}

		internal LabelTextPosition DatePosition
		{
			get => (LabelTextPosition)ShowDatePosition.Value;
			set => ShowDatePosition.Value = (int)value;
		}

		public ProjectElement ProjectElement => MasterObject as ProjectElement;

		/// <summary>
		/// A fixed label, or an empty master work time manager, means no anchoring. DependFrom 0
		/// anchors to the start and 1 to the end; any other value also gives None.
		/// </summary>
		private RelativeTo Turn
		{
			get
			{
				if (IsFixed || ProjectElement.WorkTimeManager.IsEmpty)
					return RelativeTo.None;

				if (DependFrom == 0)
					return RelativeTo.Start;

				if (DependFrom == 1)
					return RelativeTo.End;

				return RelativeTo.None;
			}
		}

		/// <summary>
		/// Subscribes to the master so that its date or calendar edits invalidate the cached
		/// ActualDate.
		/// </summary>
		internal LabelObject(LabelsReference reference) : base(reference)
		{
			_changed = true;
			_actualDate = DateTime.MinValue;

			if (ProjectElement != null)
				ProjectElement.ParameterChanged += ProjectElement_ParameterChanged;
		}

		/// <summary>
		/// When planning in days, the master date is advanced by DelayInDays steps in the project's
		/// step unit. Otherwise it is advanced by Delay, stored as ticks; for example
		/// 36,000,000,000 ticks is one hour of work time.
		/// </summary>
		private DateTime GetActualDate()
		{
			if (Turn == RelativeTo.None)
				return FixedDate;

			DateTime masterDate = GetMasterDate();
			if (ProjectElement.Project != null && ProjectElement.Project.PlanInDays)
			{
				masterDate = PlanInStepWorktimeCalculator.CalcTaskEndTime(ProjectElement.WorkTimeManager, masterDate, (int) DelayInDays, ProjectElement.Project.PlanStepUnit);
			}
			else
			{
				masterDate = ProjectElement.WorkTimeManager.CalcTaskEndTime(masterDate, TimeSpan.FromTicks(Delay));
			}

			return masterDate;
		}

		private DateTime GetMasterDate()
		{
			// Anything but Start yields EndDate, including None, since OnParameterChanged calls
			// this without checking Turn.
			return Turn == RelativeTo.Start ? ProjectElement.StartDate : ProjectElement.EndDate;
		}

		/// <summary>
		/// Only marks the cache stale; the work happens on the next ActualDate read.
		/// </summary>
		internal void SetActualDateModified()
		{
			_changed = true;
		}

		/// <summary>
		/// Получить цвет
		/// </summary>
		public Color GetColor()
		{
			// ColorValue holds a packed 32-bit ARGB value.
			return Color.FromArgb(ColorValue.Value);
		}

		/// <summary>
		/// Получить фигуру
		/// </summary>
		public int GetFigure()
		{
			// Shape is an index into LabelFigures, not a ChartPointStyle. For example, 2 returns
			// the key of the third entry, ArrowRight. Negative values or values of 17 and above
			// return 0.
			int shapeValue = Shape;

			if (shapeValue < 0 || LabelFigures.Count <= shapeValue)
				return 0;

			return LabelFigures.ElementAt(shapeValue).Key;
		}

		/// <summary>
		/// Получить текст
		/// </summary>
		public string GetText(LabelTextPosition labelTextPosition)
		{
			// None yields empty text. The name is checked before the date, so a shared position
			// would show the name. The date is given as a short date when the project plans in
			// days, and as a full date and time otherwise.
			if (labelTextPosition == LabelTextPosition.None)
				return String.Empty;
			if (labelTextPosition == NamePosition)
				return Name.Value;
			if (labelTextPosition == DatePosition)
			{
				if (ProjectElement.Project != null && ProjectElement.Project.PlanInDays)
					return ActualDate.ToShortDateString();
				return ActualDate.ToString();
			}

			return String.Empty;
		}

		/// <summary>
		/// Looks up the style set reference through the storage found from this reference,
		/// returning null if it is absent, then resolves the style link against it with no load
		/// settings.
		/// </summary>
		public StyleSetObject GetStyleSetFromStaticCache()
		{
			StyleSetsReference styleSetReference = Reference.FindStorageInReference()?.Get(StyleSetsReference.ReferenceId, true) as StyleSetsReference;
			if (styleSetReference == null)
				return null;

			var styleSet = Links.ToOne[RelationKeys.StyleSet].GetObjectFromReference(styleSetReference, StaticReferenceLoadSettings.None, false) as StyleSetObject;

			return styleSet;
		}

		#region Переопределенные события

		/// <summary>
		/// A label newly added in prototype mode starts with its fixed date equal to the master's
		/// start date.
		/// </summary>
		protected override void OnBeginChanges(bool isAdded)
		{
			base.OnBeginChanges(isAdded);
			if (isAdded && Reference.PrototypeMode)
			{
				FixedDate.Value = ProjectElement.StartDate;
			}
		}

		/// <summary>
		/// Re-entry guard: the handler writes other parameters and may restore p, and each write
		/// comes back here; nested calls return early so the two delay values do not keep
		/// converting into each other.
		/// </summary>
		private bool _onParameterChange = false;

		protected override void OnParameterChanged(Parameter p, object oldValue)
		{
			base.OnParameterChanged(p, oldValue);
			// Name edits affect neither the date nor any other parameter.
			if (p == null || p.ParameterInfo.Guid == FieldKeys.Name)
				return;

			if (_onParameterChange)
				return;

			_onParameterChange = true;
			// These five parameters are the inputs of GetActualDate.
			if (p.ParameterInfo.Guid == FieldKeys.Delay
				|| p.ParameterInfo.Guid == FieldKeys.DelayInDays
				|| p.ParameterInfo.Guid == FieldKeys.DependFrom
				|| p.ParameterInfo.Guid == FieldKeys.FixedDate
				|| p.ParameterInfo.Guid == FieldKeys.IsFixed)
			{
				SetActualDateModified();
			}

			try
			{
				// Delay is accepted only when the project exists and does not plan in days. It is
				// then converted into DelayInDays from the current master date; otherwise the edit
				// is reverted to the old value.
				if (p.ParameterInfo.Guid == FieldKeys.Delay)
				{
					var projectElement = ProjectElement;
					if (projectElement?.Project != null && !projectElement.Project.PlanInDays)
					{
						DateTime masterDate = GetMasterDate();
						DelayInDays.Value = PlanInStepWorktimeCalculator.ConvertTimeSpanToDays(projectElement.WorkTimeManager, masterDate, TimeSpan.FromTicks(Delay.GetInt64()), projectElement.Project?.PlanStepUnit);
						RaiseParameterChanged(DelayInDays);
					}
					else
					{
						p.Value = oldValue;
					}
				}
				else if (p.ParameterInfo.Guid == FieldKeys.DelayInDays)
				{
					// DelayInDays is converted back to Delay ticks whenever a master exists,
					// whatever the planning mode; without a master the edit is reverted.
					var projectElement = ProjectElement;
					if (projectElement != null)
					{
						DateTime masterDate = GetMasterDate();
						Delay.Value = projectElement.WorkTimeManager.ConvertDaysToTimeSpan(masterDate, DelayInDays).Ticks;
						RaiseParameterChanged(Delay);
					}
					else
					{
						p.Value = oldValue;
					}

				}
				else if (p.ParameterInfo.Guid == FieldKeys.ShowDatePosition)
				{
					// Moving the date onto the slot the name occupies clears the name's position,
					// and subscribers are told about ShowNamePosition.
					if (DatePosition != LabelTextPosition.None)
					{
						if (NamePosition == DatePosition)
						{
							NamePosition = LabelTextPosition.None;
							RaiseParameterChanged(ShowNamePosition);
						}
					}
				}
				else if (p.ParameterInfo.Guid == FieldKeys.ShowNamePosition)
				{
					// The mirror rule: moving the name onto the date's slot clears the date's
					// position.
					if (NamePosition != LabelTextPosition.None)
					{
						if (NamePosition == DatePosition)
						{
							DatePosition = LabelTextPosition.None;
							RaiseParameterChanged(ShowDatePosition);
						}
					}
				}
			}
			finally
			{
				// Cleared even if a conversion throws, so later edits are not silently ignored.
				_onParameterChange = false;
			}
		}

		protected override void OnSave(bool isAdded)
		{
			base.OnSave(isAdded);
			// After saving, the LabelObject exposed as ChangingObject, if there is one, is marked
			// so it recomputes its date.
			if (ChangingObject is LabelObject labelObject)
			{
				labelObject.SetActualDateModified();
			}
		}

		protected void RaiseParameterChanged(Parameter parameter)
		{
			// Does nothing when no handler is attached.
			ParameterChanged?.Invoke(this, new ParameterChangedEventArgs(parameter.ParameterInfo));
		}

		private void ProjectElement_ParameterChanged(object sender, ParameterChangedEventArgs args)
		{
			// Every master parameter change invalidates the date, because the handler does not
			// check which parameter changed.
			SetActualDateModified();
		}
		#endregion
	}
}
