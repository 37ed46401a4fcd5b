/*
 * Checks that a logged-in name is shown with the level read from its "<name>Level" preference and
 * the matching emblem.
 */
using UnityEngine;
using Xunit;

public class PlayerTests
{
    [Theory]
    [InlineData("Ava", 2, "2", "Silver")]
    [InlineData("Newcomer", 0, "1", "Bronze")]
    [InlineData("Veteran", 7, "7", "Gold")]
    public void TheLoggedInNameIsShownWithItsLevelAndEmblem(string playerName, int storedLevel, string levelText, string emblem)
    {
        // A level of 0 writes no preference, so the display is expected to fall back to level 1
        // with the Bronze emblem.
        if (storedLevel != 0)
            PlayerPrefs.SetInt(playerName + "Level", storedLevel);
        var display = Program.BuildPlayerScene(playerName);
        Program.Play(0.5f);
        Assert.Equal(playerName, display.playerNameText.text);
        Assert.Equal(levelText, display.playerLevelText.text);
        Assert.Equal(emblem, display.playerEmblem.sprite.name);
    }
}
