/*
 * Stores fifteen GadgetTypeItem values as dependency properties, slots 0 to 14, each with a
 * wrapper property that only forwards to GetValue and SetValue. Because GadgetTypeItem is itself a
 * Freezable, a change to the GadgetType of an item held in a slot raises this object's Changed
 * event. Freezing this object also freezes the items in its slots, and Clone copies those items
 * deeply. The constructor gives each slot its own item and starting type, and CreateInstanceCore
 * supplies the blank instance that Freezable's copy methods then fill.
 */
using System.ComponentModel;
using System.Windows;

namespace PELVOVAN.Reporting.Controls.Wpf
{
	/// <summary>
	/// Holds the fifteen display slots of a reporting view. Each slot names the element placed
	/// there. Being a Freezable, a frozen copy can be shared across threads, and Clone yields
	/// independent slot items.
	/// </summary>
	public class GadgetPositions : Freezable
	{
		/// <summary>
		/// The metadata default is one GadgetTypeItem shared by every GadgetPositions without a
		/// local value. The constructor sets a local value in every slot, so an instance normally
		/// never reads it.
		/// </summary>
		public static readonly DependencyProperty GadgetPosition0Property = DependencyProperty.Register("GadgetPosition0", typeof(GadgetTypeItem), typeof(GadgetPositions), new PropertyMetadata(new GadgetTypeItem()));

		/// <summary>
		/// Tells a property grid to refresh the parent GadgetPositions when this slot changes. The
		/// same pattern repeats for every slot below.
		/// </summary>
		[NotifyParentProperty(true)]
		[EditorBrowsable(EditorBrowsableState.Always)]
		public GadgetTypeItem GadgetPosition0
		{
			// Returns the local value, or the shared metadata default if there is none. Nothing
			// here prevents assigning null, so a caller can get null back and must allow for it.
			get
			{
				return (GadgetTypeItem)GetValue(GadgetPosition0Property);
			}
			set
			{
				// SetValue throws if this object is frozen or is used from a thread other than its
				// owner, so an edit needs an unfrozen copy, for example one made by Clone.
				SetValue(GadgetPosition0Property, value);
			}
		}

		/// <summary>
		/// Each Register call builds its own default item, so slots never share a default with each
		/// other. Through GadgetTypeItem's parameterless constructor, every such default holds
		/// Waveform.
		/// </summary>
		public static readonly DependencyProperty GadgetPosition1Property = DependencyProperty.Register("GadgetPosition1", typeof(GadgetTypeItem), typeof(GadgetPositions), new PropertyMetadata(new GadgetTypeItem()));

		[NotifyParentProperty(true)]
		[EditorBrowsable(EditorBrowsableState.Always)]
		public GadgetTypeItem GadgetPosition1
		{
			get
			{
				return (GadgetTypeItem)GetValue(GadgetPosition1Property);
			}
			set
			{
				SetValue(GadgetPosition1Property, value);
			}
		}

		public static readonly DependencyProperty GadgetPosition2Property = DependencyProperty.Register("GadgetPosition2", typeof(GadgetTypeItem), typeof(GadgetPositions), new PropertyMetadata(new GadgetTypeItem()));

		[NotifyParentProperty(true)]
		[EditorBrowsable(EditorBrowsableState.Always)]
		public GadgetTypeItem GadgetPosition2
		{
			get
			{
				return (GadgetTypeItem)GetValue(GadgetPosition2Property);
			}
			set
			{
				SetValue(GadgetPosition2Property, value);
			}
		}

		public static readonly DependencyProperty GadgetPosition3Property = DependencyProperty.Register("GadgetPosition3", typeof(GadgetTypeItem), typeof(GadgetPositions), new PropertyMetadata(new GadgetTypeItem()));

		[NotifyParentProperty(true)]
		[EditorBrowsable(EditorBrowsableState.Always)]
		public GadgetTypeItem GadgetPosition3
		{
			get
			{
				return (GadgetTypeItem)GetValue(GadgetPosition3Property);
			}
			set
			{
				SetValue(GadgetPosition3Property, value);
			}
		}

		public static readonly DependencyProperty GadgetPosition4Property = DependencyProperty.Register("GadgetPosition4", typeof(GadgetTypeItem), typeof(GadgetPositions), new PropertyMetadata(new GadgetTypeItem()));

		[NotifyParentProperty(true)]
		[EditorBrowsable(EditorBrowsableState.Always)]
		public GadgetTypeItem GadgetPosition4
		{
			get
			{
				return (GadgetTypeItem)GetValue(GadgetPosition4Property);
			}
			set
			{
				SetValue(GadgetPosition4Property, value);
			}
		}

