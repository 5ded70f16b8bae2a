/*
 * Turns a test status into a localized message string from the resource table, for one-way display
 * in a binding.
 */
using System;
using System.Globalization;
using System.Windows.Data;

using StatusType = ZentralAudiometer.Core.CentralAudiometerTest.StatusType;
using ZentralAudiometer.Core;
using ZentralAudiometer.Properties;

namespace ZentralAudiometer
{
    public class StatusToMessageTextConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Each of the eight listed statuses maps to its own resource string. Any other value,
            // such as an undefined integer cast to StatusType, throws NotSupportedException
            // instead of showing empty text.
            switch ((StatusType)value)
            {
                case StatusType.Canceled:
                    return Resources.S00058;
                case StatusType.DurationStop:
                    return Resources.S00059;
                case StatusType.MaxErrorStop:
                    return Resources.S00060;
                case StatusType.MaxItemsStop:
                    return Resources.S00061;
                case StatusType.MinIsiStop:
                    return Resources.S00062;
                case StatusType.None:
                    return Resources.S00063;
                case StatusType.Running:
                    return Resources.S00064;
                case StatusType.DemoStop:
                    return Resources.S00204;
                default:
                    throw new NotSupportedException();
            }
        }

        /// <summary>
        /// A TwoWay binding would throw on the first write-back, so this converter only works one
        /// way.
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
