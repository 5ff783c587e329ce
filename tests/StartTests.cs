using System.IO;
using Xunit;

// The program's start, as a player starts it
public class StartTests
{
    [Fact]
    public void TheProgramStartsToItsMainMenuWithTheTourAndSavesItWhenItQuits()
    {
        using (var Game = new GameProcess())
        {
            // The process must exit with code 0 after the scripted input; the screens, the log and
            // the save are checked only once it has quit.
            Assert.Equal(0, Game.Play(2000, "wait 60", "quit"));
            Assert.Contains("World Tour", Game.Screens);                   // the main menu
            Assert.Contains("Got: ", Game.Log);                            // the tour's banks loaded
            Assert.DoesNotContain("Error:", Game.Log);
            // saved on quitting (a trial's first career is a men's or women's one, drawn at random)
            Assert.True(File.Exists(Game.ProfileFile("WT_Current.Sav")) || File.Exists(Game.ProfileFile("WTA/WT_Current.Sav")));
        }
    }
}
