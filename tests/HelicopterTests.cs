/*
 * Exercises a built helicopter scene through crash handling and joystick input, judging outcomes
 * by object activity, enabled flags, transforms and spawned clones. After a hard crash, control
 * loss, the on-foot hand-over with a pose reset, and the end of the kinematic pause follow in
 * timed stages two seconds apart.
 */
using UnityEngine;
using Xunit;

public class HelicopterTests
{
    [Fact]
    public void CrashPutsThePilotOnFootAndResetsTheChopperWhileAGentleContactChangesNothing()
    {
        var health = Program.BuildHelicopterScene();
        var chopper = health.gameObject;
        // This pose, set before the first frame, is the one the crash reset is later expected to
        // restore.
        chopper.transform.position = new Vector3(0, 2, 0);
        MonoBehaviour.PlayFrame(Program.Frame);
        Assert.False(Cursor.visible);
        chopper.transform.position = new Vector3(40, 15, -30);
        chopper.transform.rotation = Quaternion.Euler(20, 90, 35);

        // A relative speed of 25 must stay below the crash threshold: control stays enabled, no
        // detonation clone exists and the player stays hidden.
        chopper.SendMessage("OnCollisionEnter", new Collision { relativeVelocity = new Vector3(0, 25, 0) });
        Program.Play(5);
        Assert.True(chopper.GetComponent<ChopperController>().enabled);
        Assert.Null(GameObject.Find("detonationPrefab(Clone)"));
        Assert.False(health.Player.activeSelf);

        chopper.SendMessage("OnCollisionEnter", new Collision { relativeVelocity = new Vector3(0, 30, 0) });
        Assert.False(chopper.GetComponent<ChopperController>().enabled);
        // The detonation clone appears at the crash pose at once, before any further frames run.
        Assert.Equal(new Vector3(40, 15, -30), GameObject.Find("detonationPrefab(Clone)").transform.position);
        Program.Play(2);
        Assert.True(health.Player.activeSelf && health.RootUI.activeSelf);
        Assert.All(new[] { health.Bootcampexit, health.TRDCamera, health.CockpitCamera, health.SpinningPropellers, health.Exhausts, health.Fire1 },
            g => Assert.False(g.activeSelf));
        Assert.All(new Behaviour[] { chopper.GetComponent<CameraSwitcerForDemoScene1>(), chopper.GetComponent<ChopperJoystick>(), health },
            b => Assert.False(b.enabled));
        // The player is detached from the chopper, and the weather object now follows the player.
        Assert.Null(health.Player.transform.parent);
        Assert.Same(health.Player.transform, health.Weather.transform.parent);
        Assert.True(chopper.GetComponent<Rigidbody>().isKinematic);
        Assert.Equal(new Vector3(0, 2, 0), chopper.transform.position);
        Assert.Equal(Quaternion.identity, chopper.transform.rotation);
        Program.Play(2);
        Assert.False(chopper.GetComponent<Rigidbody>().isKinematic);
        Assert.True(health.Fire1.activeSelf);
    }

    [Fact]
    public void JoystickPaddleEasesTowardTheClampedMouseAxes()
    {
        var paddle = Program.BuildHelicopterScene().GetComponent<ChopperJoystick>().JoystickPaddle.transform;
        // These axes give the target Euler(10, 0, -5); one 0.1-second frame is expected to reach
        // halfway, and two more seconds to reach it fully.
        CFInput.SetAxis("Mouse X", 1f);
        CFInput.SetAxis("Mouse Y", 3f);
        MonoBehaviour.PlayFrame(0.1f);
        AssertClose(Quaternion.Slerp(Quaternion.identity, Quaternion.Euler(10, 0, -5), 0.5f), paddle.localRotation);
        Program.Play(2);
        AssertClose(Quaternion.Euler(10, 0, -5), paddle.localRotation);
        // CFInput axes are static, so they are zeroed to keep them from leaking into other tests.
        CFInput.SetAxis("Mouse X", 0f);
        CFInput.SetAxis("Mouse Y", 0f);
    }

    /// <summary>
    /// Compares components to three decimals, since slerped rotations differ from exact ones by
    /// float rounding.
    /// </summary>
    static void AssertClose(Quaternion expected, Quaternion actual)
    {
        Assert.Equal(expected.x, actual.x, 3);
        Assert.Equal(expected.y, actual.y, 3);
        Assert.Equal(expected.z, actual.z, 3);
        Assert.Equal(expected.w, actual.w, 3);
    }
}
