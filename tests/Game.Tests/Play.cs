using System.Linq;
using UnityEngine;
using Xunit;

// The game keeps its state in statics (the engine stand-in, the server stand-in, the singletons), so
// the tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Drives the game as the program does: the host's scenes and commands, from a fresh boot.
/// </summary>
public static class Play
{
    /// <summary>A fresh start, with the consent already settled so no location lookup goes out.</summary>
    public static void Boot()
    {
        Game.Boot();
        PlayerPrefs.SetString(PrivacyConsentHandler.playerPrefKey, PrivacyConsentHandler.UserConsentStates.NotNeeded.ToString());
    }

    /// <summary>Boots and goes through the intro to the loaded main menu.</summary>
    public static void ToMenu()
    {
        Boot();
        Run("wait 1", "click TapToContinue", "wait 3");
    }

    /// <summary>Runs the commands; each one's printout (a screen, a note) must not be an error.</summary>
    public static string Run(params string[] commands)
    {
        string last = "";
        foreach (string command in commands)
        {
            last = Game.Run(command);
            Assert.False(last.StartsWith("error:"), command + ": " + last);
        }
        Assert.Empty(Player.Exceptions.Select(e => e.ToString()));
        return last;
    }
}
