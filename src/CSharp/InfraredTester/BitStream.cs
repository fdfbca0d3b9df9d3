/*
 * Stores a bit sequence as a list of booleans where index 0 is the least significant bit, and
 * numeric conversion, slicing with GetRange, inversion and equality all use that order. Protocol
 * handlers build commands by adding bits at either end. The command types then cut fixed fields
 * out with GetRange and cast them to int. An implicit conversion from an integer type fixes the
 * length to that type's width, and equality compares length as well as bits.
 */
using System;
using System.Collections.Generic;
using System.Text;

namespace DrateNia.Infrared
{
	public class BitStream : List<bool>, ICloneable, IEquatable<BitStream>
	{
		public BitStream()
			: base()
		{
		}

		public BitStream(int capacity)
			: base(capacity)
		{
		}

		public BitStream(IEnumerable<bool> collection)
			: base(collection)
		{
		}

		/// <summary>
		/// Inserting at index 0 moves every existing bit one place up, so bits added this way
		/// arrive most significant first.
		/// </summary>
		public void AddLeastSignificantBit(bool bit)
		{
			Insert(0, bit);
		}

		/// <summary>
		/// Appending puts the new bit above all others, so bits added this way arrive least
		/// significant first.
		/// </summary>
		public void AddMostSignificantBit(bool bit)
		{
			Add(bit);
		}

		/// <summary>
		/// Hides List&lt;bool&gt;.GetRange so a slice stays a BitStream and can use the casts and
		/// operators below; the list still checks index and count.
		/// </summary>
		public BitStream GetRange(int index, int count)
		{
			return new BitStream(base.GetRange(index, count));
		}

		/// <summary>
		/// Replaces the content with the low bits of value, index 0 first; for example value 6 with
		/// bits 8 gives 0,1,1,0,0,0,0,0.
		/// </summary>
		void FromNumeric(long value, int bits)
		{
			Capacity = bits;
			Clear();
			for (int i = 0; i < bits; i++)
			{
				Add((value & 0x01) != 0);
				value = value >> 1;
			}
		}

		/// <summary>
		/// Rebuilds the number from the highest index down, shifting left at each step, so index 0
		/// ends up as bit 0; beyond 64 bits the highest ones are shifted out.
		/// </summary>
		long ToNumeric()
		{
			long value = 0;
			for (int i = Count - 1; i >= 0; i--)
			{
				value = value << 1;
				if (this[i])
					value |= 0x01;
			}

			return value;
		}

		/// <summary>
		/// Prints the highest index first, so the text reads like a binary number: the 8-bit stream
		/// of 6 prints 00000110.
		/// </summary>
		public override string ToString()
		{
			StringBuilder builder = new StringBuilder(Count);
			for (int i = Count - 1; i >= 0; i--)
			{
				builder.Append(this[i] ? '1' : '0');
			}
			return builder.ToString();
		}

		public override int GetHashCode()
		{
			return base.GetHashCode();
		}

		/// <summary>
		/// Returns a new stream of the same length with each bit negated; the operand is left
		/// unchanged.
		/// </summary>
		public static BitStream operator ~(BitStream stream)
		{
			return new BitStream(Array.ConvertAll(stream.ToArray(), n => !n));
		}

		public override bool Equals(object obj)
		{
			return obj is BitStream && (BitStream)obj == this;
		}

		public bool Equals(BitStream other)
		{
			return other == this;
		}

		/// <summary>
		/// Streams of different length are unequal even when their numeric values match, so an
		/// 8-bit 5 and a 16-bit 5 differ.
		/// </summary>
		public static bool operator ==(BitStream a, BitStream b)
		{
			if ((object)a == (object)b)
				return true;
			else if ((object)a == null || (object)b == null || a.Count != b.Count)
				return false;
			else
			{
				for (int i = 0; i < a.Count; i++)
				{
					if (a[i] != b[i])
						return false;
				}
				return true;
			}
		}

		public static bool operator !=(BitStream a, BitStream b)
		{
			return !(a == b);
		}

		/// <summary>
		/// Each implicit conversion stores exactly the source type's width, and negative values
		/// keep their two's-complement bits, so (BitStream)(sbyte)-1 is eight ones.
		/// </summary>
		public static implicit operator BitStream(long value)
		{
			BitStream stream = new BitStream();
			stream.FromNumeric(value, 64);
			return stream;
		}

		public static implicit operator BitStream(ulong value)
		{
			BitStream stream = new BitStream();
			stream.FromNumeric((long)value, 64);
			return stream;
		}

		public static implicit operator BitStream(int value)
		{
			BitStream stream = new BitStream();
			stream.FromNumeric(value, 32);
			return stream;
		}

		public static implicit operator BitStream(uint value)
		{
			BitStream stream = new BitStream();
			stream.FromNumeric(value, 32);
			return stream;
		}

		public static implicit operator BitStream(short value)
		{
			BitStream stream = new BitStream();
			stream.FromNumeric(value, 16);
			return stream;
		}

		public static implicit operator BitStream(ushort value)
		{
			BitStream stream = new BitStream();
			stream.FromNumeric(value, 16);
			return stream;
		}

		public static implicit operator BitStream(byte value)
		{
			BitStream stream = new BitStream();
			stream.FromNumeric(value, 8);
			return stream;
		}

		public static implicit operator BitStream(sbyte value)
		{
			BitStream stream = new BitStream();
			stream.FromNumeric(value, 8);
			return stream;
		}

		public static explicit operator long(BitStream value)
		{
			return value.ToNumeric();
		}

		public static explicit operator ulong(BitStream value)
		{
			return (ulong)value.ToNumeric();
		}

		public static explicit operator int(BitStream value)
		{
			return (int)value.ToNumeric();
		}

		public static explicit operator uint(BitStream value)
		{
			return (uint)value.ToNumeric();
		}

		public static explicit operator short(BitStream value)
		{
			return (short)value.ToNumeric();
		}

		public static explicit operator ushort(BitStream value)
		{
			return (ushort)value.ToNumeric();
		}

		public static explicit operator byte(BitStream value)
		{
			return (byte)value.ToNumeric();
		}

		public static explicit operator sbyte(BitStream value)
		{
			return (sbyte)value.ToNumeric();
		}

		/// <summary>
		/// The copy is a plain BitStream even when this instance is a command subclass.
		/// </summary>
		public object Clone()
		{
			return new BitStream(this);
		}
	}
}
