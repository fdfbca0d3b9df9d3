/*
 * Decodes frames from edge timings: a start burst of 8.5–9.5 ms opens a frame, and each data bit
 * is judged by its burst plus the space after it. A space of about 2.25 ms after a start burst
 * marks a repeat of the last frame. The frame being built, the last valid frame and a timer since
 * the last event are kept between calls, so the handler must see every CTS edge in order.
 */
using System;
using System.Diagnostics;

namespace DrateNia.Infrared.Protocols
{
	class NecProtocolHandler : IRemoteControlProtocolHandler
	{

		const double MinimumStartBurstLength = 8.500e-3; // ideal=9ms, tolerance=.5ms
		const double MaximumStartBurstLength = 9.500e-3; // ideal=9ms, tolerance=.5ms

		const double MinimumRepeatSpaceLength = 1.75e-3; // ideal=2.250ms, tolerance=.5ms

		const double MaximumRepeatSpaceLength = 2.75e-3; // ideal=2.250ms, tolerance=.5ms

		/// <summary>
		/// The threshold is 1.6875 ms: a 0.56 ms burst plus a 0.56 ms space (1.12 ms) reads as 0,
		/// and plus a 1.69 ms space (2.25 ms) reads as 1.
		/// </summary>
		const double DataBitLengthThreshold = (1.125e-3 + 2.25e-3) / 2; // average of max logic 0 pulse and min logic 1 pulse lengths (1.125ms and 2.25ms)


		const double RepeatCommandMaxLength = 130e-3; // 120ms with margins
		double BurstLength = 0;
		bool ReceivingStartBit = false;
		NecCommand Command = null;
		NecCommand LastCommand = null;
		int LastCommandRepeatCount = 0;
		Stopwatch RepeatTimer = null;

		public event EventHandler<InfraredCommandReceivedEventArgs> CommandReceived;

		public NecProtocolHandler()
		{
			RepeatTimer = new Stopwatch();
			RepeatTimer.Start();
		}

		public void PinChanged(double time, bool newState)
		{
			// A rising edge ends a low period, so time is that period's length; it is kept as the
			// burst for the next data bit.
			if (newState)
			{
				BurstLength = time;
				if (time > MinimumStartBurstLength && time < MaximumStartBurstLength)
				{
					Command = new NecCommand();
					ReceivingStartBit = true;
				}
				else
				{
					ReceivingStartBit = false;
				}
			}
			else
			{
				// Still in the start-bit phase, this high period is the space after the start
				// burst; a long space passes with no action, and the next short burst clears the
				// flag.
				if (ReceivingStartBit)
				{
					if (LastCommand != null && time > MinimumRepeatSpaceLength && time < MaximumRepeatSpaceLength)
					{
						// More than 130 ms since the last event ends the repeat chain, so later
						// repeat codes are ignored until a new full frame arrives.
						if ((RepeatTimer.ElapsedTicks / (double)Stopwatch.Frequency) > RepeatCommandMaxLength)
							LastCommand = null;
						else
						{
							OnCommandReceived(new InfraredCommandReceivedEventArgs(LastCommand, ++LastCommandRepeatCount));
							RepeatTimer.Reset();
							RepeatTimer.Start();
						}
					}
				}
				else
				{
					double totalLength = BurstLength + time;
					if (Command != null)
					{
						Command.AddMostSignificantBit(totalLength > DataBitLengthThreshold);
						// At 32 bits the frame is checked and Command is cleared either way, so an
						// invalid frame is dropped and the next start burst begins afresh.
						if (Command.Count == 32)
						{
							if (Command.IsValid)
							{
								LastCommand = Command;
								OnCommandReceived(new InfraredCommandReceivedEventArgs(Command, LastCommandRepeatCount = 1));
								RepeatTimer.Reset();
								RepeatTimer.Start();
							}
							Command = null;
						}
					}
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
