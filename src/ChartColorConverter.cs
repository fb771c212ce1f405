/*
 * Value converters for the chart legend: two turn a four-byte colour array into a SolidColorBrush,
 * and one turns a packed channel key into readable text. The byte order and key packing mirror how
 * ChartViewModel builds its channel colour entries, so the three must change together.
 */
using System;
using System.Windows.Data;
using System.Windows.Media;
using System.Globalization;

namespace JSFFileViewer
{
    public class ChartColorConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            byte[] bytes = (byte[])value;
            if (bytes != null && bytes.Length == 4)
            {
                // Bytes are stored blue, green, red, alpha, the order ChartViewModel writes them
                // in, so index 3 is alpha and index 0 is blue. A null array or any other length
                // yields null.
                return new SolidColorBrush(Color.FromArgb(bytes[3], bytes[2], bytes[1], bytes[0]));
            }
            return null;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
    public class ChartColorConverterText : IValueConverter
        {
            public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
            {
                byte[] bytes = (byte[])value;
                if (bytes != null && bytes.Length == 4)
                {
                    return new SolidColorBrush(Color.FromArgb(bytes[3], bytes[2], bytes[1], bytes[0]));
                }
                return null;
            }

            public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
            {
                throw new NotImplementedException();
            }
        }

    public class ChartSubsystemChannelIdConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            int nSubsystemChannel = (int)value;
            // The high byte is the subsystem and the low byte the channel, matching
            // ChartViewModel.GetChannelIdx; for example 515 (0x0203) becomes "Sub 2 Chan 3".
            return "Sub " + ((nSubsystemChannel >> 8) & 0xff).ToString() + " Chan " + (nSubsystemChannel & 0xff).ToString();
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
