using Xunit;

public class LoginTests
{
    [Fact]
    public void IntroLeadsToTheMainMenuFilledFromTheAccount()
    {
        Play.ToMenu();

        string screen = Play.Run("screen");
        Assert.Contains("[Panel] Main (current)", screen);
        Assert.Contains("GemsLabel: 150", screen);
        Assert.Contains("ButtonBattle", screen);
        Assert.DoesNotContain("ButtonBattle (off)", screen);
    }
}
