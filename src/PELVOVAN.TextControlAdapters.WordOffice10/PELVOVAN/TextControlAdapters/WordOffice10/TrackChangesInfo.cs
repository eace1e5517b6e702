/*
 * Reads Word's revision-tracking and markup display settings from a document's active window into
 * an immutable snapshot, derives an adjusted copy, and writes a snapshot back to a document.
 * FromDocument and ApplyToDocument each fetch the window and its View and release both COM objects
 * when done. The nested WordExperimentalFeatures wrapper reaches View.Experimental through late
 * binding to read or write the markup mode, and it stays inert when that object can't be obtained.
 * A Markup value of null therefore means markup mode was unavailable, and the View's
 * ShowRevisionsAndComments flag is used in its place.
 */
using System;
using System.Runtime.InteropServices;
using Microsoft.Office.Interop.Word;
using PELVOVAN.Internal.Common;

namespace PELVOVAN.TextControlAdapters.WordOffice10
{
	public class TrackChangesInfo
	{
		/// <summary>
		/// The members take the numbers 0, 1 and 2 in declaration order, and the cast of the
		/// late-bound MarkupMode maps onto them by that number.
		/// </summary>
		public enum MarkupTypes
		{
			NoMarkup,
			SimpleMarkup,
			AllMarkup
		}

		public bool IsTrackingActive { get; private set; }
		public bool ShowComments { get; private set; }
		public WdRevisionsView RevisionsView { get; private set; }
		public MarkupTypes? Markup { get; private set; }
		public bool ShowRevisionsAndComments { get; private set; }
		public bool ShowInsertionsAndDeletions { get; private set; }

		/// <summary>
		/// Instances come only from FromDocument or ModifiedForPelvovanActivity.
		/// </summary>
		private TrackChangesInfo()
		{
		}

		public static TrackChangesInfo FromDocument(_Document document)
		{
			var window = document.ActiveWindow;
			var view = window.View;

			MarkupTypes? markup = null;
			// The experimental wrapper is disposed before the property reads below, so its COM
			// object is released whether or not the reads fail.
			using (var features = new WordExperimentalFeatures(window))
			{
				markup = features.GetMarkupCapable();
			}

			TrackChangesInfo info;
			try
			{
				info = new TrackChangesInfo
				{
					IsTrackingActive = document.TrackRevisions,
					ShowComments = view.ShowComments,
					ShowRevisionsAndComments = view.ShowRevisionsAndComments,
					ShowInsertionsAndDeletions = view.ShowInsertionsAndDeletions,
					RevisionsView = view.RevisionsView,
					Markup = markup
				};
			}
			catch (COMException ex)
			{
				// Word 2019 (build 5332.1000) throws a COM exception "Attempt to access invalid document" if the 
				// document has recently been recovered from autorecover. The two properties ShowRevisionsAndComments
				// and ShowInsertionsAndDeletions are not valid in that situation.
				if (ex.ErrorCode == unchecked((int)0x800A11FD))
					return null;

				// Any other COM error propagates unchanged.
				throw;
			}

			if (view != null)
			{
				Marshal.ReleaseComObject(view);
				view = null;
			}

			if (window != null)
			{
				Marshal.ReleaseComObject(window);
				window = null;
			}

			return info;
		}

		/// <summary>
		/// Builds a copy that hides comments and tones down revision display; the original is left
		/// untouched.
		/// </summary>
		public TrackChangesInfo ModifiedForPelvovanActivity()
		{
			var copy = new TrackChangesInfo
			{
				IsTrackingActive = IsTrackingActive,
				ShowComments = false,
				ShowRevisionsAndComments = ShowRevisionsAndComments,
				Markup = Markup,
				RevisionsView = RevisionsView
			};

			// With markup mode available, only AllMarkup is lowered to SimpleMarkup; without it,
			// the View's two show flags are turned off instead.
			if (Markup != null)
			{
				if (Markup == MarkupTypes.AllMarkup)
					copy.Markup = MarkupTypes.SimpleMarkup;
			}
			else
			{
				if (ShowRevisionsAndComments)
					copy.ShowRevisionsAndComments = false;

				if (ShowInsertionsAndDeletions)
					copy.ShowInsertionsAndDeletions = false;
			}

			// Runs after the markup branch and overrides it, so an Original view with Markup
			// AllMarkup, or with null, ends as Final with SimpleMarkup.
			if (RevisionsView == WdRevisionsView.wdRevisionsViewOriginal)
			{
				copy.RevisionsView = WdRevisionsView.wdRevisionsViewFinal;
				copy.Markup = MarkupTypes.SimpleMarkup;
			}

			return copy;
		}

		public void ApplyToDocument(_Document document)
		{
			var window = document.ActiveWindow;
			var view = window.View;

			document.TrackRevisions = IsTrackingActive;
			view.ShowComments = ShowComments;
			// The revisions view is set before the markup mode.
			view.RevisionsView = RevisionsView;

			using (var features = new WordExperimentalFeatures(window))
				features.SetMarkupCapable(Markup);

			// ShowRevisionsAndComments is written only when there is no markup mode to apply.
			if (Markup == null)
				view.ShowRevisionsAndComments = ShowRevisionsAndComments;

			if (view != null)
			{
				Marshal.ReleaseComObject(view);
				view = null;
			}

			if (window != null)
			{
				Marshal.ReleaseComObject(window);
				window = null;
			}
		}

		private sealed class WordExperimentalFeatures : IDisposable
		{
			private dynamic experimental;

			public WordExperimentalFeatures(Window window)
			{
				// Since build is not available, check for word version
				var wordVersion = WordDocumentWrapper.GetWordVersion(window.Document);
				// Version 0 does not return here, so an unknown version still tries the
				// experimental lookup.
				if (wordVersion > 0 && wordVersion < 15)
					return;

				View view = null;
				try
				{
					try
					{
						view = window.View;
						// The dynamic access raises RuntimeBinderException when the View has no
						// Experimental member, and experimental then stays null.
						this.experimental = ((dynamic)view).Experimental;
					}
					catch (Microsoft.CSharp.RuntimeBinder.RuntimeBinderException ex)
					{
						PELVOVANContainer.CurrentLog.Debug(string.Format(@"Word View.Experimental feature is not available.  Exception: {0}",ex));
					}
				}
				finally
				{
					// The View is needed only to fetch Experimental, so it is released here while
					// the Experimental object is kept until Dispose.
					if (view != null)
					{
						Marshal.ReleaseComObject(view);
						view = null;
					}
				}
			}

			public MarkupTypes? GetMarkupCapable()
			{
				return (this.experimental == null) ? (MarkupTypes?)null : (MarkupTypes?)this.experimental.MarkupMode;
			}

			public void SetMarkupCapable(MarkupTypes? value)
			{
				// A null value leaves Word's current markup mode as it is.
				if (this.experimental == null || value == null)
					return;

				this.experimental.MarkupMode = value.Value;
			}

			public void Dispose()
			{
				if (this.experimental != null)
				{
					Marshal.ReleaseComObject(this.experimental);
					this.experimental = null;
				}
			}
		}
	}
}
