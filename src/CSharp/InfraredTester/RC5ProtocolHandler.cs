/*
 * Decodes 14-bit frames by timing every CTS edge in either direction. Any interval outside
 * 0.8–1.96 ms resets the frame with an implied first bit of 1. In-range intervals are long (one
 * bit period) or short (half a period). Bits are inserted at index 0, so the earliest bit ends up
 * most significant.
 */
using System;
using System.Diagnostics;

namespace DrateNia.Infrared.Protocols
{
	class RC5ProtocolHandler : IRemoteControlProtocolHandler
	{
		const double MinimumBitPulseLength = 800e-6; // 889e-6 with margins
		const double MaximumBitPulseLength = 1960e-6; // 1778e-6 with margins

		const double BitPulseLengthThreshold = 1380e-6; // average of max short and min long pulse;

		const double RepeatCommandMaxLength = 250e-3; // 113ms+2ms startup timebase uncertainty with margins

		RC5Command Command = null;
		bool WaitingHalfBit = false;
		RC5Command LastCommand = null;
		int LastCommandRepeatCount = 0;
		Stopwatch RepeatTimer = null;

		public event EventHandler<InfraredCommandReceivedEventArgs> CommandReceived;

		public RC5ProtocolHandler()
		{
			RepeatTimer = new Stopwatch();
			RepeatTimer.Start();
		}

		public void PinChanged(double time, bool newState)
		{
			// Idle gaps before a frame also land here, which is how a fresh frame starts.
			if (time < MinimumBitPulseLength || time > MaximumBitPulseLength)
			{
				Command = new RC5Command();
				Command.AddLeastSignificantBit(true);
				WaitingHalfBit = false;
			}
			else if (Command != null && Command.Count < 14)
			{
				// A long interval, or the second of two short ones, ends on a mid-bit edge, and
				// the bit is the inverse of the level just reached.
				if (time > BitPulseLengthThreshold)
				{
					WaitingHalfBit = false;
					Command.AddLeastSignificantBit(!newState);
				}
				else
				{
					if (WaitingHalfBit)
					{
						Command.AddLeastSignificantBit(!newState);
						WaitingHalfBit = false;
					}
					else
					{
						WaitingHalfBit = true;
					}
				}

				if (Command.Count == 14)
				{
					RC5Command receivedCommand = Command;
					Command = null;

					double repeatTime = RepeatTimer.ElapsedTicks / (double)Stopwatch.Frequency;
					// A different value, or more than 250 ms since the last frame, restarts the
					// count, so a new command's first event has Repeat 1.
					if (LastCommand != receivedCommand || repeatTime > RepeatCommandMaxLength)
					{
						LastCommandRepeatCount = 0;
						LastCommand = receivedCommand;
					}

					RepeatTimer.Reset();
					RepeatTimer.Start();

					OnCommandReceived(new InfraredCommandReceivedEventArgs(receivedCommand, ++LastCommandRepeatCount));
				}
			}
		}

		protected virtual void OnCommandReceived(InfraredCommandReceivedEventArgs e)
		{
			if (CommandReceived != null)
				CommandReceived(this, e);
		}
	}
}
