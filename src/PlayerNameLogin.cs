/*
 * Saves the player name set in the Inspector under the "Player Name" key at Start, where
 * OnyxGetLevelAndDisplay reads it back.
 */
using UnityEngine;
using System;

[System.Serializable]
public class PlayerNameLogin : MonoBehaviour
{
    public string playerName;

    public PlayerNameLogin()
    {
        playerName = System.String.Empty;
    }

    public virtual void Start()
    {
        PlayerPrefs.SetString("Player Name", playerName);
    }

    public virtual void Update()
    {
    }

    public virtual void Main()
    {
    }
}
