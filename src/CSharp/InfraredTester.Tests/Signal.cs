using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace DrateNia.Infrared.Tests
{
	// An infrared signal built from the protocols' timings as shared/irgen.py builds it: the levels
	// in turn, true for a burst, each with its length in microseconds, after an idle space.
	class Signal : List<KeyValuePair<bool, int>>
	{
		public Signal()
		{
			Level(false, 200000);
		}

		public int Milliseconds
		{
			get
			{
				return this.Sum(level => level.Value) / 1000;
			}
		}

		Signal Level(bool burst, int length)
		{
			// Equal neighbours merge into one level: RC5 bits 1 then 0 give a burst of 889 + 889 =
			// 1778.
			if (Count > 0 && this[Count - 1].Key == burst)
				this[Count - 1] = new KeyValuePair<bool, int>(burst, this[Count - 1].Value + length);
			else
				Add(new KeyValuePair<bool, int>(burst, length));
			return this;
		}

		static IEnumerable<bool> Lsb(long value, int bits)
		{
			// A negative value shifts arithmetically, so ~address gives its complement in the low
			// bits: ~4 gives 251 in 8 bits.
			return Enumerable.Range(0, bits).Select(i => ((value >> i) & 1) != 0);
		}

		// A burst before each bit's space, whose length tells the bit, and a closing burst
		Signal Distance(IEnumerable<bool> bits, int mark, int zero, int one)
		{
			foreach (bool bit in bits)
				Level(true, mark).Level(false, bit ? one : zero);
			return Level(true, mark);
		}

		// Idle until the frame that began at level start has lasted its period
		Signal Pad(int start, int period)
		{
			// Never less than a 20 ms idle, even if the frame runs past its period.
			return Level(false, Math.Max(period - this.Skip(start).Sum(level => level.Value), 20000));
		}

		public Signal Nec(int address, int command, int addressHigh = -1, bool spoiled = false)
		{
			int start = Count;
			IEnumerable<bool> bits = Lsb(address, 8).Concat(Lsb(addressHigh < 0 ? ~address : addressHigh, 8))
				.Concat(Lsb(command, 8)).Concat(Lsb(~command ^ (spoiled ? 1 : 0), 8));
			return Level(true, 9000).Level(false, 4500).Distance(bits, 562, 562, 1687).Pad(start, 108000);
		}

		public Signal NecRepeat()
		{
			int start = Count;
			return Level(true, 9000).Level(false, 2250).Level(true, 562).Pad(start, 108000);
		}

		public Signal Sircs(int address, int command, int bits)
		{
			int start = Count;
			Level(true, 2400);
			// Command in 7 bits, then address in the remaining bits-7; the burst's length tells
			// the bit and there is no closing burst.
			foreach (bool bit in Lsb(command, 7).Concat(Lsb(address, bits - 7)))
				Level(false, 600).Level(true, bit ? 1200 : 600);
			return Pad(start, 45000);
		}

		public Signal RC5(int address, int command, bool toggle)
		{
			int start = Count;
			// Address and command go most significant bit first.
			IEnumerable<bool> bits = new bool[] { true, true, toggle }.Concat(Lsb(address, 5).Reverse()).Concat(Lsb(command, 6).Reverse());
			// Each bit becomes two halves: space then burst for 1, burst then space for 0. Skip(1)
			// drops the start bit's leading space, which would only lengthen the idle before it.
			foreach (bool burst in bits.SelectMany(bit => new bool[] { !bit, bit }).Skip(1))
				Level(burst, 889);
			return Pad(start, 113778);
		}

		public Signal OldPanasonic(int address, int command, bool spoiled = false)
		{
			IEnumerable<bool> bits = Lsb(address, 5).Concat(Lsb(command, 6)).Concat(Lsb(~address, 5)).Concat(Lsb(~command ^ (spoiled ? 1 : 0), 6));
			// A fixed 44 ms gap instead of Pad.
			return Level(true, 3332).Level(false, 3332).Distance(bits, 833, 833, 2499).Level(false, 44000);
		}

		public Signal NewPanasonic(int oem1, int oem2, int device, int subDevice, int command, bool spoiled = false)
		{
			int start = Count;
			// The last byte is device ^ sub-device ^ command.
			IEnumerable<bool> bits = new int[] { oem1, oem2, device, subDevice, command, device ^ subDevice ^ command ^ (spoiled ? 1 : 0) }
				.SelectMany(value => Lsb(value, 8));
			return Level(true, 3456).Level(false, 1728).Distance(bits, 432, 432, 1296).Pad(start, 74000);
		}

		// JVC repeats a held key's frame without its header
		public Signal Jvc(int address, int command, bool header)
		{
			int start = Count;
			if (header)
				Level(true, 8400).Level(false, 4200);
			return Distance(Lsb(address, 8).Concat(Lsb(command, 8)), 526, 526, 1574).Pad(start, 60000);
		}

		// Hands each change of the line to a handler as RemoteControlReceiver does: CTS goes high as a burst ends
		public void Feed(IRemoteControlProtocolHandler handler)
		{
			foreach (KeyValuePair<bool, int> level in this)
				handler.PinChanged(level.Value / 1e6, level.Key);
		}

		// Writes the signal as a recording for stubs/SerialPort.cs and returns its path
		public string Write()
		{
			string path = Path.GetTempFileName();
			File.WriteAllLines(path, this.Select(level => (level.Key ? "pulse " : "space ") + level.Value));
			return path;
		}
	}
}
