/*
 * Drives word highlighting during audio playback on a background worker thread. Start records the
 * speed, clears the queue, starts the worker if it has never run and releases it; callers then
 * pass each audio position to Update, which finds the word at that position and queues an event
 * only when the word changes. The worker takes queued events every 100 ms, skipping older ones
 * when it falls behind, and raises Highlight through the reporting synchronization context. Stop
 * parks the worker, which then raises one event with Speed 0 to clear the highlight, and Dispose
 * ends the thread.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PELVOVAN.Internal.Common;
using System.Threading;

namespace PELVOVAN.Internal.Core
{
	internal sealed class PlaybackHighlighting : IDisposable
	{
		public event EventHandler<WordHighlightEventArgs> Highlight;
		public bool IsEnabled { get; set; }
		/// <summary>
		/// Write-only. It throws while mSpeed is positive, which holds from a Start with positive
		/// speed until Stop, and it stops the highlighter before throwing.
		/// </summary>
		public List<SpeechResultWord> WordList
		{
			set
			{
				if (mSpeed > 0)
				{
					Stop();
					PELVOVANContainer.CurrentLog.Error("PlaybackHighlighting: Cannot set the wordlist while playback is in progress.");
					throw new Exception("PlaybackHighlighting: Cannot set the wordlist while playback is in progress.");
				}
				m_srwList = value;
			}
		}

		/// <summary>
		/// Each instance has its own queue, guarded by its own lock.
		/// </summary>
		List<WordHighlightEventArgs> s_queue;
		readonly Object m_lockObj = new Object();
		readonly Thread m_worker;
		/// <summary>
		/// Set only by Dispose; ends the worker's outer loop.
		/// </summary>
		volatile bool m_done;
		/// <summary>
		/// True from Start until Stop, Dispose or a disabled Update; keeps the worker in its
		/// draining loop.
		/// </summary>
		volatile bool m_running;
		/// <summary>
		/// Gate the idle worker waits on: Start and Dispose set it, while Stop and a disabled
		/// Update reset it.
		/// </summary>
		ManualResetEvent m_idle;
		List<SpeechResultWord> m_srwList;
		/// <summary>
		/// Word most recently queued. Update compares against it so an unchanged position adds no
		/// event, and Stop nulls it so the next Start highlights again.
		/// </summary>
		SpeechResultWord m_lastWordHighlighted;
		/// <summary>
		/// Speed copied into queued events; zero marks playback as stopped.
		/// </summary>
		int mSpeed;

		static PlaybackHighlighting()
		{
		}

		public PlaybackHighlighting()
		{
			s_queue = new List<WordHighlightEventArgs>();

			m_worker = new Thread(() =>
			{
				PELVOVANContainer.CurrentLog.Debug("PlaybackHighlighting worker thread: started");
				while (!m_done)
				{
					m_idle.WaitOne();
					while (m_running)
					{
						WordHighlightEventArgs e = null;
						lock (m_lockObj)
						{
							// Keeps the worker from lagging: with more than two pending, all but
							// the last two are dropped and the older of those is raised. With five
							// queued, three are removed, the fourth is raised and the fifth waits
							// for the next pass.
							int size = s_queue.Count;
							if (size > 2)
								s_queue.RemoveRange(0, size - 2);
							if (size > 0)
							{
								e = s_queue[0];
								s_queue.Remove(e);
							}
						}

						if (e != null && Highlight != null) 
						{
							// post to the message queue on the UI thread of the reporting object
							try
							{
								// the lambda will be converted into a SendOrPostCallback delegate as the signature matches
								PELVOVANContainer.ReportingSynchronizationContextSend(s => Highlight(this, e));
							}
							catch (Exception ex)
							{
								// of here is a serious problem...
								PELVOVANContainer.CurrentLog.Error("Post of PlaybackHighlighting event failed", ex);
							}
						}

						// Paces delivery to at most one event per 100 ms.
						Thread.Sleep(100);
					}

					// m_running == false
					// clear the screen
					try
					{
                        //null object will be passed down through WordHighlightEventArgs.WordToHighlight within PelvovanInternalSpeechDocumentReader, which will then ignore it
                        WordHighlightEventArgs e = new WordHighlightEventArgs() { Speed = 0 };

						PELVOVANContainer.ReportingSynchronizationContextPost(s =>
						{
							if (Highlight != null)
								Highlight(this, e);
						});
					}
					catch (Exception ex)
					{
						// of here is a serious problem...
						PELVOVANContainer.CurrentLog.Error("Clearing the highlighted text failed", ex);
					}
				}
				PELVOVANContainer.CurrentLog.Debug("PlaybackHighlighting worker thread: stopped");
			})
			{
				Name = "Playback Worker",
				Priority = ThreadPriority.Lowest,
				IsBackground = true
			};

			m_idle = new ManualResetEvent(false);
		}

		public void Start(TimeSpan currentAudioPosition, int speed = 1)
		{
			if ((m_srwList == null) || (m_srwList.Count == 0))
			{
				PELVOVANContainer.CurrentLog.Warn("PlaybackHighlighting: SRW set is null/empty " + (m_srwList == null ? "(NULL)" : "(EMPTY)"));
				return;
			}
			if (!IsEnabled)
			{
				PELVOVANContainer.CurrentLog.Debug("PlaybackHighlighting: Is disabled using this.IsEnabled");
				return;
			}
			mSpeed = speed;

			// clear the queue
			lock (m_lockObj)
			{
				s_queue.Clear();
			}

			m_running = true;

			// A thread can be started only once, so later Starts just reopen the gate.
			if ((this.m_worker.ThreadState & ThreadState.Unstarted) == ThreadState.Unstarted)
				this.m_worker.Start();
			m_idle.Set();

			// Queues the word at the starting position right away.
			Update(currentAudioPosition);
		}

		public void Update(TimeSpan currentAudioPosition)
		{
			if ((m_srwList == null) || (m_srwList.Count == 0))
			{
				PELVOVANContainer.CurrentLog.Warn("PlaybackHighlighting: SRW set is null/empty " + (m_srwList == null ? "(NULL)" : "(EMPTY)"));
				return;
			}
			if (!IsEnabled)
			{
				PELVOVANContainer.CurrentLog.Debug("PlaybackHighlighting: Is disabled using this.IsEnabled");
				m_idle.Reset();
				m_running = false;
				return;
			}

			//get the word to highlight based on the current speech position
			var wordToHighlight = m_srwList.GetWordAtAudioPosition((long)currentAudioPosition.TotalMilliseconds);

			// only update of the selected word has changed
			if (wordToHighlight == m_lastWordHighlighted)
				return;
			// A word whose grapheme is a period is not highlighted, and m_lastWordHighlighted
			// stays on the previous word.
			if (wordToHighlight != null && wordToHighlight.Grapheme == ".")
				return;

			m_lastWordHighlighted = wordToHighlight;
			var eventArgs = new WordHighlightEventArgs() { 
									AudioPosition = (long)currentAudioPosition.TotalMilliseconds, 
									WordToHighlight = m_lastWordHighlighted,
                                    Speed = m_lastWordHighlighted == null ? 0 : mSpeed //dont need to highlight words which are dont need to be read (eg <silence>)
            };

			if (PELVOVANContainer.PlaybackTrace && eventArgs.WordToHighlight != null)
			{
				PELVOVANContainer.TestLog.DebugFormat("TraceHighlightingDateToScreen|{0}: {1:hh.mm.ss.ffff}", eventArgs.WordToHighlight.Grapheme, eventArgs.WordToHighlight.AudioLength);
			}

			lock (m_lockObj)
			{
				s_queue.Add(eventArgs);
			}
		}

		public void Stop()
		{
			PELVOVANContainer.CurrentLog.DebugFormat("Playhighlight stop called at {0:hh.mm.ss.ffff}", new object[0]);
			// Zeroing mSpeed lets WordList be set again. Clearing m_running ends the worker's
			// inner loop, so the worker sends the clearing event and then waits on m_idle.
			mSpeed = 0;
			m_idle.Reset();
			m_running = false;
			
			// clear the queue
			lock (m_lockObj)
			{
				s_queue.Clear();
			}

			m_lastWordHighlighted = null;
		}

		public void Dispose() 
		{
			// m_done is set before the gate opens, so the woken worker leaves both loops instead
			// of waiting again. The join runs only if the thread was started, and the thread gets
			// 2 seconds before it is aborted.
			m_done = true;
			m_running = false;
			m_idle.Set();
			if ((this.m_worker.ThreadState & ThreadState.Unstarted) == 0)
			{
				if (!m_worker.Join(2000))
				{
					PELVOVANContainer.CurrentLog.Warn("PlaybackHighlighting thread: failed to join, aborting");
					m_worker.Abort();
				}
			}

			if (m_idle != null)
			{
				m_idle.Dispose();
				m_idle = null;
			}
            GC.SuppressFinalize(this);
		}
	}
}
