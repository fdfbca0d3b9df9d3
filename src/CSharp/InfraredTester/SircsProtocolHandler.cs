/*
 * Decodes frames by the length of each low period. A frame ends at 12, 15 or 20 bits when the line
 * does not go low again within 0.8 ms. Any high period longer than 0.8 ms, including the idle time
 * after a frame, clears the frame in progress.
 */
using System;
using System.Diagnostics;

namespace DrateNia.Infrared.Protocols
{
	class SircsProtocolHandler : IRemoteControlProtocolHandler
	{
		const double StartBitMinLength = 2.000e-3; // 2.1e-3 with margin

		const double DataBitLengthThreshold = .900e-3; // average of 0.6e-3 and 1.2e-3

		const double IntraBitMaxLength = 0.800e-3;

		const double RepeatCommandMaxLength = 120e-3; // 40ms*3

		RemoteControlReceiver Receiver = null;

		SircsCommand Command = null;
		SircsCommand LastCommand = null;
		int LastCommandRepeatCount = 0;
		Stopwatch RepeatTimer = null;

		public event EventHandler<InfraredCommandReceivedEventArgs> CommandReceived;

		public SircsProtocolHandler(RemoteControlReceiver receiver)
		{
			Receiver = receiver;
			RepeatTimer = new Stopwatch();
			RepeatTimer.Start();
		}

		public void PinChanged(double time, bool newState)
		{
			if (newState)
			{
				// A rising edge ends a low period: over 2 ms starts a new frame; otherwise it is a
				// data bit, 1 when longer than 0.9 ms.
				if (time > StartBitMinLength)
				{
					Command = new SircsCommand();
				}
				else if (Command != null)
				{
					Command.AddMostSignificantBit(time > DataBitLengthThreshold);
					switch (Command.Count)
					{
						case 12:
						case 15:
						case 20:
							// Blocks for up to 0.8 ms polling the line; if it goes low, another
							// bit follows, so the frame is emitted only when the line stays high.
							if (!Receiver.WaitForSignalLevel(false, IntraBitMaxLength))
							{
								SircsCommand commandWithoutStartBit = Command;
								Command = null;

								// Ticks are read before the reset, so repeatTime is the gap since
								// the previous emitted frame; the same value within 120 ms
								// increments the count, and anything else restarts it at 1.
								long repeatTicks = RepeatTimer.ElapsedTicks;
								RepeatTimer.Reset();
								RepeatTimer.Start();
								double repeatTime = repeatTicks / (double)Stopwatch.Frequency;
								if (LastCommand == commandWithoutStartBit && repeatTime < RepeatCommandMaxLength)
								{
									LastCommandRepeatCount++;
								}
								else
								{
									LastCommandRepeatCount = 1;
									LastCommand = commandWithoutStartBit;
								}
								OnCommandReceived(new InfraredCommandReceivedEventArgs(commandWithoutStartBit, LastCommandRepeatCount));
							}
							break;
					}
				}
			}
			else
			{
				if (time > IntraBitMaxLength)
				{
					Command = null;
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
