using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Threading;
using PELVOVAN.Exceptions;
using PELVOVAN.Reporting.Interfaces;
using PELVOVAN.Reporting.Visuals.Wpf;
using System.ComponentModel;
using System.Windows.Media;
using System.Windows.Data;

namespace PELVOVAN.Reporting.Controls.Wpf
{
    /// <summary>
    /// Toolbar control for WPF reporting.
    /// </summary>
    public class ReportingToolbar : ToolBar, IReportingControl
    {
        #region Private Fields

        /// <summary>
        /// GUI controls found per reporting control item type.
        /// </summary>
        private Dictionary<ReportingControlItemTypes, List<Control>> controlsPerReportingControlType;

        /// <summary>
        /// Whether the slider is being updated from code.
        /// </summary>
        private bool isUpdatingSlider;

        #endregion Private Fields

        #region Constructors

        /// <summary>
        /// Static constructor.
        /// </summary>
        static ReportingToolbar()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(ReportingToolbar), new FrameworkPropertyMetadata(typeof(ReportingToolbar)));

            GadgetPositionsProperty = DependencyProperty.Register("GadgetPositions", typeof(GadgetPositions), typeof(ReportingToolbar), new PropertyMetadata(new GadgetPositions()));
        }

        /// <summary>
        /// Default constructor.
        /// </summary>
        public ReportingToolbar()
        {
            // Every enum value gets an empty list up front, so indexing by any
            // ReportingControlItemTypes never throws, even before the template has been scanned.
            var typeCount = Enum.GetValues(typeof(ReportingControlItemTypes)).Length;
            controlsPerReportingControlType = new Dictionary<ReportingControlItemTypes, List<Control>>(typeCount);

            foreach (ReportingControlItemTypes controlType in Enum.GetValues(typeof(ReportingControlItemTypes)))
            {
                controlsPerReportingControlType[controlType] = new List<Control>();
            }
        }

        #endregion Constructors

        #region IReportingControl Members

        /// <summary>
        /// Public event that will come out of this reporting control only - note that it needs to be cleared once the reporting control is unloaded.
        /// </summary>
        public event EventHandler<ReportingControlEventArgs> ReportingControlEvent;

        /// <summary>
        /// Sets a reporting control item's value.
        /// </summary>
        /// <param name="controlType">Reporting control type.</param>
        /// <param name="item">Item to set.</param>
        public void SetControlItemValue(ReportingControlItemTypes controlType, KeyValuePair<string, Object> item)
        {
            ReportingBootstrapper.ThreadSafetyManager.CheckConsistency();

            this.InvokeIfRequired(() =>
                {
                    // Only the reporting-group picker is handled as a combo box. Other control types in
                    // that list are skipped.
                    if (controlType == ReportingControlItemTypes.ReportingGroupPicker)
                    {
                        //the reporting-group picker is a combo box handle it alone
                        foreach (var guiContent in controlsPerReportingControlType[controlType])
                        {
                            var comboBox = guiContent as ComboBox;
                            if (comboBox == null)
                            {
                                continue;
                            }

                            // Keys not listed here are ignored without an error.
                            switch (item.Key)
                            {
                                case SetControlItemValueConstants.ADD_TO_COMBO_BOX:
                                    comboBox.Items.Add(item.Value);
                                    break;
                                case SetControlItemValueConstants.CLEAR_COMBO_BOX:
                                    comboBox.Items.Clear();
                                    break;
                                case SetControlItemValueConstants.SET_SELECTED_ITEM_COMBO_BOX:
                                    comboBox.SelectedValue = item.Value;
                                    break;
                            }
                        }
                    }
                    else if (controlType == ReportingControlItemTypes.AudioLevelMeter)
                    {
                        // Audio level changed
                        SetAudioLevel((int)item.Value);
                    }
                    else if (controlType == ReportingControlItemTypes.AudioPositionIndicator)
                    {
                        switch (item.Key)
                        {
                            case SetControlItemValueConstants.SET_TOTAL_TIME:
                                {
                                    // Time values must be boxed longs. A boxed int here throws
                                    // InvalidCastException.
                                    SetAudioLength((long)item.Value);
                                }
                                break;

                            case SetControlItemValueConstants.SET_CURRENT_TIME:
                                {
                                    SetAudioPosition((long)item.Value);
                                }
                                break;
                            default:
                                break;
                        }
                    }
                });
        }

        /// <summary>
        /// Reacts when the ReportingState changes.
        /// </summary>
        /// <param name="oldState">Old ReportingState.</param>
        /// <param name="newState">New ReportingState.</param>
        /// <param name="controlsToDisable">Reporting Control Item Types that need to be disable.</param>
        public void ReportingStateChanged(ReportingStates oldState, ReportingStates newState, List<ReportingControlItemTypes> controlsToDisable)
        {
            ReportingBootstrapper.ThreadSafetyManager.CheckConsistency();

            // Each of these three states counts as logging, so the Logging toggle is shown checked
            // for any of them.
            bool log = newState == ReportingStates.Logging || newState == ReportingStates.RepLogging || newState == ReportingStates.RepLoggRem;
            bool reviewrem = newState == ReportingStates.ReviewRem;

            // Queued without waiting, so a state change raised on a worker thread does not block
            // on the UI thread.
            this.AsyncInvokeIfRequired(() =>
                {
                    foreach (var key in controlsPerReportingControlType.Keys)
                    {
                        // Every type is re-evaluated on each call: anything not in
                        // controlsToDisable is enabled again, so the list has to describe the
                        // complete disabled set for the new state.
                        var enable = !controlsToDisable.Contains(key);

                        foreach (var gui_content in controlsPerReportingControlType[key])
                        {
                            gui_content.IsEnabled = enable;
                        }
                    }

                    // The toggle states are set after enabling, and they follow the state alone,
                    // not the user's last click.
                    foreach (var gui_content in controlsPerReportingControlType[ReportingControlItemTypes.Logging])
                    {
                        if (gui_content is ToggleButton)
                        {
                            var button = gui_content as ToggleButton;
                            button.IsChecked = log;
                        }
                    }

                    foreach (var gui_content in controlsPerReportingControlType[ReportingControlItemTypes.ReviewRem])
                    {
                        if (gui_content is ToggleButton)
                        {
                            var button = gui_content as ToggleButton;
                            button.IsChecked = reviewrem;
                        }
                    }
                });
        }

        #endregion IReportingControl Members

        #region Public Methods

        /// <summary>
        /// Applies the control template.
        /// </summary>
        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
        }

        #endregion Public Methods

        #region Protected Methods

        /// <summary>
        /// Sets audio level.
        /// </summary>
        /// <param name="level">Audio level value.</param>
        protected void SetAudioLevel(Int32 level)
        {
            this.InvokeIfRequired(() =>
                {
                    foreach (var gui_content in controlsPerReportingControlType[ReportingControlItemTypes.AudioLevelMeter])
                    {
                        if (gui_content is ProgressBar)
                        {
                            var val = gui_content as ProgressBar;
                            val.Value = level;
                        }
                    }
                });
        }

        /// <summary>
        /// Sets audio position in time.
        /// </summary>
        /// <param name="position">Total time in milliseconds.</param>
        protected void SetAudioPosition(Int64 position)
        {
            this.InvokeIfRequired(() =>
            {
                foreach (var gui_content in controlsPerReportingControlType[ReportingControlItemTypes.AudioPositionIndicator])
                {
                    if (gui_content is Slider)
                    {
                        var slider = gui_content as Slider;

                        // Keep the flag set around the assignment, or the ValueChanged it triggers
                        // would report the position we just received as if the user had moved the
                        // slider.
                        isUpdatingSlider = true;
                        // The slider works in seconds and callers pass milliseconds, e.g. 12500 ms
                        // becomes 12.5.
                        slider.Value = position / 1000d;
                        isUpdatingSlider = false;
                    }
                }
            });
        }

        /// <summary>
        /// Sets audio length in time.
        /// </summary>
        /// <param name="length">Total time in milliseconds.</param>
        protected void SetAudioLength(Int64 length)
        {
            this.InvokeIfRequired(() =>
            {
                foreach (var gui_content in controlsPerReportingControlType[ReportingControlItemTypes.AudioPositionIndicator])
                {
                    if (gui_content is Slider)
                    {
                        var slider = gui_content as Slider;

                        // Changing Minimum or Maximum can coerce Value and raise ValueChanged, so
                        // the flag covers the whole range update, not just a Value write.
                        isUpdatingSlider = true;

                        slider.Minimum = 0;
                        // The maximum is in seconds, e.g. a length of 90000 ms gives a maximum of
                        // 90.
                        slider.Maximum = length / 1000d;

                        // Tick spacing grows with the length: under 20 s a tick every second,
                        // under 2 min every 10 s, otherwise every 60 s. For example, 90000 ms
                        // falls in the 10 s band.
                        if (length < 20000)
                        {
                            slider.TickFrequency = 1;
                        }
                        else if (length < 120000)
                        {
                            slider.TickFrequency = 10;
                        }
                        else
                        {
                            slider.TickFrequency = 60;
                        }

                        isUpdatingSlider = false;
                    }
                }
            });
        }

        protected override void OnRender(DrawingContext drawingContext)
        {
            base.OnRender(drawingContext);

            ReportingToolbarGadget gadget = null;

            // Each named gadget is looked up in the template. A name that the template does not
            // define yields null, which GetChildControls absorbs.
            gadget = GetTemplateChild("SoundLevelGadget") as ReportingToolbarGadget;
            GetChildControls(gadget);

            gadget = GetTemplateChild("SoundQualityGadget") as ReportingToolbarGadget;
            GetChildControls(gadget);

            gadget = GetTemplateChild("LoggingToggleGadget") as ReportingToolbarGadget;
            GetChildControls(gadget);

            gadget = GetTemplateChild("CopyToFileGadget") as ReportingToolbarGadget;
            GetChildControls(gadget);

            gadget = GetTemplateChild("UploadGadget") as ReportingToolbarGadget;
            GetChildControls(gadget);

            gadget = GetTemplateChild("BrowseToFileGadget") as ReportingToolbarGadget;
            GetChildControls(gadget);

            gadget = GetTemplateChild("AudioReviewRemoteGadget") as ReportingToolbarGadget;
            GetChildControls(gadget);

            gadget = GetTemplateChild("AudioReviewRemoteToggleButtonGadget") as ReportingToolbarGadget;
            GetChildControls(gadget);

            gadget = GetTemplateChild("AudioPlayGadget") as ReportingToolbarGadget;
            GetChildControls(gadget);

            gadget = GetTemplateChild("AudioPauseGadget") as ReportingToolbarGadget;
            GetChildControls(gadget);

            gadget = GetTemplateChild("AudioRewindGadget") as ReportingToolbarGadget;
            GetChildControls(gadget);

            gadget = GetTemplateChild("AudioForwardGadget") as ReportingToolbarGadget;
            GetChildControls(gadget);

            gadget = GetTemplateChild("AudioStopGadget") as ReportingToolbarGadget;
            GetChildControls(gadget);

            gadget = GetTemplateChild("LanguageSelectorGadget") as ReportingToolbarGadget;
            GetChildControls(gadget);

            gadget = GetTemplateChild("MicrophoneTestGadget") as ReportingToolbarGadget;
            GetChildControls(gadget);
        }

        #endregion Protected Methods

        #region Dependency Properties

        /// <summary>
        /// GadgetPositions dependency property.
        /// </summary>
        public static readonly DependencyProperty GadgetPositionsProperty;

        /// <summary>
        /// GadgetPositions CLR accessor.
        /// </summary>
        [EditorBrowsable(
            EditorBrowsableState.Always),
        Category("ReportingToolbar"),
        NotifyParentProperty(true)]
        public GadgetPositions GadgetPositions
        {
            get { return (GadgetPositions)GetValue(GadgetPositionsProperty); }
            set { SetValue(GadgetPositionsProperty, value); }
        }

        #endregion Dependency Properties

        #region Private Static Methods

        /// <summary>
        /// Shows a message for error dialog.
        /// </summary>
        /// <param name="e">Exception that is probably thrown from PELVOVAN context.</param>
        /// <param name="title">Dialog title.</param>
        /// <param name="image">Dialog image.</param>
        /// <param name="ensuresClosure">Whether to ensure if dialog needs a closure on Cancel or not.</param>
        static void ShowErrorDialog(Exception e, string title, MessageBoxImage image, bool ensuresClosure)
        {
            string message = String.Format("Action cannot be completed. Reason: {0}", e.Message);

            // These exception types replace the generic text. Only the invalid-state case leaves
            // out e.Message.
            if (e is PELVOVANInvalidStateException)
            {
                message = "Action cannot be completed. It is probably because you have finished the process you were performing.";
            }
            else if (e is PELVOVANRemoteConnectionException)
            {
                message = String.Format("Action cannot be completed. Reason: There is no connection to the remote tablet. {0}", e.Message);
            }
            else if (e is PELVOVANNotAllowedException)
            {
                message = String.Format("Action cannot be completed. Reason: Command has failed or is not allowed on Remote side. {0}", e.Message);
            }
            else if (e is PELVOVANInvalidDictationPositionException)
            {
                message = String.Format("Action cannot be completed. Reason: Requested initial dictation position is invalid. {0}", e.Message);
            }

            MessageBox.Show(message, title, MessageBoxButton.OK, image);

            // When ensuresClosure is true, the error is shown first, then the exit notice, and
            // only after both are closed does the application shut down.
            if (ensuresClosure == true)
            {
                MessageBox.Show("Application will exit now.", "Shutting down", MessageBoxButton.OK, MessageBoxImage.Hand);
                Application.Current.Shutdown();
            }
        }

        #endregion Private Static Methods

        #region Private Methods

        /// <summary>
        /// Adds a child of ReportingToolbarGadget to ControlsPerReportingControlType.
        /// </summary>
        /// <param name="child">GUI content to add.</param>
        void GetChildControls(ReportingToolbarGadget child)
        {
            // A missing template part gives a null gadget, and the exception this causes is
            // swallowed, so that gadget contributes no control.
            try
            {
                var controlItem = child.GadgetType.GadgetType;
                // GetName returns null when the value is not a defined member. That case is
                // checked after the presenter lookup.
                var value = Enum.GetName(typeof(ReportingControlItemTypes), controlItem);
                //exception case
                if (controlItem == ReportingControlItemTypes.All)
                {
                    // should not have a control per path since this is just a bogus type element that is in the list
                    return;
                }

                ContentPresenter presenter = FindVisualChild<ContentPresenter>(child);
                if (presenter == null) return;

                DataTemplate template = presenter.ContentTemplate;
                if (value == null) return;

                //look for the child in the presenter's data template
                var type = template.FindName(value, presenter) as Control;
                // Only the first control found for a type is registered. OnRender calls this on
                // every render pass, so the guard also stops handlers from being subscribed again
                // each time.
                if (controlsPerReportingControlType[controlItem].Count == 0 &&
                    type != null)
                {
                    controlsPerReportingControlType[controlItem].Add(type);

                    if (type is ButtonBase)
                    {
                        var button = type as ButtonBase;
                        // handledEventsToo is true so a click still reaches this handler even when
                        // something in the template has already marked it handled.
                        button.AddHandler(ButtonBase.ClickEvent, new RoutedEventHandler(ButtonBaseClickHandler), true);
                    }
                    else if (type is ComboBox)
                    {
                        var comboBox = type as ComboBox;
                        comboBox.SelectionChanged += ComboBoxSelectionChangedHandler;
                    }
                    else if (type is Slider)
                    {
                        var slider = type as Slider;
                        slider.ValueChanged += SliderValueChangedHandler;
                    }
                }
            }
            catch
            {
                // ignore errors, these are just cosmetic guis
            }
        }

        /// <summary>
        /// Finds child.
        /// </summary>
        /// <typeparam name="TChildItemType">Type.</typeparam>
        /// <param name="source">Source of dependency object.</param>
        /// <returns>Returns child.</returns>
        TChildItemType FindVisualChild<TChildItemType>(DependencyObject source)
            where TChildItemType : DependencyObject
        {
            // The search is depth-first and returns the first match, so a ContentPresenter nested
            // earlier in the tree wins over one that comes later at a shallower level.
            for (var index = 0; index < VisualTreeHelper.GetChildrenCount(source); index++)
            {
                var child = VisualTreeHelper.GetChild(source, index);

                //if the child is the right type then return it
                var resultChild = child as TChildItemType;
                if (resultChild != null)
                    return resultChild;
                else
                {                    
                    //otherwise search the child's own children
                    var type = FindVisualChild<TChildItemType>(child);
                    if (type != null)
                        return type;
                }
            }
            // Returns null when nothing matches. The caller checks for this.
            return default(TChildItemType);
        }

        /// <summary>
        /// Button base click event handler.
        /// </summary>
        private void ButtonBaseClickHandler(object sender, RoutedEventArgs e)
        {
            ReportingBootstrapper.ThreadSafetyManager.CheckConsistency();

            var button = sender as ButtonBase;
            var toggleButton = sender as ToggleButton;
            if (button == null)
                return;

            try
            {
                // The button's Name must exactly match a ReportingControlItemTypes member.
                // Otherwise Enum.Parse throws, and the catch below shows the dialog and flips the
                // toggle back.
                var controlItemType = (ReportingControlItemTypes)Enum.Parse(typeof(ReportingControlItemTypes), button.Name);
                Object controlItemValue = null;
                
                if (toggleButton != null)
                {
                    // By the time Click fires, the toggle button has already changed its state, so
                    // this reads the new state. Null (indeterminate) is reported as ToggleButtonReleased.
                    bool? toggle = toggleButton.IsChecked; // We do not want to lose the value in the toggle button here
                    controlItemValue = (toggle.HasValue && toggle.Value) ? 
                        ReportingControlItemStates.ToggleButtonPressed :
                        ReportingControlItemStates.ToggleButtonReleased;
                }

                // With no subscribers the click is dropped. Exceptions thrown by subscribers land
                // in the catch below.
                if (ReportingControlEvent != null)
                {
                    ReportingControlEvent(this, new ReportingControlEventArgs() { Source = controlItemType, Value = controlItemValue });
                }

            }
            catch (Exception exp)
            {
                if (toggleButton != null)
                {
                    //revert the toggle state since the action failed
                    toggleButton.IsChecked = toggleButton.IsChecked == null ? null : !toggleButton.IsChecked;
                }
                // ensuresClosure is false, so a failed click only shows the message and the
                // application keeps running.
                ShowErrorDialog(exp, "Shutting down", MessageBoxImage.Error, false);
            }
        }

        /// <summary>
        /// ComboBox selection changed event handler.
        /// </summary>
        private void ComboBoxSelectionChangedHandler(object sender, SelectionChangedEventArgs e)
        {
            ReportingBootstrapper.ThreadSafetyManager.CheckConsistency();

            // AddedItems is empty when the selection is cleared, for example after
            // CLEAR_COMBO_BOX, so no picker event is raised then.
            if (e.AddedItems.Count > 0)
            {
                // Only the first added item is reported, which is all a single-selection combo box
                // provides.
                var value = e.AddedItems[0];

                if (ReportingControlEvent != null)
                {
                    ReportingControlEvent(this, new ReportingControlEventArgs() { Source = ReportingControlItemTypes.ReportingGroupPicker, Value = value });
                }
            }
        }

        /// <summary>
        /// Slider value changed event handler.
        /// </summary>
        private void SliderValueChangedHandler(object sender, RoutedPropertyChangedEventArgs<Double> e)
        {
            ReportingBootstrapper.ThreadSafetyManager.CheckConsistency();

            // Values set from code (SetAudioPosition, SetAudioLength) must not be sent back out as
            // a seek. This flag is true only while those assignments run, so only user drags raise
            // AudioPosition.
            if (isUpdatingSlider)
            {
                return;
            }

            if (ReportingControlEvent != null)
            {
                // This turns the slider's seconds back into milliseconds, truncating the fraction,
                // e.g. 12.5 becomes 12500 and 3.0007 becomes 3000.
                ReportingControlEvent(this, new ReportingControlEventArgs() { Source = ReportingControlItemTypes.AudioPositionIndicator, Value = (long)(e.NewValue * 1000) });
            }
        }


        #endregion Private Methods
    }
    #region Bcakend
    //Backend class for view. Register Custom Template for ReportingToolbarGadget.
    //Template ContentPresenter will have its value set to this.GadgetType.

    /// <summary>
    /// Hidden gadget hosting a toolbar control in its template ContentPresenter.
    /// </summary>
    [ToolboxItem(false)]
    [EditorBrowsable(EditorBrowsableState.Never)]
    public class ReportingToolbarGadget : ContentControl
    {
        #region Constructors

        /// <summary>
        /// Default constructor.
        /// </summary>
        public ReportingToolbarGadget()
        {

        }


        /// <summary>
        /// Static constructor.
        /// </summary>
        static ReportingToolbarGadget()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(ReportingToolbarGadget),
                new FrameworkPropertyMetadata(typeof(ReportingToolbarGadget)));
            // The default type is All, which GetChildControls skips, so a gadget without an
            // explicit GadgetType registers nothing.
            GadgetTypeProperty = DependencyProperty.Register("GadgetType",
                typeof(GadgetTypeItem), typeof(ReportingToolbarGadget),
                new PropertyMetadata(new GadgetTypeItem(ReportingControlItemTypes.All)));
        }

        #region Dependency Properties

        /// <summary>
        /// GadgetType dependency property.
        /// </summary>
        public static readonly DependencyProperty GadgetTypeProperty;

        #endregion Dependency Properties

        /// <summary>
        /// GadgetType CLR accessor.
        /// </summary>
        public GadgetTypeItem GadgetType
        {
            get { return (GadgetTypeItem)GetValue(GadgetTypeProperty); }
            set { SetValue(GadgetTypeProperty, value); }
        }


        #endregion Constructors
    }
    #endregion
    public class SoundLevelToColor : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // The level is expected to be 0 to 100 and is scaled to an alpha of 0 to 255, with
            // truncation. For example, 50 gives 127.5, which becomes 127, and that produces
            // "#7FFFFFFF" (white at about half opacity).
            byte opacity = (byte)((int)value * 2.55);

            // The result is a string in #AARRGGBB form, which the binding target converts to a
            // color.
            string color = string.Format("#{0:X2}FFFFFF", opacity);

            return color;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }

    }
    public class SoundLevelToRadius : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Integer division drops the remainder, e.g. 57 gives 5.
            return ((int)value / 10);
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // This does not reverse Convert exactly: 5 becomes 50, not the original 57.
            return ((int)value * 10);
        }

    }
    /// <summary>
    /// This converter changes the data for visual effect.  
    /// Because xml schemas don't allow fields to start with numbers or hyphen, switching to period allows for less conversion code.
    /// This converter allows visuals to treat styles as normal styles.
    /// </summary>
    public class StringNELEncodingDecriptator : System.Windows.Data.IValueConverter
    {
        public object Convert(object o, Type type, object parameter, System.Globalization.CultureInfo culture)
        {
            // A non-string input throws here. Null yields an empty string.
            string intValue = (string)o;
            string returnValue = string.Empty;

            if (intValue != null)
            {
                // The order matters. Underscores become hyphens first, and dots then become
                // underscores, e.g. "a.b_c" becomes "a_b-c". Swapping the two calls would turn
                // dots into hyphens.
                returnValue = intValue.Replace("_", "-").Replace(".", "_");
            }

            return returnValue;
        }

        public object ConvertBack(object o, Type type, object parameter, System.Globalization.CultureInfo culture)
        {
            //dosen't matter, only one way conversion.
            return null;
        }


    }
}
