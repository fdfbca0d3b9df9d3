/*
 * Fields count from the last received bit: bits 0–5 are the command, bits 6–10 the address and bit
 * 11 the toggle flag.
 */
using DrateNia.Infrared;

namespace DrateNia.Infrared.Protocols
{
	public class RC5Command : InfraredCommand
	{
		public int Command
		{
			get
			{
				return (int)GetRange(0, 6);
			}
		}
		public int Address
		{
			get
			{
				return (int)GetRange(6, 5);
			}
		}

		public bool Toggle
		{
			get
			{
				return this[11];
			}
		}

		public override string ToString()
		{
			return string.Format("Address={0}, Command={1}, Repeat={2}", Address, Command, Toggle);
		}
	}
}
