using Xunit;

public class SmokeTests
{
    [Fact]
    public void Builds() { Assert.True(true); }
}
