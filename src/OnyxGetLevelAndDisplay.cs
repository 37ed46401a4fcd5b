/*
 * Loads the saved player name and its level from PlayerPrefs at Start, picks an emblem sprite for
 * that level, and shows the level and name in the Text fields each frame.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;
using System;

[System.Serializable]
public class OnyxGetLevelAndDisplay : MonoBehaviour
{
    public string playerName;
    public int playerLevel;
    public Text playerLevelText;
    public Text playerNameText;
    public Image playerEmblem;
    public List<Sprite> levelEmblem;
    public List<bool> foldOutList;
    public int levelSize;

    public OnyxGetLevelAndDisplay()
    {
        playerName = String.Empty;
    }

    public virtual void Start()
    {
        playerName = PlayerPrefs.GetString("Player Name");
        playerLevel = PlayerPrefs.GetInt(playerName + "Level");
        // GetInt gives 0 for a missing key, so an unsaved level shows as 1.
        if (playerLevel == 0)
        {
            playerLevel = 1;
        }
        if (playerLevel < levelEmblem.Count)
        {
            playerEmblem.sprite = levelEmblem[playerLevel - 1];
        }
        // Levels at or past the list size use the last emblem: with 5 emblems, level 3 takes index
        // 2 and level 7 takes index 4.
        if (playerLevel >= levelEmblem.Count)
        {
            playerEmblem.sprite = levelEmblem[levelEmblem.Count - 1];
        }
    }

    public virtual void Update()
    {
        playerLevelText.text = playerLevel.ToString();
        playerNameText.text = playerName;
    }

    public virtual void Main()
    {
    }
}
