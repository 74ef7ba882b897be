using Xunit;

namespace PreCleanSegy
{
    public class SegyConvertTests
    {
        [Theory]
        [InlineData(0xC2000000u, 0x80000000u)] // an unnormalized zero keeps its sign
        [InlineData(0x21200000u, 0x00400000u)] // 2^-127 becomes a denormal
        [InlineData(0x00100000u, 0x00000000u)] // 2^-260 is flushed to zero
        [InlineData(0x7FFFFFFFu, 0x7F7FFFFFu)] // overflow is clamped, not infinity
        public unsafe void Ibm2IeeeBranches(uint ibm, uint ieee)
        {
            uint result;
            SegyConvert.ibm2ieee(&result, &ibm, 1);
            Assert.Equal(ieee, result);
        }

        [Theory]
        [InlineData(0x80000000u, 0x80000000u)] // -0
        [InlineData(0x00400000u, 0x21200000u)] // the denormal 2^-127
        [InlineData(0xFF800000u, 0xFFFFFFFFu)] // -infinity becomes the largest IBM magnitude
        public unsafe void Ieee2IbmBranches(uint ieee, uint ibm)
        {
            uint result;
            SegyConvert.ieee2ibm(&result, &ieee, 1);
            Assert.Equal(ibm, result);
        }
    }
}
