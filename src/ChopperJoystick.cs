/*
 * Each frame, eases JoystickPaddle's tilt toward a target built from mouse movement.
 */
using UnityEngine;

public class ChopperJoystick : MonoBehaviour
{

    public GameObject JoystickPaddle;

    // Use this for initialization
    void Start()
    {

    }

    // Update is called once per frame
    void Update()
    {
        // Each axis is clamped to ±2 and scaled by 5, so tilt peaks at 10 degrees; Mouse Y 3 gives
        // 10 degrees about X.
        Quaternion desiredPaddleRotation = Quaternion.Euler(Mathf.Clamp(CFInput.GetAxis("Mouse Y"), -2f, 2f) * 5f, 0, Mathf.Clamp(-CFInput.GetAxis("Mouse X"), -2f, 2f) * 5f);
        JoystickPaddle.transform.localRotation = Quaternion.Slerp(JoystickPaddle.transform.localRotation, desiredPaddleRotation, Time.deltaTime * 5f);

    }
}
