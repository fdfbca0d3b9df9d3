/*
 * Splits a 48-bit frame, with the first received bit at index 0, into six byte fields and
 * validates it with an XOR checksum.
 */
using DrateNia.Infrared;

namespace DrateNia.Infrared.Protocols
{
	class NewPanasonicCommand : InfraredCommand
	{
		public int OemDevice1
		{
			get
			{
				return (int)GetRange(0, 8);
			}
		}

		public int OemDevice2
		{
			get
			{
				return (int)GetRange(8, 8);
			}
		}

		public int Device
		{
			get
			{
				return (int)GetRange(16, 8);
			}
		}

		public int SubDevice
		{
			get
			{
				return (int)GetRange(24, 8);
			}
		}

		public int Command
		{
			get
			{
				return (int)GetRange(32, 8);
			}
		}

		public int Checksum
		{
			get
			{
				return (int)GetRange(40, 8);
			}
		}
		/// <summary>
		/// The checksum byte must equal Device XOR SubDevice XOR Command; for example 0x80, 0x00
		/// and 0x3D require 0xBD. The OEM bytes are not checked.
		/// </summary>
		public bool IsValid
		{
			get
			{
				return (Device ^ SubDevice ^ Command) == Checksum;
			}
		}

		public override string ToString()
		{
			return string.Format("OEM Device 1={0}, OEM Device 2={1}, Device={2}, Sub-Device={3}, Command={4}", OemDevice1, OemDevice2, Device, SubDevice, Command);
		}
	}
}
