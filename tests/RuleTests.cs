using Xunit;

public class RuleTests
{
    [Fact]
    public void NicknamesAreTitleCasedOnSpacesHyphensAndUnderscores()
    {
        Assert.Equal("Jane Doe Smith", BasicSpawner.ToTitleCase("jane_DOE-smith"));
        Assert.Equal("", BasicSpawner.ToTitleCase(""));
    }
}
