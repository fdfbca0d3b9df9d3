// Stand-in for the serial port and the infrared receiver wired to it, for machines without them.
// The port name is the path of a recording: LIRC mode2 text, one "pulse N" (IR burst) or "space N"
// (no IR) a line, N in microseconds. A burst drives CTS low, a space high; the recording plays on a
// background thread once a handler is attached to PinChanged, and the line stays high after it.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;

namespace System.IO.Ports
{
	public enum SerialPinChange
	{
		CtsChanged
	}

	public class SerialPinChangedEventArgs : EventArgs
	{
		SerialPinChange eventType;

		public SerialPinChange EventType
		{
			get
			{
				return eventType;
			}
		}

		internal SerialPinChangedEventArgs(SerialPinChange eventType)
		{
			this.eventType = eventType;
		}
	}

	public delegate void SerialPinChangedEventHandler(object sender, SerialPinChangedEventArgs e);

	public class SerialPort : IDisposable
	{
		string PortName;
		List<bool> Levels = new List<bool>(); // CTS level of each stretch of the recording
		List<long> Lengths = new List<long>(); // its length, in Stopwatch ticks
		SerialPinChangedEventHandler pinChanged = null;
		Thread Playback = null;
		volatile bool Disposed = false;

		bool Level = false; // unpowered until the recording plays
		bool NextLevel = false;
		long NextChangeTime = long.MaxValue;

		public SerialPort(string portName)
		{
			PortName = portName;
		}

		/// <summary>
		/// Only stored here; the real SerialPort sets the DTR and RTS lines.
		/// </summary>
		public bool DtrEnable { get; set; }

		public bool RtsEnable { get; set; }

		/// <summary>
		/// Answers before Open too, where the real SerialPort throws InvalidOperationException.
		/// </summary>
		public bool CtsHolding
		{
			get
			{
				return Stopwatch.GetTimestamp() >= NextChangeTime ? NextLevel : Level;
			}
		}

		public event SerialPinChangedEventHandler PinChanged
		{
			add
			{
				pinChanged += value;
				if (Playback == null)
				{
					Playback = new Thread(Play);
					Playback.IsBackground = true;
					Playback.Start();
				}
			}
			remove
			{
				pinChanged -= value;
			}
		}

		public void Open()
		{
			foreach (string line in File.ReadAllLines(PortName))
			{
				string[] words = line.Split(new char[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries);
				if (words.Length != 2)
					continue;

				bool level = words[0] != "pulse";
				long length = long.Parse(words[1]) * Stopwatch.Frequency / 1000000;
				if (Levels.Count > 0 && Levels[Levels.Count - 1] == level)
					Lengths[Lengths.Count - 1] += length;
				else
				{
					Levels.Add(level);
					Lengths.Add(length);
				}
			}
		}

		void Play()
		{
			for (int i = 0; i <= Levels.Count && !Disposed; i++)
			{
				bool level = i < Levels.Count ? Levels[i] : true;
				long now = Stopwatch.GetTimestamp();
				NextLevel = i + 1 < Levels.Count ? Levels[i + 1] : true;
				NextChangeTime = i < Levels.Count ? now + Lengths[i] : long.MaxValue;

				if (level != Level)
				{
					Level = level;
					SerialPinChangedEventHandler handler = pinChanged;
					if (handler != null)
						handler(this, new SerialPinChangedEventArgs(SerialPinChange.CtsChanged));
				}

				while (Stopwatch.GetTimestamp() < NextChangeTime && !Disposed)
				{
				}
			}
		}

		public void Dispose()
		{
			Disposed = true;
		}
	}
}
