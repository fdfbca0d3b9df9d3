/*
 * Reads an 8-bit address from bits 0–7 and an 8-bit command from bits 8–15 of the received bit
 * stream.
 */
using DrateNia.Infrared;

namespace DrateNia.Infrared.Protocols
{
	public class JvcCommand : InfraredCommand
	{
		public int Command
		{
			get
			{
				return (int)GetRange(8, 8);
			}
		}

		public int Address
		{
			get
			{
				return (int)GetRange(0, 8);
			}
		}

		public override string ToString()
		{
			return string.Format("Address={0}, Command={1}", Address, Command);
		}
	}
}
