/*
 * Reads a 5-bit address from bits 0–4 and a 6-bit command from bits 5–10, the first 11 received
 * bits.
 */
using DrateNia.Infrared;

namespace DrateNia.Infrared.Protocols
{
	class OldPanasonicCommand : InfraredCommand
	{
		public int Address
		{
			get
			{
				return (int)GetRange(0, 5);
			}
		}

		public int Command
		{
			get
			{
				return (int)GetRange(5, 6);
			}
		}

		public override string ToString()
		{
			return string.Format("Address={0}, Command={1}", Address, Command);
		}
	}
}
