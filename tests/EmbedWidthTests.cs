using Cyrofen.GoldenGate.Share.Email;
using Xunit;

namespace Email.Tests
{
    /// <summary>
    /// The width ConvertImage gives each embedded image: the longer side is fitted to the bound.
    /// </summary>
    public class EmbedWidthTests
    {
        [Theory]
        [InlineData(4000, 3000, 1024, 1024)]
        [InlineData(3000, 4000, 1024, 768)]
        [InlineData(800, 600, 1024, 800)]
        [InlineData(0, 600, 1024, 0)]
        public void LongerSideIsFittedToTheBound(int width, int height, int bound, int expected)
        {
            if (EngineModel.GetInstance() == null)
            {
                EngineModel.CreateInstance();
            }

            Assert.Equal(expected, EngineModel.GetInstance().GetEmbedConvertedImageWidth(width, height, bound));
        }
    }
}
