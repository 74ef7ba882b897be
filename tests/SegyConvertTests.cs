using Xunit;

namespace PreCleanSegy
{
    public class SegyConvertTests
    {
        [Fact]
        public unsafe void Ibm2IeeeConvertsANormalValue()
        {
            // -118.625 as an IBM float and as an IEEE float.
            uint ibm = 0xC276A000u;
            uint ieee;
            SegyConvert.ibm2ieee(&ieee, &ibm, 1);
            Assert.Equal(0xC2ED4000u, ieee);
        }
    }
}
