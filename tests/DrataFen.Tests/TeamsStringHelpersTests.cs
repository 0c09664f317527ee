/*
 * Checks that StringHelpers.GetStrBetweenTags returns the text between "{" and "}" in a value, and
 * null when those tags are absent.
 */
using Solvivia.SiliconCore.TeamsIntegration;
using Xunit;

namespace DrataFen.Tests
{
    public class TeamsStringHelpersTests
    {
        [Theory]
        [InlineData("\"{5E8AF4E2-1C2B-4D6A-9B1E-7A0C3D2F1B44},3\"", "5E8AF4E2-1C2B-4D6A-9B1E-7A0C3D2F1B44")]
        [InlineData("no tags here", null)]
        public void GetStrBetweenTags_ReturnsTheTextBetweenTheTagsOrNull(string value, string expected)
        {
            Assert.Equal(expected, StringHelpers.GetStrBetweenTags(value, "{", "}"));
        }
    }
}
