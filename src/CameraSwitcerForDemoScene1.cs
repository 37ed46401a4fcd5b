using UnityEngine;

/// <summary>
/// Switches the demo scene's cameras. ChopperHealthForDemoScene only switches it off.
/// </summary>
public class CameraSwitcerForDemoScene1 : MonoBehaviour {
}
