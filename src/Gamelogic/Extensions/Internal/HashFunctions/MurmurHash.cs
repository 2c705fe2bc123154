/*
 * Computes 32-bit hashes of byte arrays, int arrays and single ints from a seed fixed at
 * construction. Input is cut into 32-bit words; each word is scrambled with c1, a 15-bit left
 * rotation and c2, then XORed into the running hash h1, which is rotated by 13 and mixed with "h1
 * * 5 + 0xE6546B64". The length in bytes is folded in last and fmix spreads the bits. An int array
 * hashes the same as its little-endian bytes passed to GetHash(byte[]), and GetHash(int) equals
 * hashing a one-element array.
 */
namespace Gamelogic.Extensions.Internal.HashFunctions
{
	public sealed class MurmurHash : HashFunction
	{
		private readonly uint seed;

		public MurmurHash(int seed)
		{
			this.seed = unchecked((uint) seed);
		}

		public uint GetHash(byte[] data)
		{
			var length = data.Length;
			var remainder = length;

			var h1 = seed;
			uint k1 = 0;

			var numberOfBlocks = 0;
			while (remainder >= 4)
			{
				// numberOfBlocks is the byte index, not a block count: it advances by four per
				// word, reading the bytes little-endian.
				k1 = unchecked((uint) (data[numberOfBlocks++] | data[numberOfBlocks++] << 8 | data[numberOfBlocks++] << 16) | (uint) data[numberOfBlocks++] << 24);

				k1 *= c1;
				k1 = rotl32(k1, 15);
				k1 *= c2;

				h1 ^= k1;
				h1 = rotl32(h1, 13);
				h1 = h1 * 5 + 0xE6546B64;

				remainder -= 4;
			}

			// A 1 to 3 byte tail is scrambled and XORed into h1 without the rotate-and-multiply
			// step used for full words; for example, 7 bytes give one full word and a 3-byte tail.
			switch (remainder)
			{
				case 3:
					k1 = unchecked((uint) (data[numberOfBlocks++] | data[numberOfBlocks++] << 8 | data[numberOfBlocks++] << 16));
					k1 *= c1;
					k1 = rotl32(k1, 15);
					k1 *= c2;
					h1 ^= k1;
					break;
				case 2:
					k1 = unchecked((uint) (data[numberOfBlocks++] | data[numberOfBlocks++] << 8));
					k1 *= c1;
					k1 = rotl32(k1, 15);
					k1 *= c2;
					h1 ^= k1;
					break;
				case 1:
					k1 = unchecked((uint) data[numberOfBlocks++]);
					k1 *= c1;
					k1 = rotl32(k1, 15);
					k1 *= c2;
					h1 ^= k1;
					break;
			}

			h1 ^= unchecked((uint) length);
			h1 = fmix(h1);

			return h1;
		}

		public override uint GetHash(int[] data)
		{
			var h1 = seed;
			var dataLength = data.Length;

			uint k1 = 0;

			for (var i = 0; i < dataLength; i++)
			{
				k1 = unchecked((uint) (data[i]));

				k1 *= c1;
				k1 = rotl32(k1, 15);
				k1 *= c2;

				h1 ^= k1;
				h1 = rotl32(h1, 13);
				h1 = h1 * 5 + 0xE6546B64;
			}

			// The length is counted in bytes, so 3 ints fold in 12, which keeps this equal to the
			// byte-array form.
			h1 ^= (uint) (dataLength * 4);
			h1 = fmix(h1);

			return h1;
		}

		public override uint GetHash(int data)
		{
			var h1 = seed;

			uint k1 = 0;

			k1 = unchecked((uint) data);

			k1 *= c1;
			k1 = rotl32(k1, 15);
			k1 *= c2;

			h1 ^= k1;
			h1 = rotl32(h1, 13);
			h1 = h1 * 5 + 0xE6546B64;

			h1 ^= (uint) 4;
			h1 = fmix(h1);

			return h1;
		}

		private const uint c1 = 0xCC9E2D51;
		private const uint c2 = 0x1B873593;

		/// <summary>
		/// r must lie between 1 and 31; only 13 and 15 are passed.
		/// </summary>
		private static uint rotl32(uint x, byte r)
		{
			return (x << r) | (x >> (32 - r));
		}

		/// <summary>
		/// Alternating shifts and multiplies make every input bit affect every output bit.
		/// </summary>
		private static uint fmix(uint h)
		{
			h ^= h >> 16;
			h *= 0x85ebca6b;
			h ^= h >> 13;
			h *= 0xc2b2ae35;
			h ^= h >> 16;

			return h;
		}
	}
}
