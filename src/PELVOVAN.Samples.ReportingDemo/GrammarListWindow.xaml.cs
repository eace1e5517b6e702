/*
 * Lets the user view, add, remove, activate and deactivate the grammars of a reporting instance.
 * Each action calls the reporting object's Grammars service first and then mirrors the result in
 * the observable collection shared with the caller, which the list view shows. Selection changes
 * drive the buttons: Remove whenever an item is selected, and only the activation button that
 * would change the item's current state. Backend errors are shown in message boxes instead of
 * propagating.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using Microsoft.Win32;
using PELVOVAN.Exceptions;
using PELVOVAN.Reporting.Interfaces;

namespace PELVOVAN.Samples.ReportingDemo
{
    /// <summary>
    /// Interaction logic for GrammarListWindow.xaml
    /// </summary>
    public partial class GrammarListWindow : Window
    {
        /// <summary>
        /// Reporting instance whose Grammars service holds the grammar state; it is supplied by the
        /// caller, not created here.
        /// </summary>
        IReporting _reporting;

        public GrammarListWindow(ObservableCollection<GrammarData> grammars, IReporting reporting)
        {
            _reporting = reporting;

            InitializeComponent();

            // The same collection instance the caller passed, so additions and removals here are
            // visible to the caller too.
            this.Grammars = grammars;
        }

        public ObservableCollection<GrammarData> Grammars { get; set; }

        private void RemoveButton_Click(object sender, RoutedEventArgs e)
        {
            // Relies on the selection handler enabling Remove only while an item is selected; a
            // null selection would fail at the next line.
            var currentGrammarData = (GrammarData)_grammarListView.SelectedItem;

            var currentPELVOVANId = currentGrammarData.PELVOVANId;

            try
            {
                _reporting.Grammars.Remove(currentPELVOVANId);
            }
            catch (Exception ex)
            {
                MessageBox.Show(
                    String.Format("Failed to remove grammar.\nReason: {0}", ex.Message));
            }

            // Runs after the try/catch, so the entry leaves the local list even when the backend
            // removal threw and a message was shown.
            this.Grammars.Remove(currentGrammarData);
        }

        private void AddButton_Click(object sender, RoutedEventArgs e)
        {
            var openFileDialog = new OpenFileDialog();
            openFileDialog.Filter = "Grammar Files (*.xml)|*.xml|All Files (*.*)|*.*";
            openFileDialog.RestoreDirectory = true;
            var result = openFileDialog.ShowDialog();
            if (result == true)
            {
                Guid grammarId;
                try
                {
                    // Add returns the backend's id for the file, and the grammar is activated at
                    // once; it enters the local list, marked active, only after both calls
                    // succeed.
                    grammarId = _reporting.Grammars.Add(openFileDialog.FileName);
                    _reporting.Grammars.Activate(grammarId, true);
                    this.Grammars.Add(new GrammarData(grammarId, openFileDialog.FileName, true));
                }
                catch (PELVOVANNotAllowedException)
                {
                    MessageBox.Show("Grammars can not be added at the moment.");
                }
                catch (System.Runtime.Serialization.SerializationException)
                {
                    MessageBox.Show("An error occurred while opening the grammar file " + openFileDialog.FileName);
                }
                catch (PELVOVANGrammarLanguageMismatchException ex)
                {
                    // Shows the grammar name and language carried by the exception next to the
                    // reporting's recognition language.
                    MessageBox.Show(string.Format("The selected grammar file {0}\r\n has a different language than the reporting ({1}) recognition [{2}].",
                                    ex.GrammarName, ex.Language, _reporting.SpeechRecognitionLanguage));
                }
                catch (Exception)
                {
                    MessageBox.Show("Adding grammar failed.");
                }
            }
        }

        private void ActivateButton_Click(object sender, RoutedEventArgs e)
        {
            HandleGrammarActivation(true);
        }

        private void DeactivateButton_Click(object sender, RoutedEventArgs e)
        {
            HandleGrammarActivation(false);
        }

        private void GrammarListView_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // AddedItems is empty when the selection was only cleared, such as after the selected
            // grammar is removed, and then all three buttons are disabled.
            if (e.AddedItems.Count > 0)
            {
                var currentItem = (GrammarData)_grammarListView.SelectedItem;

                _removeButton.IsEnabled = true;
                // Example: an active grammar enables only Deactivate, an inactive one only
                // Activate.
                _activateButton.IsEnabled = !currentItem.IsActivated;
                _deactivateButton.IsEnabled = currentItem.IsActivated;
            }
            else
            {
                _removeButton.IsEnabled = false;
                _activateButton.IsEnabled = false;
                _deactivateButton.IsEnabled = false;
            }
        }

        /// <summary>
        /// Exceptions from Activate are reported in a message box; the local flag is updated only
        /// after the backend call succeeds.
        /// </summary>
        private void HandleGrammarActivation(bool activate)
        {
            var currentItem = (GrammarData)_grammarListView.SelectedItem;

            try
            {
                _reporting.Grammars.Activate(currentItem.PELVOVANId, activate);
            }
            catch (Exception ex)
            {
                MessageBox.Show(
                    String.Format("Failed to change grammar activation.\nReason: {0}", ex.Message));
                return;
            }

            currentItem.IsActivated = activate;

            // Refreshed here because the selection itself does not change, so the selection
            // handler does not run.
            _activateButton.IsEnabled = !currentItem.IsActivated;
            _deactivateButton.IsEnabled = currentItem.IsActivated;
        }
    }
}
