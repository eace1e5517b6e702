/*
 * Wraps a ReportingControlItemTypes value in a Freezable with a dependency property, so the value
 * can be set from XAML and written out as text. The attached type converter parses an enum name
 * string into a new GadgetTypeItem and turns an item back into its enum name. It also offers a
 * fixed list of fourteen enum values as standard values. The same converter class serves as a WPF
 * binding value converter: Convert yields the item's ToString, and ConvertBack parses a string the
 * same way ConvertFrom does.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace PELVOVAN.Reporting.Controls.Wpf
{
	[TypeConverter(typeof(GadgetTypeItemConverter))]
	public class GadgetTypeItem : Freezable
	{
		/// <summary>
		/// Registered under the name "GadgetType" with Waveform as the metadata default; both
		/// constructors also assign the value explicitly.
		/// </summary>
		private static readonly DependencyProperty GadgetTypeProperty = DependencyProperty.Register("GadgetType", typeof(ReportingControlItemTypes), typeof(GadgetTypeItem), new PropertyMetadata(ReportingControlItemTypes.Waveform));

		[EditorBrowsable(EditorBrowsableState.Always)]
		[NotifyParentProperty(true)]
		public ReportingControlItemTypes GadgetType
		{
			get
			{
				return (ReportingControlItemTypes)GetValue(GadgetTypeProperty);
			}
			set
			{
				SetValue(GadgetTypeProperty, value);
			}
		}

		public GadgetTypeItem()
		{
			GadgetType = ReportingControlItemTypes.Waveform;
		}

		public GadgetTypeItem(ReportingControlItemTypes reportingControlType)
		{
			GadgetType = reportingControlType;
		}

		/// <summary>
		/// Enum.GetName returns null for a numeric value that has no named member, so this can
		/// return null.
		/// </summary>
		public override string ToString()
		{
			return Enum.GetName(typeof(ReportingControlItemTypes), GadgetType);
		}

		/// <summary>
		/// Freezable cloning calls this to get a blank instance and then copies the dependency
		/// property values onto it.
		/// </summary>
		protected override Freezable CreateInstanceCore()
		{
			return new GadgetTypeItem();
		}
	}

	[ValueConversion(typeof(GadgetTypeItem), typeof(string))]
	public class GadgetTypeItemConverter : TypeConverter, IValueConverter
	{
		/// <summary>
		/// Holds raw ReportingControlItemTypes values, not GadgetTypeItem instances. It is built
		/// once in the static constructor and shared by every converter instance.
		/// </summary>
		private static ArrayList _availableEntries;

		static GadgetTypeItemConverter()
		{
			_availableEntries = new ArrayList(new ReportingControlItemTypes[]
			{
				ReportingControlItemTypes.Waveform,
				ReportingControlItemTypes.Marker,
				ReportingControlItemTypes.MarkerNumber,
				ReportingControlItemTypes.MarkerDetails,
				ReportingControlItemTypes.MarkerTimecode,
				ReportingControlItemTypes.Timecode,
				ReportingControlItemTypes.Vty,
				ReportingControlItemTypes.HumanClock,
				ReportingControlItemTypes.Footage,
				ReportingControlItemTypes.Date,
				ReportingControlItemTypes.None,
				ReportingControlItemTypes.MarkerNumberLarge,
				ReportingControlItemTypes.TimecodeLarge,
				ReportingControlItemTypes.TimecodeEBU
			});
		}

		public override bool GetStandardValuesSupported(ITypeDescriptorContext context)
		{
			return true;
		}

		public override StandardValuesCollection GetStandardValues(ITypeDescriptorContext context)
		{
			// A new collection is wrapped around the shared list on each call.
			TypeConverter.StandardValuesCollection standardValuesCollection = new TypeConverter.StandardValuesCollection(_availableEntries);
			return standardValuesCollection;
		}

		public override bool CanConvertFrom(ITypeDescriptorContext context, Type sourceType)
		{
			return sourceType == typeof(string) || base.CanConvertFrom(context, sourceType);
		}

		public override object ConvertFrom(ITypeDescriptorContext context, CultureInfo culture, object value)
		{
			if (value is string)
			{
				try
				{
					// This Enum.Parse overload is case-sensitive: "Marker" yields an item whose
					// GadgetType is Marker, while "marker" or an empty string throws. Any parse
					// failure is rethrown as a general Exception that carries the original as its
					// inner exception.
					ReportingControlItemTypes reportingControlType = (ReportingControlItemTypes)Enum.Parse(typeof(ReportingControlItemTypes), (string)value);
					return new GadgetTypeItem(reportingControlType);
				}
				catch (Exception ex)
				{
					throw new Exception(string.Format("ConvertFrom: Cannot convert [{0}] of type [{1}] to ReportingControlItemTypes!\r\nException was [{2}].", value, value.GetType(), ex.Message), ex);
				}
			}

			// Non-string input falls through to the base TypeConverter, which throws
			// NotSupportedException.
			return base.ConvertFrom(context, culture, value);
		}

		public override bool CanConvertTo(ITypeDescriptorContext context, Type destinationType)
		{
			if (destinationType == typeof(string))
			{
				return true;
			}

			return base.CanConvertTo(context, destinationType);
		}

		public override object ConvertTo(ITypeDescriptorContext context, CultureInfo culture, object value, Type destinationType)
		{
			if (destinationType == null)
			{
				throw new ArgumentNullException("destinationType");
			}

			// Any GadgetTypeItem is returned as its enum name string, whatever destinationType was
			// requested.
			if (value is GadgetTypeItem gadgetTypeItem)
			{
				return Enum.GetName(typeof(ReportingControlItemTypes), gadgetTypeItem.GadgetType);
			}

			return base.ConvertTo(context, culture, value, destinationType);
		}

		/// <summary>
		/// targetType and parameter are ignored; a GadgetTypeItem gives its enum name through its
		/// ToString override.
		/// </summary>
		public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
		{
			if (value == null)
			{
				throw new ArgumentNullException("value", "Value cannot be [null]!");
			}

			return value.ToString();
		}

		public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
		{
			if (value is string)
			{
				try
				{
					ReportingControlItemTypes reportingControlType = (ReportingControlItemTypes)Enum.Parse(typeof(ReportingControlItemTypes), (string)value);
					return new GadgetTypeItem(reportingControlType);
				}
				catch (Exception ex)
				{
					throw new Exception(string.Format("ConvertFrom: Cannot convert [{0}] of type [{1}] to ReportingControlItemTypes!\r\nException was [{2}].", value, value.GetType(), ex.Message), ex);
				}
			}

			// Non-string input yields null rather than an exception.
			return null;
		}
	}
}
