// Stand-in for Gamelogic.Extensions.Internal.HashFunctions.HashFunction and XXHash (Gamelogic
// Extensions): the abstract base the game's MurmurHash derives from, and a 32-bit xxHash over ints,
// handed on to System.IO.Hashing.XxHash32.
using System;
using System.IO.Hashing;
using System.Runtime.InteropServices;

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
        private readonly int seed;

        public XXHash(int seed)
        {
            this.seed = seed;
        }

        public override uint GetHash(params int[] data)
        {
            return XxHash32.HashToUInt32(MemoryMarshal.AsBytes(data.AsSpan()), seed);
        }

        public override uint GetHash(int data)
        {
            return GetHash(new[] { data });
        }
    }
}
