/*
 * Describes the style for actions of one status in a process monitor style set. The status it
 * serves is read from a stored integer field. Match compares an action's status against that
 * field, and ProcessMonitorStyleObject uses it to pick a style. The two overrides supply default
 * settings for four chart parts and for one label. The label reuses the GlobalPlan color, so the
 * visual settings must be available before the label settings are built.
 */
using System;
using System.Collections.Generic;

using SelroLia.DOCs.Model.References.ActiveAction;
using SelroLia.DOCs.Model.ScheduleChart.Styles;

namespace SelroLia.DOCs.Model.References.Styles.ProcessMonitor
{
    public class ActionStyleObject : BaseElementStyleObject
    {
        /// <summary>
        /// The unchecked cast is required because these literals exceed int.MaxValue; the bits are
        /// kept as they are, and the resulting int value is negative.
        /// </summary>
        private const int LavenderColor = unchecked((int)0xFFE6E6FA);
        private const int LimeGreenColor = unchecked((int)0xFF32CD32);
        private const int TransparentColor = 0xFFFFFF;

        /// <summary>
        /// True only when status equals the stored ElementStatus, which is read again from the
        /// field on every call.
        /// </summary>
        public bool Match(ActiveActionReferenceObject.StatusTypes status) => status == ElementStatus;

        /// <summary>
        /// Every entry sets CanChangeIsVisible and CanChangeSize to false. GlobalPlan also locks
        /// its border parameters and radius, and Frame locks its color and radius.
        /// </summary>
        protected override Dictionary<VisualType, VisualSetting> CreateVisualSettings() =>
            new Dictionary<VisualType, VisualSetting>
            {
                {
                    VisualType.Background,
                    new VisualSetting(true, LimeGreenColor, 0, 5, TransparentColor) 
                    { 
                        CanChangeIsVisible = false, 
                        CanChangeSize = false,
                    }
                },
                {
                    VisualType.GlobalPlan,
                    new VisualSetting(true, LavenderColor, 0, 0, TransparentColor)
                    {
                        CanChangeIsVisible = false,
                        CanChangeSize = false,
                        CanChangeBorderParams = false,
                        CanChangeRadius = false,
                    }
                },
                {
                    VisualType.GlobalFact,
                    new VisualSetting(true, LimeGreenColor, 0, 1, TransparentColor) 
                    { 
                        CanChangeIsVisible = false, 
                        CanChangeSize = false,
                    }
                },
                {
                    VisualType.Frame,
                    new VisualSetting(false, LimeGreenColor, 0, 0, TransparentColor) 
                    { 
                        CanChangeIsVisible = false, 
                        CanChangeColor = false, 
                        CanChangeSize = false, 
                        CanChangeRadius = false, 
                    }
                },
            };

        protected override Dictionary<Tuple<VisualType, LabelType>, LabelSetting> CreateLabelSettings()
        {
            // The label takes its color from the GlobalPlan visual setting, not from LavenderColor
            // directly, so the End label follows whatever GetVisualSettings returns for that part.
            VisualSetting globalPlanVisualSetting = GetVisualSettings()[VisualType.GlobalPlan];

            return new Dictionary<Tuple<VisualType, LabelType>, LabelSetting>
            {
                {
                    GenerateLabelKey(VisualType.GlobalPlan, LabelType.End), 
                    new LabelSetting(true, globalPlanVisualSetting.Color, 0)
                        {CanChangeSize = false}
                }
            };
        }

        internal ActionStyleObject(StyleSetsReference reference) : base(reference)
        {
        }

        /// <summary>
        /// Any stored integer converts to the enum, even one that names no defined status; Match
        /// then succeeds only for a caller that passes that same value.
        /// </summary>
        public ActiveActionReferenceObject.StatusTypes ElementStatus =>
            (ActiveActionReferenceObject.StatusTypes)this[ActionStyleFieldKeys.ElementStatus].GetInt32();

        public class ActionStyleFieldKeys
        {
            public static readonly Guid ElementStatus = new Guid("4C89341F-7A69-48EC-9FA2-6BBFB2B9B30B");
        }
    }
}
