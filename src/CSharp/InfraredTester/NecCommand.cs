/*
 * Splits a 32-bit frame, stored with the first received bit at index 0, into address and command
 * fields and checks their inverted copies.
 */
using DrateNia.Infrared;

namespace DrateNia.Infrared.Protocols
{
	public class NecCommand : InfraredCommand
	{
		public int Command
		{
			get
			{
				return (int)GetRange(16, 8);
			}
		}
		public int Address
		{
			get
			{
				return (int)GetRange(0, IsExtended ? 16 : 8);
			}
		}

		public bool IsExtended
		{
			get
			{
				// Extended when the frame is valid but bits 0–7 are not the inverse of bits 8–15;
				// in that case all 16 bits form the address.
				return IsValid && GetRange(0, 8) != ~GetRange(8, 8);
			}
		}

		public bool IsValid
		{
			get
			{
				// Bits 24–31 must be the bitwise inverse of the command in bits 16–23; on a frame
				// shorter than 32 bits, GetRange throws.
				return GetRange(16, 8) == ~GetRange(24, 8);
			}
		}

		public override string ToString()
		{
			return string.Format("Address={0}, Command={1}, Extended={2}", Address, Command, IsExtended);
		}
	}
}
