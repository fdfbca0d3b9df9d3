/*
 * Decodes 48-bit frames in three steps. A long high period arms the handler, a low period of
 * 3.3–3.7 ms starts a frame, and each later high period gives one bit. Each valid frame raises
 * CommandReceived, and the same value arriving within 0.2 s of the previous one counts as a
 * repeat.
 */
using System;
using System.Diagnostics;

namespace DrateNia.Infrared.Protocols
{
	class NewPanasonicProtocolHandler : IRemoteControlProtocolHandler
	{
		const double StartBitMinLength = 0.0033;
		const double StartBitMaxLength = 0.0037;
		const double DataBitMaxLength = 0.0019;
		const double DataBitThresholdLength = 0.000875;
		const double RepeatCommandMaxLength = 0.2;

		bool ReceivingStartBit = false;
		NewPanasonicCommand Command = null;
		NewPanasonicCommand LastCommand = null;
		int LastCommandRepeatCount = 0;
		Stopwatch RepeatTimer = null;

		public event EventHandler<InfraredCommandReceivedEventArgs> CommandReceived;

		public NewPanasonicProtocolHandler()
		{
			RepeatTimer = new Stopwatch();
			RepeatTimer.Start();
		}

		public void PinChanged(double time, bool newState)
		{
			if (newState)
			{
				if (ReceivingStartBit &&
					time > StartBitMinLength && time < StartBitMaxLength)
				{
					Command = new NewPanasonicCommand();
				}
			}
			else
			{
				// High periods under 1.9 ms are data, reading 1 when longer than 0.875 ms;
				// anything else aborts the frame and, when over 1.9 ms, arms the next start.
				if (Command != null && time < DataBitMaxLength)
				{
					Command.AddMostSignificantBit(time > DataBitThresholdLength);
					// The high period right after the start burst is also recorded as a bit, so 49
					// are collected and index 0 is dropped, leaving the 48 data bits.
					if (Command.Count == 49)
					{
						NewPanasonicCommand newCommand = Command;
						newCommand.RemoveAt(0);
						Command = null;

						if (newCommand.IsValid)
						{
							// Uses value equality: a different frame, or the same one more than
							// 0.2 s later, restarts the count at 1.
							if (newCommand != LastCommand || (RepeatTimer.ElapsedTicks / (double)Stopwatch.Frequency) > RepeatCommandMaxLength)
							{
								LastCommand = newCommand;
								LastCommandRepeatCount = 0;
							}

							OnCommandReceived(new InfraredCommandReceivedEventArgs(newCommand, ++LastCommandRepeatCount));

							RepeatTimer.Reset();
							RepeatTimer.Start();
						}
					}
				}
				else
				{
					Command = null;
					ReceivingStartBit = time > DataBitMaxLength;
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
