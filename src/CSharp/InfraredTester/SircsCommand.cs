/*
 * Bits 0–6, the first seven received, are the command; the remaining bits form the address, which
 * is five, eight or thirteen bits long for the frame lengths the handler emits.
 */
using DrateNia.Infrared;

namespace DrateNia.Infrared.Protocols
{
	public class SircsCommand : InfraredCommand
	{
		public int Command
		{
			get
			{
				return (int)GetRange(0, 7);
			}
		}
		public int Address
		{
			get
			{
				return (int)GetRange(7, Count - 7);
			}
		}

		public override string ToString()
		{
			return string.Format("Address={0}, Command={1}, Length={2}", Address, Command, Count);
		}
	}
}
