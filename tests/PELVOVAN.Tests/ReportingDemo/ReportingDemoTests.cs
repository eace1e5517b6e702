using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Runtime.Serialization;
using System.Xml;
using PELVOVAN.Reporting;
using PELVOVAN.Reporting.Exceptions;
using PELVOVAN.Reporting.Interfaces;
using UIElementController = PELVOVAN.ReportingInternal.UIElementController;
using PELVOVAN.Samples.ReportingDemo;
using PELVOVAN.Samples.ReportingDemo.Properties;
using Xunit;

namespace PELVOVAN.Tests.ReportingDemo
{
    // Text block filters kept in the demo's settings, the layout elements a layout file holds and
    // the task bar's button presses; no WPF type is loaded.
    public class ReportingDemoTests
    {
        [Fact]
        public void SavedFiltersComeBackWithTheDefaultOne()
        {
            string saved = Settings.Default.TextBlockFilters;
            try
            {
                FilterData.SaveAllFilterDataToAppSettings(new List<FilterData>
                {
                    new FilterData("Chest", new DateTime(2020, 1, 31, 14, 5, 9, DateTimeKind.Utc), "RG=Chest", false, "chest blocks"),
                    new FilterData("Knee", new DateTime(2021, 2, 1, 8, 0, 0, DateTimeKind.Utc), "RG=Knee", true, "knee blocks")
                });

                Assert.Equal(2, FilterData.LoadAllFilterDataFromAppSettings().Count);
                FilterData filter = FilterData.GetDefaultFilter();
                Assert.Equal("Knee", filter.Name);
                Assert.Equal("RG=Knee", filter.FilterString);
            }
            finally
            {
                Settings.Default.TextBlockFilters = saved;
            }
        }

        [Fact]
        public void WithoutDefaultOrReadableFiltersANewFilterIsUsed()
        {
            string saved = Settings.Default.TextBlockFilters;
            try
            {
                FilterData.SaveAllFilterDataToAppSettings(new List<FilterData> { new FilterData("Chest", DateTime.UtcNow, "RG=Chest", false, null) });
                Assert.Equal("0", FilterData.GetDefaultFilter().Name);

                Settings.Default.TextBlockFilters = "no xml";
                Exception ex = Assert.Throws<Exception>(() => FilterData.LoadAllFilterDataFromAppSettings());
                Assert.NotNull(ex.InnerException);
                Assert.Equal(string.Empty, FilterData.GetDefaultFilter().FilterString);
            }
            finally
            {
                Settings.Default.TextBlockFilters = saved;
            }
        }

        [Fact]
        public void TaskbarRecordButtonReachesTheEngineAsAPress()
        {
            var taskbar = new ReportingTaskbarExtension();
            ReportingControlEventArgs sent = null;
            taskbar.ReportingControlEvent += (s, e) => sent = e;

            taskbar.PressButton(ReportingControlItemTypes.RecordButton);

            Assert.Equal(ReportingControlItemTypes.RecordButton, sent.Source);
            // The engine reads the pressed state of record and play in its own enum.
            Assert.Equal(PELVOVAN.ReportingInternal.ReportingControlItemStatus.ToggleButtonPressed,
                (PELVOVAN.ReportingInternal.ReportingControlItemStatus)sent.Value);
        }

        [Fact]
        public void ACallTheServerRejectsIsCancelledAndOnlyABusyServerIsRetried()
        {
            var filter = new DemoMessageFilter();
            // SERVERCALL_REJECTED (1) cancels the call, SERVERCALL_RETRYLATER (2) retries it.
            Assert.Equal(-1, filter.RetryRejectedCall(IntPtr.Zero, 0, 1));
            Assert.Equal(100, filter.RetryRejectedCall(IntPtr.Zero, 0, 2));
        }

        [Fact]
        public void LayoutElementIsReadAndAnUnknownControlTypeIsRefused()
        {
            const string xml = "<ControlDescription><TYPE>DX_RichEdit</TYPE><CAPTION>Findings</CAPTION><LEFT>10</LEFT>"
                + "<TOP>20</TOP><WIDTH>300</WIDTH><HEIGHT>100</HEIGHT><PHRASES><PHRASE>next field</PHRASE></PHRASES>"
                + "<EDITMODE>DESK</EDITMODE><ID>Findings</ID></ControlDescription>";
            ControlDescription cd = ControlDescription.Create(XmlReader.Create(new StringReader(xml)));

            Assert.Equal(ControlDescription.Type.DX_RichEdit, cd.ControlType);
            Assert.Equal("Findings", cd.ControlIdentifier);
            Assert.Equal(20, cd.PositionY);
            Assert.Equal(new[] { "next field" }, cd.Phrases);

            Assert.Throws<InvalidOperationException>(() => ControlDescription.Create(
                XmlReader.Create(new StringReader("<ControlDescription><TYPE>Notepad</TYPE></ControlDescription>"))));
        }

        [Fact]
        public void ShippedLayoutsAndTheWordBindingBindTheirEditMode()
        {
            // The edit modes of every control of the shipped layouts, read as the demo reads a
            // layout, and the one the Word / Outlook binding passes (IReporting's default).
            var editModes = new List<string>();
            string[] layouts = Directory.GetFiles(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Layouts"), "*.xml");
            Assert.Equal(6, layouts.Length);
            foreach (string layout in layouts)
            {
                using (XmlReader reader = XmlReader.Create(layout))
                {
                    while (reader.ReadToFollowing("ControlDescription"))
                    {
                        editModes.Add(ControlDescription.Create(reader.ReadSubtree()).EditMode);
                    }
                }
            }
            editModes.Add((string)typeof(IReporting).GetMethod("BindSpeechEnabledUIElement").GetParameters()[1].DefaultValue);

            // Reporting parses the edit mode and hands it to its UI element controller; this one
            // already holds an element of another type, so it refuses the (non-WPF) element next.
            Type reportingType = typeof(PELVOVAN.Reporting.Reporting);
            Type stateType = reportingType.GetNestedType("InitializedState", BindingFlags.NonPublic);
            object state = stateType.GetMethod("GetInstance").Invoke(null, null);
            object reporting = FormatterServices.GetUninitializedObject(reportingType);
            object controller = FormatterServices.GetUninitializedObject(typeof(UIElementController));
            GC.SuppressFinalize(reporting);
            GC.SuppressFinalize(controller);
            typeof(UIElementController).GetField("activeElementType", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(controller, typeof(string));
            reportingType.GetField("uiElementController", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(reporting, controller);
            Assert.Equal(13, editModes.Count);
            foreach (string editMode in editModes)
            {
                var ex = Assert.Throws<TargetInvocationException>(() => stateType.GetMethod("AddUIElement").Invoke(state, new object[] { reporting, new object(), editMode, null }));
                Assert.Equal(RSDKUIElementException.UIElementExceptionReasons.MixedEditorTypes, Assert.IsType<RSDKUIElementException>(ex.InnerException).Reason);
            }
        }
    }
}