		public static readonly DependencyProperty GadgetPosition5Property = DependencyProperty.Register("GadgetPosition5", typeof(GadgetTypeItem), typeof(GadgetPositions), new PropertyMetadata(new GadgetTypeItem()));

		[NotifyParentProperty(true)]
		[EditorBrowsable(EditorBrowsableState.Always)]
		public GadgetTypeItem GadgetPosition5
		{
			get
			{
				return (GadgetTypeItem)GetValue(GadgetPosition5Property);
			}
			set
			{
				SetValue(GadgetPosition5Property, value);
			}
		}

		public static readonly DependencyProperty GadgetPosition6Property = DependencyProperty.Register("GadgetPosition6", typeof(GadgetTypeItem), typeof(GadgetPositions), new PropertyMetadata(new GadgetTypeItem()));

		[NotifyParentProperty(true)]
		[EditorBrowsable(EditorBrowsableState.Always)]
		public GadgetTypeItem GadgetPosition6
		{
			get
			{
				return (GadgetTypeItem)GetValue(GadgetPosition6Property);
			}
			set
			{
				SetValue(GadgetPosition6Property, value);
			}
		}

		public static readonly DependencyProperty GadgetPosition7Property = DependencyProperty.Register("GadgetPosition7", typeof(GadgetTypeItem), typeof(GadgetPositions), new PropertyMetadata(new GadgetTypeItem()));

		[NotifyParentProperty(true)]
		[EditorBrowsable(EditorBrowsableState.Always)]
		public GadgetTypeItem GadgetPosition7
		{
			get
			{
				return (GadgetTypeItem)GetValue(GadgetPosition7Property);
			}
			set
			{
				SetValue(GadgetPosition7Property, value);
			}
		}

		/// <summary>
		/// Slot 8 starts with the same Waveform type as slot 0, but the constructor gives it a
		/// separate item, so a change to one does not change the other.
		/// </summary>
		public static readonly DependencyProperty GadgetPosition8Property = DependencyProperty.Register("GadgetPosition8", typeof(GadgetTypeItem), typeof(GadgetPositions), new PropertyMetadata(new GadgetTypeItem()));

		[NotifyParentProperty(true)]
		[EditorBrowsable(EditorBrowsableState.Always)]
		public GadgetTypeItem GadgetPosition8
		{
			get
			{
				return (GadgetTypeItem)GetValue(GadgetPosition8Property);
			}
			set
			{
				SetValue(GadgetPosition8Property, value);
			}
		}

		/// <summary>
		/// Slot 9 starts as None, the only slot with that type.
		/// </summary>
		public static readonly DependencyProperty GadgetPosition9Property = DependencyProperty.Register("GadgetPosition9", typeof(GadgetTypeItem), typeof(GadgetPositions), new PropertyMetadata(new GadgetTypeItem()));

		[NotifyParentProperty(true)]
		[EditorBrowsable(EditorBrowsableState.Always)]
		public GadgetTypeItem GadgetPosition9
		{
			get
			{
				return (GadgetTypeItem)GetValue(GadgetPosition9Property);
			}
			set
			{
				SetValue(GadgetPosition9Property, value);
			}
		}

		/// <summary>
		/// Slots 10 to 12 start with the large and EBU variants, which the converter's standard
		/// values do include, unlike slots 13 and 14.
		/// </summary>
		public static readonly DependencyProperty GadgetPosition10Property = DependencyProperty.Register("GadgetPosition10", typeof(GadgetTypeItem), typeof(GadgetPositions), new PropertyMetadata(new GadgetTypeItem()));

		[NotifyParentProperty(true)]
		[EditorBrowsable(EditorBrowsableState.Always)]
		public GadgetTypeItem GadgetPosition10
		{
			get
			{
				return (GadgetTypeItem)GetValue(GadgetPosition10Property);
			}
			set
			{
				SetValue(GadgetPosition10Property, value);
			}
		}

		public static readonly DependencyProperty GadgetPosition11Property = DependencyProperty.Register("GadgetPosition11", typeof(GadgetTypeItem), typeof(GadgetPositions), new PropertyMetadata(new GadgetTypeItem()));

		[NotifyParentProperty(true)]
		[EditorBrowsable(EditorBrowsableState.Always)]
		public GadgetTypeItem GadgetPosition11
		{
			get
			{
				return (GadgetTypeItem)GetValue(GadgetPosition11Property);
			}
			set
			{
				SetValue(GadgetPosition11Property, value);
			}
		}

		public static readonly DependencyProperty GadgetPosition12Property = DependencyProperty.Register("GadgetPosition12", typeof(GadgetTypeItem), typeof(GadgetPositions), new PropertyMetadata(new GadgetTypeItem()));

