// Stand-in for Gamelogic.Extensions.Internal.HashFunctions.HashFunction and XXHash (Gamelogic
// Extensions): the abstract base the game's MurmurHash derives from, and a 32-bit xxHash over ints.
namespace Gamelogic.Extensions.Internal.HashFunctions
{
    public abstract class HashFunction
    {
        public abstract uint GetHash(params int[] data);
        public abstract uint GetHash(int data);
    }

    // xxHash32, treating each int as one little-endian 4-byte lane.
    public sealed class XXHash : HashFunction
    {
        private const uint Prime1 = 2654435761U;
        private const uint Prime2 = 2246822519U;
        private const uint Prime3 = 3266489917U;
        private const uint Prime4 = 668265263U;
        private const uint Prime5 = 374761393U;

        private readonly uint seed;

        public XXHash(int seed)
        {
            this.seed = unchecked((uint)seed);
        }

        public override uint GetHash(params int[] data)
        {
            unchecked
            {
                int len = data.Length;
                int i = 0;
                uint h;
                if (len >= 4)
                {
                    uint v1 = seed + Prime1 + Prime2;
                    uint v2 = seed + Prime2;
                    uint v3 = seed;
                    uint v4 = seed - Prime1;
                    for (; i + 4 <= len; i += 4)
                    {
                        v1 = Round(v1, (uint)data[i]);
                        v2 = Round(v2, (uint)data[i + 1]);
                        v3 = Round(v3, (uint)data[i + 2]);
                        v4 = Round(v4, (uint)data[i + 3]);
                    }
                    h = Rotl(v1, 1) + Rotl(v2, 7) + Rotl(v3, 12) + Rotl(v4, 18);
                }
                else
                {
                    h = seed + Prime5;
                }

                h += (uint)len * 4U;
                for (; i < len; i++)
                    h = Rotl(h + (uint)data[i] * Prime3, 17) * Prime4;
                return Avalanche(h);
            }
        }

        public override uint GetHash(int data)
        {
            unchecked
            {
                uint h = seed + Prime5 + 4U;
                h = Rotl(h + (uint)data * Prime3, 17) * Prime4;
                return Avalanche(h);
            }
        }

        private static uint Round(uint acc, uint lane)
        {
            unchecked
            {
                acc += lane * Prime2;
                acc = Rotl(acc, 13);
                return acc * Prime1;
            }
        }

        private static uint Avalanche(uint h)
        {
            unchecked
            {
                h ^= h >> 15;
                h *= Prime2;
                h ^= h >> 13;
                h *= Prime3;
                h ^= h >> 16;
                return h;
            }
        }

        private static uint Rotl(uint x, int r) => (x << r) | (x >> (32 - r));
    }
}
