/*
 * Records the input from attached touch devices into time-stamped frames, saves them as a CSV
 * file, and plays such a file back through EmulateTouchDevice. A small state machine governs it:
 * Off ignores everything, Idle waits, and Recording or Playback are entered from Idle and left
 * again through Stop or the end of playback. While recording, each contact copy is stamped with
 * the milliseconds since StartRecord, and contacts that share a stamp are merged into one frame
 * per ID. Playback reads the frames back and uses a DispatcherTimer whose interval is reset after
 * each frame to the gap before the next one, so the recorded timing is reproduced.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows;
using System.Windows.Threading;
using mivaVel.Input;

namespace mivaVel.Testing
{
	/// <summary>
	/// Starts in Idle, so device input is subscribed as soon as a device is attached, and Enable
	/// only has effect after Disable.
	/// </summary>
	public class TouchContactEmulator
	{
		private enum TouchEmulatorState { Off, Idle, Recording, Playback, Select, Stats }

		public event EventHandler PlaybackFinished;

		private TouchEmulatorState m_CurrentState;
		private Queue<TouchContactFrame> m_Frames;
		private TouchContactFrame m_CurrentFrame;
		private List<TouchDeviceBase> m_TouchDevices;
		private EmulateTouchDevice m_EmulateTouchDevice;
		private long m_BaseTime;
		private DispatcherTimer m_PlaybackTimer;
		private string m_CurrentFile;

		public EmulateTouchDevice EmulateTouchDevice
		{
			get { return m_EmulateTouchDevice; }
			set { m_EmulateTouchDevice = value; }
		}

		public TouchContactEmulator()
		{
			m_Frames = new Queue<TouchContactFrame>();
			m_CurrentState = TouchEmulatorState.Idle;
			m_TouchDevices = new List<TouchDeviceBase>();
		}

		/// <summary>
		/// Attaching the same device twice is ignored, so its handler is never subscribed twice.
		/// </summary>
		public void AttachTouchDevice(TouchDeviceBase device)
		{
			if (m_TouchDevices.Contains(device))
			{
				return;
			}
			m_TouchDevices.Add(device);
			if (m_CurrentState != TouchEmulatorState.Off)
			{
				device.OnDeviceInput += OnDeviceInput;
			}
		}

		public void DetachTouchDevice(TouchDeviceBase device)
		{
			if (!m_TouchDevices.Contains(device))
			{
				return;
			}
			if (m_CurrentState != TouchEmulatorState.Off)
			{
				device.OnDeviceInput -= OnDeviceInput;
			}
			m_TouchDevices.Remove(device);
		}

		private void OnDeviceInput(TouchContact record)
		{
			if (m_CurrentState == TouchEmulatorState.Recording)
			{
				// Copy.
				TouchContact contactCopy;
				contactCopy = new TouchContact(null, record.ID);
				// Environment.TickCount counts milliseconds, so stamps are milliseconds since
				// recording began.
				contactCopy.TimeStampTicks = Environment.TickCount-m_BaseTime;
				contactCopy.State = record.State;
				contactCopy.Position = new Point(record.Position.X, record.Position.Y);
				contactCopy.Velocity = new Point(record.Velocity.X, record.Velocity.Y);
				contactCopy.Size = new Size(record.Size.Width, record.Size.Height);
				contactCopy.Angle = record.Angle;
				contactCopy.Intensity = record.Intensity;
				contactCopy.AxisAlignedSize = new Size(record.AxisAlignedSize.Width, record.AxisAlignedSize.Height);

				// Record.
				if (m_CurrentFrame == null)
				{
					m_CurrentFrame = new TouchContactFrame(contactCopy.TimeStampTicks);
				}

				// A new stamp closes the current frame, so each queued frame holds only contacts
				// that share one stamp.
				if (m_CurrentFrame.Time != contactCopy.TimeStampTicks)
				{
					m_Frames.Enqueue(m_CurrentFrame);
					m_CurrentFrame = new TouchContactFrame(contactCopy.TimeStampTicks);
					m_CurrentFrame.Contacts.Add(contactCopy);
				}
				else
				{
					TouchContact foundContact = null;
					foreach (var contact in m_CurrentFrame.Contacts)
					{
						if (contactCopy.ID == contact.ID)
						{
							foundContact = contact;
							break;
						}
					}
					if (foundContact != null)
					{
						// Within one frame a later report replaces an earlier one for the same ID,
						// unless the earlier report was an Up, which is kept so the release is not
						// lost.
						if (foundContact.State != TouchContactState.TouchContactUp )
						{
							m_CurrentFrame.Contacts.Remove(foundContact);
							m_CurrentFrame.Contacts.Add(contactCopy);
						}
					}
					else
					{
						m_CurrentFrame.Contacts.Add(contactCopy);
					}
				}
			}
		}

		public void Enable()
		{
			if (m_CurrentState != TouchEmulatorState.Off)
			{
				return;
			}
			m_CurrentState = TouchEmulatorState.Idle;
			foreach (TouchDeviceBase device in m_TouchDevices)
			{
				device.OnDeviceInput += OnDeviceInput;
			}
		}

		public void Disable()
		{
			if (m_CurrentState == TouchEmulatorState.Off)
			{
				return;
			}
			m_CurrentState = TouchEmulatorState.Off;
			foreach (TouchDeviceBase device in m_TouchDevices)
			{
				device.OnDeviceInput -= OnDeviceInput;
			}
		}

		private int GetDistance(Point point1, Point point2)
		{
			double dx, dy;
			dx = point2.X - point1.X;
			dy = point2.Y - point1.Y;
			return (int)Math.Sqrt(dx * dx + dy * dy);
		}

		public void StartRecord(string filename)
		{
			if (m_CurrentState == TouchEmulatorState.Off)
			{
				return;
			}
			if (m_CurrentState == TouchEmulatorState.Idle)
			{
				try
				{
					m_CurrentFile = filename;
					if (File.Exists(m_CurrentFile))
					{
						// An existing file is deleted at the start, before anything is recorded.
						File.Delete(m_CurrentFile);
					}
					m_Frames.Clear();
					m_CurrentFrame = null;
					m_CurrentState = TouchEmulatorState.Recording;
					m_BaseTime = Environment.TickCount;
				}
				catch (Exception)
				{
					m_CurrentState = TouchEmulatorState.Idle;
				}
			}
		}

		public void Stop()
		{
			if (m_CurrentState == TouchEmulatorState.Playback || m_CurrentState == TouchEmulatorState.Select || m_CurrentState == TouchEmulatorState.Stats)
			{
				m_CurrentState = TouchEmulatorState.Idle;
			}
			else if (m_CurrentState == TouchEmulatorState.Recording)
			{
				TouchContact contactCopy;
				// A synthetic Up contact with ID -1 at (-1, -1) is fed through OnDeviceInput; it
				// closes the last real frame and leaves a final marker frame that is enqueued
				// next.
				contactCopy = new TouchContact(null, -1);
				contactCopy.Position = new Point(-1, -1);

				contactCopy.State = TouchContactState.TouchContactUp;
				OnDeviceInput(contactCopy);

				// Record.
				m_Frames.Enqueue(m_CurrentFrame);
				m_CurrentFrame = null;

				// Serialize & save to file.
				StreamWriter sw;
				try
				{
					sw = File.CreateText(m_CurrentFile);
					// The header's column order describes the lines that
					// TouchContactFrame.Serialize writes for each frame.
					sw.WriteLine("ID,TimeStampTicks,State,Position-X,Position-Y,Velocity-X,Velocity-Y,Size-Width,Size-Height,Angle,Intensity,AxisAlignedSize-Width,AxisAlignedSize-Height");
					foreach (var frame in m_Frames)
					{
						frame.Serialize(sw);
					}
					sw.Close();
				}
				catch (Exception)
				{
					m_CurrentState = TouchEmulatorState.Idle;
				}
				m_CurrentState = TouchEmulatorState.Idle;
			}
		}

		public void StartPlayback(string filename)
		{
			if (m_CurrentState == TouchEmulatorState.Off)
			{
				return;
			}

			if (m_CurrentState == TouchEmulatorState.Idle)
			{
				m_CurrentFile = filename;
				m_Frames.Clear();

				try
				{
					using (StreamReader sr = File.OpenText(m_CurrentFile))
					{
						// Ignore first line
						sr.ReadLine();
						while (!sr.EndOfStream)
						{
							m_Frames.Enqueue(new TouchContactFrame(sr));
						}
					}
				}
				catch (Exception)
				{
					m_CurrentFile = null;
					return;
				}

				// An empty file leaves the emulator Idle and raises no PlaybackFinished.
				if (m_Frames.Count == 0)
				{
					return;
				}

				m_CurrentState = TouchEmulatorState.Playback;
				m_BaseTime = m_Frames.Peek().Time;
				m_PlaybackTimer = new DispatcherTimer();
				m_PlaybackTimer.Tick += OnPlaybackTick;
				// The first tick waits for the first frame's recorded offset; for frames at 120,
				// 135 and 180 ms the ticks come after 120, 15 and 45 ms.
				m_PlaybackTimer.Interval = TimeSpan.FromMilliseconds(m_BaseTime);
				m_PlaybackTimer.Start();
			}
		}

		private void OnPlaybackTick(object sender, EventArgs e)
		{
			// Stop switches the state to Idle, and the next tick ends the timer here.
			if (m_CurrentState != TouchEmulatorState.Playback)
			{
				m_PlaybackTimer.Stop();
				return;
			}

			// Without a device to emulate on, playback ends silently, without PlaybackFinished.
			if (m_EmulateTouchDevice == null)
			{
				m_PlaybackTimer.Stop();
				m_CurrentState = TouchEmulatorState.Idle;
				return;
			}

			// Dequeue the first element
			TouchContactFrame removed = m_Frames.Dequeue();
			foreach (var contact in removed.Contacts)
			{
				m_EmulateTouchDevice.EmulateContact(contact);
			}

			// If the removed is the only item in the queue
			if (m_Frames.Count == 0)
			{
				m_PlaybackTimer.Stop();
				m_CurrentState = TouchEmulatorState.Idle;
				if (null != this.PlaybackFinished)
				{
					this.PlaybackFinished(this, new EventArgs());
				}
			}
			else
			{
				// Update timer.
				long newTime = m_Frames.Peek().Time;
				// m_BaseTime moves to each frame's time, so every interval is only the gap between
				// neighbouring frames.
				m_PlaybackTimer.Interval = TimeSpan.FromMilliseconds(newTime - m_BaseTime);
				m_BaseTime = newTime;
			}
		}
	}
}
