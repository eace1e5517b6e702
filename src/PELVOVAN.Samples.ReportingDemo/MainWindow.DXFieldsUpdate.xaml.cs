/*
 * Walks every LabelTextBoxCtrl in ClientGrid and edits each one's rich-edit document in four
 * stages: it rewrites document variables and refreshes the fields whose code names them, replaces
 * the text of two named bookmarks, deletes fields matching a fixed name list, and inserts pairs of
 * REF fields with hidden and visible result text. ListVariables, ListBookmarks and ListFields run
 * before and after the edits, so the trace shows the document state on both sides. The document is
 * reached through dynamic, and SubDocument.Replace is bound by reflection once and invoked for
 * every document. Each stage keeps its BeginUpdate/EndUpdate calls balanced.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Dynamic;
using System.IO;
using System.IO.IsolatedStorage;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using PELVOVAN.Reporting.Controls.Wpf;
namespace PELVOVAN.Samples.ReportingDemo
{
	public partial class MainWindow : System.Windows.Window
	{
		private void UpdateDXFieldsCmd(Object sender, ExecutedRoutedEventArgs e)
		{
			// Matching uses Contains on the field code, so the last five names, which begin with a
			// space, only match a code that has a space before the name, and their variables are
			// stored under the spaced name.
			String[] arrVariables = new String[]
                                    {
                                        "DOCVAR_Surname", "DOCVAR_Forename", "DOCVAR_DateOfBirth", "DOCVAR_Address",
                                        "DOCVAR_TelephoneNumber", "DOCVAR_DateOfAdmission", "DOCVAR_DateOfDischarge",
                                        "DOCVAR_MedicalRecordNumber", "DOCVAR_DischargeDiagnosis", " DOCVAR_EoNE_F1",
                                        " DOCVAR_EoNE_F2", " DOCVAR_EoNE_F3", " DOCVAR_EoNE_F4", " DOCVAR_EoNE_F5"
                                    };

			Trace.WriteLine("UpdateDXFields - UpdateDXFieldsCmd entering.");

			// Taken once per command, so every control's document gets the same suffix in its
			// variable values and REF results.
			var strNextField = GetNextPseudoRandomFieldElement();
			// Assembly.Load throws if this exact assembly identity cannot be resolved, which ends
			// the command before any document is touched.
			var asmRTF = Assembly.Load("DevExpress.RichEdit.v15.2.Core, Version=15.2.9.0, Culture=neutral, PublicKeyToken=b88d1754d700e49a");
			var type = asmRTF.GetType("DevExpress.XtraRichEdit.API.Native.SubDocument");
			var methodInfo = type.GetMethod("Replace");

			// for each letter/form
			foreach (LabelTextBoxCtrl wpfLblTxtBox in ClientGrid.Children)
			{
				// get a reference to DXRichEdit's ActiveDocument
				var ctrlWPFEditCtrl = (System.Windows.Controls.Control)wpfLblTxtBox.EditControl;
				// Typed as dynamic, so every member used on the document below is resolved at run
				// time.
				var objDocument = ((dynamic)ctrlWPFEditCtrl).Document;

				ListVariables(ctrlWPFEditCtrl, arrVariables);
				ListBookmarks(ctrlWPFEditCtrl);
				ListFields(ctrlWPFEditCtrl);

				#region change field(s) content...

				Trace.WriteLine("UpdateDXFields - pre: changing ActiveDocument.Fields; change field(s) content...");
				// Starts at -1 so the first field is traced as field 0.
				Int32 intIntFieldCounter = -1;
				foreach (dynamic objDXField in objDocument.Fields)
				{
					intIntFieldCounter++;
					// Each field gets its own batch, closed at the end of the same iteration.
					objDocument.BeginUpdate(); // lock the document before changing the field

					// Opened on the field's result range and closed, with the same object, after
					// the variable loop.
					var objSubDocument = objDXField.ResultRange.BeginUpdateDocument();

					string strFieldCode = objDocument.GetText(objDXField.CodeRange);

					String strFieldResult = String.Empty;
					// A code that contains several names is processed once per name. For example,
					// a code naming DOCVAR_Surname sets that variable to "DOCVAR_Surname.Value."
					// plus strNextField, then updates the field.
					foreach (String strVariableName in arrVariables)
					{
						if (strFieldCode.Contains(strVariableName))
						{
							var _Variables = objDocument.Variables;
							var _Variable_strVariableName = (String)_Variables[strVariableName];

							if (_Variable_strVariableName != null)
							{
								// Removed before Add so the name is never added while an entry for
								// it already exists.
								objDocument.Variables.Remove(strVariableName);
							}
							_Variable_strVariableName = $"{strVariableName}.Value.{strNextField}";

							objDocument.Variables.Add(strVariableName, _Variable_strVariableName);
							objDXField.Update();

							strFieldCode = objDocument.GetText(objDXField.CodeRange);
							strFieldResult = objDocument.GetText(objDXField.ResultRange);

							Trace.WriteLine($"UpdateDXFields - updated field {intIntFieldCounter} (before EndUpdate): code: {strFieldCode}, result: {strFieldResult}");
						}
					}
					objDXField.ResultRange.EndUpdateDocument(objSubDocument);
					objDocument.EndUpdate(); // unlock the document after the update

					// Read again after EndUpdate so the trace can be compared with the value read
					// inside the batch.
					strFieldCode = objDocument.GetText(objDXField.CodeRange);
					strFieldResult = objDocument.GetText(objDXField.ResultRange);

					Trace.WriteLine($"UpdateDXFields - field {intIntFieldCounter} (after EndUpdate): code: {strFieldCode}, result: {strFieldResult}");
				}

				#endregion

				#region bookmark contents

				Trace.WriteLine("UpdateDXFields - pre: changing ActiveDocument.Bookmarks contents...");
				// A separate call from strNextField, so bookmark text carries its own suffix.
				var strSpecificBookmarkNamePrefix = GetNextPseudoRandomFieldElement();

				const string strBookmarkName1 = "BOOKMARK_CustomData1";
				const string strBookmarkName2 = "BOOKMARK_CustomData2";
				objDocument.BeginUpdate();

				bool blnB1Visited = false;
				bool blnB2Visited = false;

				// Names are compared exactly. The flags only record whether each bookmark was
				// found, for the trace below.
				foreach (var objBookmark in objDocument.Bookmarks)
				{
					if (objBookmark.Name == strBookmarkName1)
					{
						blnB1Visited = true;

						// Replace is invoked with objDocument as its target, so the document
						// object must be an instance of the reflected SubDocument type.
						methodInfo.Invoke(objDocument, new object[] { objBookmark.Range, $"{strBookmarkName1}.{strSpecificBookmarkNamePrefix}" });
					}
					else if (objBookmark.Name == strBookmarkName2)
					{
						blnB2Visited = true;

						methodInfo.Invoke(objDocument, new object[] { objBookmark.Range, $"{strBookmarkName2}.{strSpecificBookmarkNamePrefix}" });
					}
				}
				if (blnB1Visited == false)
				{
					Trace.WriteLine("UpdateDXFields - cannot manipulate bookmark [BOOKMARK_CustomData1]");
				}

				if (blnB2Visited == false)
				{
					Trace.WriteLine("UpdateDXFields - cannot manipulate bookmark [BOOKMARK_CustomData2]");
				}

				objDocument.EndUpdate();

				#endregion

				#region delete some fields

				Trace.WriteLine("UpdateDXFields - changing ActiveDocument.Fields; delete some fields...");

				String[] arrFieldNamesExistingOrNonExistingSet1 = { "DOCVAR_EoNE_F1", "DOCVAR_EoNE_F2", "DOCVAR_EoNE_F3" };
				String[] arrFieldNamesExistingOrNonExistingSet2 = { "DOCVAR_EoNE_F4", "DOCVAR_EoNE_F5" };

				String[] arrFieldNamesExistingOrNonExistingSuperSet = { "DOCVAR_EoNE_F1", "DOCVAR_EoNE_F2", "DOCVAR_EoNE_F3", "DOCVAR_EoNE_F4", "DOCVAR_EoNE_F5" };

				Trace.WriteLine($"UpdateDXFields - arrFieldNamesExistingOrNonExistingSet1: {arrFieldNamesExistingOrNonExistingSet1.Length}: {String.Join(", ", arrFieldNamesExistingOrNonExistingSet1)}");
				Trace.WriteLine($"UpdateDXFields - arrFieldNamesExistingOrNonExistingSet2: {arrFieldNamesExistingOrNonExistingSet2.Length}: {String.Join(", ", arrFieldNamesExistingOrNonExistingSet2)}");
				Trace.WriteLine($"UpdateDXFields - arrFieldNamesExistingOrNonExistingSuperSet: {arrFieldNamesExistingOrNonExistingSuperSet.Length}: {String.Join(", ", arrFieldNamesExistingOrNonExistingSuperSet)}");

				string[] arrFieldNamesAccodingToChance;
				// Next(1, 3) returns 1 or 2, so Set1 (three names) and Set2 (two names) are
				// equally likely.
				if (_pseudoRnd.Next(1, 3) == 1)
				{
					arrFieldNamesAccodingToChance = arrFieldNamesExistingOrNonExistingSet1;
				}
				else
				{
					arrFieldNamesAccodingToChance = arrFieldNamesExistingOrNonExistingSet2;
				}

				// Each name triggers a full scan of the fields. Only the last matching field is
				// kept, so at most one field per name is deleted, and the deletion happens after
				// the scan rather than while it is enumerating.
				foreach (string strFieldName in arrFieldNamesExistingOrNonExistingSuperSet)
				{
					bool blnFound = false;

					dynamic objField2BeDeleted = null;
					foreach (var objField in objDocument.Fields)
					{
						string strFieldCode = objDocument.GetText(objField.CodeRange);

						if (strFieldCode.Contains(strFieldName))
						{
							objField2BeDeleted = objField;
						}
					}

					if (objField2BeDeleted != null)
					{
						string strCodeRange = objDocument.GetText(objField2BeDeleted.CodeRange);
						// The start is captured before Delete, and the empty RTF insertion is made
						// at that position.
						var objStartPosition = objField2BeDeleted.Range.Start;
						objDocument.Delete(objField2BeDeleted.Range);
						objDocument.InsertRtfText(objStartPosition, string.Empty);

						blnFound = true;
						Trace.WriteLine($"UpdateDXFields - deleted field with code: {strCodeRange}");
					}

					if (blnFound == false)
					{
						Trace.WriteLine($"UpdateDXFields - field to delete not found: {strFieldName}");
					}
				}

				#endregion

				#region change hidden content

				objDocument.BeginUpdate();

				foreach (String strBookmarkName in arrFieldNamesAccodingToChance)
				{
					// The hidden copy goes at the document start: its result is replaced, then its
					// characters are marked Hidden through the
					// BeginUpdateCharacters/EndUpdateCharacters pair.
					var objHiddenField = objDocument.Fields.Create(objDocument.Range.Start, $"REF {strBookmarkName}");
					methodInfo.Invoke(objDocument, new object[] { objHiddenField.ResultRange, $"hiddentext.{strBookmarkName}.{strNextField}" });

					var objCharacterProperties = objDocument.BeginUpdateCharacters(objHiddenField.ResultRange);
					objCharacterProperties.Hidden = true;
					objDocument.EndUpdateCharacters(objCharacterProperties);

					// The visible copy is created at the document end with the same REF code and
					// result text without the "hiddentext." prefix.
					var objVisibleField = objDocument.Fields.Create(objDocument.Range.End, $"REF {strBookmarkName}");
					methodInfo.Invoke(objDocument, new object[] { objVisibleField.ResultRange, $"{strBookmarkName}.{strNextField}" });
				}

				// Ends the batch begun at the start of this region.
				objDocument.EndUpdate();

				#endregion

				// Listing the variables, bookmarks and fields again shows the state after all four
				// stages, for comparison with the listing taken before them.
				ListVariables(ctrlWPFEditCtrl, arrVariables);
				ListBookmarks(ctrlWPFEditCtrl);
				ListFields(ctrlWPFEditCtrl);
			}
		}
	}
}
