/*
 * Decodes 22-bit frames measured in timesteps of 360–520 µs. A start low and a start high of eight
 * timesteps each open a frame, and every later high period gives one bit. A frame is accepted only
 * when its second 11 bits are the inverse of the first 11, and the same value within 120 ms raises
 * the repeat count.
 */
using System;
using System.Diagnostics;

namespace DrateNia.Infrared.Protocols
{
	class OldPanasonicProtocolHandler : IRemoteControlProtocolHandler
	{
		const double TimestepMinLength = 360e-6;
		const double TimestepMaxLength = 520e-6;
		/// <summary>
		/// With these limits the average step is 440 µs, so the start range is 2.88–4.16 ms, data
		/// high periods must lie within 0.72–3.12 ms and the bit threshold is 1.76 ms.
		/// </summary>
		const double TimestepAverageLength = (TimestepMinLength + TimestepMaxLength) / 2;
		const double StartBitMinLength = 8 * TimestepMinLength;
		const double StartBitMaxLength = 8 * TimestepMaxLength;
		const double ShortBitMinLength = 2 * TimestepMinLength;
		const double ShortBitMaxLength = 2 * TimestepMaxLength;
		const double LongBitMinLength = 6 * TimestepMinLength;
		const double LongBitMaxLength = 6 * TimestepMaxLength;
		const double LogicBitLengthThreshold = 4 * TimestepAverageLength;
		const double RepeatCommandMaxLength = 120e-3;

		bool ReceivingStartBit = false;
		OldPanasonicCommand Command = null;
		OldPanasonicCommand LastCommand = null;
		int LastCommandRepeatCount = 0;
		Stopwatch RepeatTimer = null;

		public event EventHandler<InfraredCommandReceivedEventArgs> CommandReceived;

		public OldPanasonicProtocolHandler()
		{
			RepeatTimer = new Stopwatch();
			RepeatTimer.Start();
		}

		public void PinChanged(double time, bool newState)
		{
			if (newState)
			{
				// A rising edge ends a low period; only a start-length one matters, and it
				// discards any partial frame.
				if (time > StartBitMinLength && time < StartBitMaxLength)
				{
					ReceivingStartBit = true;
					Command = null;
				}
			}
			else
			{
				if (ReceivingStartBit)
				{
					// The high period after the start low must also be start-length, otherwise no
					// frame is built.
					if (time > StartBitMinLength && time < StartBitMaxLength)
					{
						Command = new OldPanasonicCommand();
					}
					else
					{
						Command = null;
					}
					ReceivingStartBit = false;
				}
				else
				{
					// Out-of-range high periods abandon the frame; values between the short and
					// long ranges are still accepted and split at the threshold.
					if (time < ShortBitMinLength || time > LongBitMaxLength)
					{
						Command = null;
					}
					if (Command != null)
					{
						Command.AddMostSignificantBit(time > LogicBitLengthThreshold);
						if (Command.Count == 22)
						{
							// Compares each bit of the second half against the negated first half;
							// the command fields read only the first half.
							if (Command.GetRange(0, 11) == ~Command.GetRange(11, 11))
							{
								if (Command != LastCommand || (RepeatTimer.ElapsedTicks / (double)Stopwatch.Frequency) > RepeatCommandMaxLength)
								{
									LastCommand = Command;
									LastCommandRepeatCount = 0;
								}

								OnCommandReceived(new InfraredCommandReceivedEventArgs(Command, ++LastCommandRepeatCount));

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
