// The host's part, in place of the Unity editor and player: builds each scene's objects in code,
// wires their fields as the scene would, plays frames, sends the physics messages, calls what the
// inspector's buttons would call, and prints what each job produced.
using System;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

public static class Program
{
    public const float Frame = 1f / 64f;

    public static void Main()
    {
    }

    public static void Play(float seconds)
    {
        for (var t = 0f; t < seconds; t += Frame)
            MonoBehaviour.PlayFrame(Frame);
    }
}
