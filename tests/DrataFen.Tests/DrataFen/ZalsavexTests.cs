using DrataFen.Zalsavex.Classes;
using Xunit;

namespace DrataFen.Tests
{
    public class ZalsavexTests
    {
        [Fact]
        public void CreateLink_points_at_the_report_page_of_the_web_front_end()
        {
            // The front end is the web service host without "-webservice".
            Assert.Equal("https://support.example/secured/CallView?id=42", ZalsavexGlobals.CreateLink(42));
        }
    }
}
