/*
 * Common base for every decoded command type; it adds nothing to BitStream's bit storage.
 */
namespace DrateNia.Infrared
{
	public abstract class InfraredCommand : BitStream
	{
		protected InfraredCommand()
			: base()
		{
		}
	}
}
