/*
 * Maps the controller's current step to the header text shown for it, reading localized strings
 * from the resource table.
 */
using System;
using System.Windows.Data;
using System.Globalization;

using StepType = ZentralAudiometer.Core.CentralAudiometerController.StepType;
using ZentralAudiometer.Core;
using ZentralAudiometer.Properties;

namespace ZentralAudiometer
{
    public class StepToHeaderTextConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            switch ((StepType)value)
            {
                // None returns an empty string instead of a resource, so the header is blank for
                // that step.
                case StepType.None:
                    return "";
                case StepType.Instruction:
                    return Resources.S00013;
                case StepType.Headphone:
                    return Resources.S00020;
                case StepType.OrderAuditiv:
                    return Resources.S00055;
                case StepType.Pitch:
                    return Resources.S00056;
                case StepType.Sequence:
                    return Resources.S00057;
                case StepType.Analysis:
                    return Resources.S00048;
                // A step value not listed here throws NotSupportedException, so each new StepType
                // member needs its own case.
                default:
                    throw new NotSupportedException();
            }
        }

        /// <summary>
        /// Throws on any write-back, so bind this converter OneWay only.
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