		[NotifyParentProperty(true)]
		[EditorBrowsable(EditorBrowsableState.Always)]
		public GadgetTypeItem GadgetPosition12
		{
			get
			{
				return (GadgetTypeItem)GetValue(GadgetPosition12Property);
			}
			set
			{
				SetValue(GadgetPosition12Property, value);
			}
		}

		/// <summary>
		/// Slot 13 starts as CameraPositionAbsolute. Typed text can still restore that value,
		/// because ConvertFrom parses any member name, not only the offered ones.
		/// </summary>
		public static readonly DependencyProperty GadgetPosition13Property = DependencyProperty.Register("GadgetPosition13", typeof(GadgetTypeItem), typeof(GadgetPositions), new PropertyMetadata(new GadgetTypeItem()));

		[NotifyParentProperty(true)]
		[EditorBrowsable(EditorBrowsableState.Always)]
		public GadgetTypeItem GadgetPosition13
		{
			get
			{
				return (GadgetTypeItem)GetValue(GadgetPosition13Property);
			}
			set
			{
				SetValue(GadgetPosition13Property, value);
			}
		}

		public static readonly DependencyProperty GadgetPosition14Property = DependencyProperty.Register("GadgetPosition14", typeof(GadgetTypeItem), typeof(GadgetPositions), new PropertyMetadata(new GadgetTypeItem()));

		[NotifyParentProperty(true)]
		[EditorBrowsable(EditorBrowsableState.Always)]
		public GadgetTypeItem GadgetPosition14
		{
			get
			{
				return (GadgetTypeItem)GetValue(GadgetPosition14Property);
			}
			set
			{
				SetValue(GadgetPosition14Property, value);
			}
		}

		/// <summary>
		/// Fills every slot with a fresh item so no two slots share one instance. Slots 0 and 8
		/// both start as Waveform. Slot 9 starts as None, which leaves that position empty.
		/// Slots 13 and 14 start as the camera position types, which the converter's list of
		/// standard values does not contain, so a property grid drop-down cannot pick them again.
		/// </summary>
		public GadgetPositions()
		{
			// Every assignment here creates a local value. If ClearValue is later called on a
			// slot, that slot falls back to the static default item for its property, which every
			// GadgetPositions without a local value shares.
			GadgetPosition0 = new GadgetTypeItem(ReportingControlItemTypes.Waveform);
			GadgetPosition1 = new GadgetTypeItem(ReportingControlItemTypes.Marker);
			GadgetPosition2 = new GadgetTypeItem(ReportingControlItemTypes.MarkerDetails);
			GadgetPosition3 = new GadgetTypeItem(ReportingControlItemTypes.MarkerNumber);
			GadgetPosition4 = new GadgetTypeItem(ReportingControlItemTypes.Timecode);
			GadgetPosition5 = new GadgetTypeItem(ReportingControlItemTypes.Vty);
			GadgetPosition6 = new GadgetTypeItem(ReportingControlItemTypes.HumanClock);
			GadgetPosition7 = new GadgetTypeItem(ReportingControlItemTypes.Footage);
			GadgetPosition8 = new GadgetTypeItem(ReportingControlItemTypes.Waveform);
			// Reads of slot 9 return an item whose GadgetType is None; it is not a null slot.
			GadgetPosition9 = new GadgetTypeItem(ReportingControlItemTypes.None);
			GadgetPosition10 = new GadgetTypeItem(ReportingControlItemTypes.MarkerNumberLarge);
			GadgetPosition11 = new GadgetTypeItem(ReportingControlItemTypes.TimecodeLarge);
			GadgetPosition12 = new GadgetTypeItem(ReportingControlItemTypes.TimecodeEBU);
			// Example: after construction, GadgetPosition13.ToString() returns
			// "CameraPositionAbsolute", the member name that GadgetTypeItem.ToString gives.
			GadgetPosition13 = new GadgetTypeItem(ReportingControlItemTypes.CameraPositionAbsolute);
			GadgetPosition14 = new GadgetTypeItem(ReportingControlItemTypes.CameraPositionSinceMarker);
		}

		/// <summary>
		/// Clone and freeze copies start here. The constructor first writes the defaults, and then
		/// Freezable copies the source's slot values over them.
		/// </summary>
		protected override Freezable CreateInstanceCore()
		{
			// All state sits in the fifteen dependency properties and the class has no other
			// fields, so Freezable's base copy moves every slot. A subclass must override this
			// method, or its clones come out as plain GadgetPositions.
			return new GadgetPositions();
		}
	}
}
