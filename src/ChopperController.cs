using UnityEngine;

/// <summary>
/// The helicopter's flight controls. ChopperHealthForDemoScene only switches it off.
/// </summary>
public class ChopperController : MonoBehaviour {
}
