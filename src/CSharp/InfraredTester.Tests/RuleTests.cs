/*
 * Feeds built signals straight to single protocol handlers, with no port or timing, and compares
 * the command text they raise. It also checks BitStream conversions, equality and complement. The
 * SIRCS case instead plays in real time through JobTests.AssertPlays.
 */
using System.Collections.Generic;
using DrateNia.Infrared.Protocols;
using Xunit;

namespace DrateNia.Infrared.Tests
{
	public class RuleTests
	{
		/// <summary>
		/// The collector is attached before feeding, so it gathers, in order, each command raised
		/// while Signal.Feed runs.
		/// </summary>
		static List<string> Feed(IRemoteControlProtocolHandler handler, Signal signal)
		{
			List<string> received = new List<string>();
			handler.CommandReceived += (sender, e) => received.Add(e.ToString());
			signal.Feed(handler);
			return received;
		}

		[Fact]
		public void NecChecksComplementReadsExtendedAddressAndNeedsAFrameBeforeARepeat()
		{
			// spoiled flips the low bit of the command's complement byte, so the check fails and
			// nothing is raised.
			Assert.Empty(Feed(new NecProtocolHandler(), new Signal().Nec(4, 12, spoiled: true)));
			// The high byte 200 replaces the address complement: 200 * 256 + 7 = 51207.
			Assert.Equal(new[] { "Address=51207, Command=30, Extended=True, Repeat=1" }, Feed(new NecProtocolHandler(), new Signal().Nec(7, 30, 200)));
			Assert.Empty(Feed(new NecProtocolHandler(), new Signal().NecRepeat()));
		}

		[Fact]
		public void RC5TakesAToggledFrameForANewPress()
		{
			// The set toggle bit makes the second frame a new press, so its count restarts at 1.
			Assert.Equal(new[] { "Address=5, Command=33, Repeat=False, Repeat=1", "Address=5, Command=33, Repeat=True, Repeat=1" },
				Feed(new RC5ProtocolHandler(), new Signal().RC5(5, 33, false).RC5(5, 33, true)));
		}

		[Fact]
		public void OldPanasonicChecksComplement()
		{
			Assert.Empty(Feed(new OldPanasonicProtocolHandler(), new Signal().OldPanasonic(9, 40, true)));
		}

		[Fact]
		public void NewPanasonicChecksChecksum()
		{
			// spoiled flips the low bit of the XOR checksum over device, sub-device and command.
			Assert.Empty(Feed(new NewPanasonicProtocolHandler(), new Signal().NewPanasonic(2, 32, 128, 0, 61, true)));
		}

		// RemoteControlReceiver.WaitForSignalLevel watches the line in real time to tell where a frame ends
		[Fact]
		public void SircsTellsItsLengthsByTheEndOfTheFrame()
		{
			// Address 26 takes 8 bits and 300 takes 13; seven command bits make 15 and 20.
			JobTests.AssertPlays(new Signal().Sircs(26, 5, 15).Sircs(300, 9, 20),
				"SircsCommand Address=26, Command=5, Length=15, Repeat=1", "SircsCommand Address=300, Command=9, Length=20, Repeat=1");
		}

		[Fact]
		public void BitStreamConvertsNumbersLeastSignificantBitFirst()
		{
			BitStream bits = (byte)6;
			Assert.Equal("00000110", bits.ToString());
			Assert.Equal(-3, (sbyte)(BitStream)(sbyte)-3);
			Assert.Equal(0x12345678, (int)(BitStream)0x12345678);
			Assert.Equal(-5L, (long)(BitStream)(-5L));
			// 00000110 gains a low 1 (000001101), then a high 1.
			bits.AddLeastSignificantBit(true);
			bits.AddMostSignificantBit(true);
			Assert.Equal("1000001101", bits.ToString());
		}

		[Fact]
		public void BitStreamComparesAndComplementsBitByBit()
		{
			Assert.True((BitStream)(byte)6 == new BitStream(new[] { false, true, true, false, false, false, false, false }));
			Assert.True(((BitStream)(byte)6).Equals((object)(BitStream)(byte)6));
			// The same value at 8 and 16 bits is unequal.
			Assert.False((BitStream)(byte)6 == (BitStream)(short)6);
			Assert.False((BitStream)(byte)6 == null);
			// Complementing 6 over 8 bits gives 255 - 6 = 249.
			Assert.True(~(BitStream)(byte)6 == (BitStream)(byte)249);
		}
	}
}
