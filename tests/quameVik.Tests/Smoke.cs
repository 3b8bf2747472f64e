using CoreUtil;
using Xunit;

public class SmokeTests
{
    [Fact]
    public void VersionToNumber()
    {
        Assert.Equal(123, "1.2.3".VersionToNumber());
    }
}
