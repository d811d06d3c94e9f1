// Stand-in for the System.Data.HashFunction.Jenkins package (not served here): Bob Jenkins' lookup2 hash, seed 0, 32-bit result.
using System.Data.HashFunction.Core;
using System.Data.HashFunction.Core.Utilities.UnifiedData;
using System.Threading;

namespace System.Data.HashFunction.Jenkins
{
    public interface IJenkinsLookup2 : IHashFunction
    {
    }

    public interface IJenkinsLookup2Factory
    {
        IJenkinsLookup2 Create();
    }

    public sealed class JenkinsLookup2Factory : IJenkinsLookup2Factory
    {
        public static IJenkinsLookup2Factory Instance { get; } = new JenkinsLookup2Factory();

        private JenkinsLookup2Factory()
        {
        }

        public IJenkinsLookup2 Create()
        {
            return new JenkinsLookup2();
        }
    }

    internal sealed class JenkinsLookup2 : HashFunctionBase, IJenkinsLookup2
    {
        public override int HashSizeInBits => 32;

        // The base class wraps these 4 bytes (little-endian) in a HashValue.
        protected override byte[] ComputeHashInternal(IUnifiedData data, CancellationToken cancellationToken)
        {
            var c = Hash(data.ToArray(cancellationToken), 0);
            return new[] { (byte)c, (byte)(c >> 8), (byte)(c >> 16), (byte)(c >> 24) };
        }

        // lookup2.c hash(): 12-byte blocks mixed into a, b, c; the length goes into c before the tail.
        private static uint Hash(byte[] k, uint initval)
        {
            uint a = 0x9e3779b9, b = 0x9e3779b9, c = initval;
            int pos = 0, len = k.Length;

            while (len >= 12)
            {
                a += Word(k, pos);
                b += Word(k, pos + 4);
                c += Word(k, pos + 8);
                Mix(ref a, ref b, ref c);
                pos += 12;
                len -= 12;
            }

            c += (uint)k.Length;

            // Same as the fall-through switch: bytes 0-3 into a, 4-7 into b, 8-10 into c shifted
            // one byte up (c's low byte is taken by the length).
            for (int i = 0; i < len; i++)
            {
                uint v = k[pos + i];
                if (i < 4) a += v << (8 * i);
                else if (i < 8) b += v << (8 * (i - 4));
                else c += v << (8 * (i - 7));
            }

            Mix(ref a, ref b, ref c);
            return c;
        }

        private static uint Word(byte[] k, int i)
        {
            return k[i] | ((uint)k[i + 1] << 8) | ((uint)k[i + 2] << 16) | ((uint)k[i + 3] << 24);
        }

        private static void Mix(ref uint a, ref uint b, ref uint c)
        {
            a -= b; a -= c; a ^= c >> 13;
            b -= c; b -= a; b ^= a << 8;
            c -= a; c -= b; c ^= b >> 13;
            a -= b; a -= c; a ^= c >> 12;
            b -= c; b -= a; b ^= a << 16;
            c -= a; c -= b; c ^= b >> 5;
            a -= b; a -= c; a ^= c >> 3;
            b -= c; b -= a; b ^= a << 10;
            c -= a; c -= b; c ^= b >> 15;
        }
    }
}
