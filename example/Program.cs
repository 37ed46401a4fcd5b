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
        HelicopterDemo();
    }

    public static void Play(float seconds)
    {
        for (var t = 0f; t < seconds; t += Frame)
            MonoBehaviour.PlayFrame(Frame);
    }

    /// <summary>"Maverick" with its components; every other field of its health gets an object of its own.</summary>
    public static ChopperHealthForDemoScene BuildHelicopterScene()
    {
        GameObject.ClearScene();
        var chopper = new GameObject("Maverick");
        chopper.AddComponent<Rigidbody>();
        chopper.AddComponent<ChopperController>();
        chopper.AddComponent<CameraSwitcerForDemoScene1>();
        var joystick = chopper.AddComponent<ChopperJoystick>();
        joystick.JoystickPaddle = new GameObject("JoystickPaddle");
        joystick.JoystickPaddle.transform.parent = chopper.transform;
        var health = chopper.AddComponent<ChopperHealthForDemoScene>();
        foreach (var field in typeof(ChopperHealthForDemoScene).GetFields().Where(f => f.FieldType == typeof(GameObject) && f.Name != "Maverick"))
            field.SetValue(health, new GameObject(field.Name));
        health.Maverick = chopper;
        health.Player.SetActive(false);
        health.RootUI.SetActive(false);
        health.Fire1.SetActive(false);
        return health;
    }

    static void HelicopterDemo()
    {
        Console.WriteLine("== Helicopter demo scene");
        var health = BuildHelicopterScene();
        var chopper = health.gameObject;
        chopper.transform.position = new Vector3(0, 2, 0);
        MonoBehaviour.PlayFrame(Frame);
        Console.WriteLine($"Cursor visible: {Cursor.visible}");

        CFInput.SetAxis("Mouse X", 1f);
        CFInput.SetAxis("Mouse Y", 3f);
        Play(1f);
        Console.WriteLine($"Paddle local rotation after 1 s of Mouse X 1, Mouse Y 3: {chopper.GetComponent<ChopperJoystick>().JoystickPaddle.transform.localRotation}"
            + $" (target {Quaternion.Euler(10, 0, -5)})");

        chopper.transform.position = new Vector3(40, 15, -30);
        chopper.transform.rotation = Quaternion.Euler(20, 90, 35);
        chopper.SendMessage("OnCollisionEnter", new Collision { relativeVelocity = new Vector3(0, -20, 0) });
        Console.WriteLine($"Collision at 20: ChopperController enabled {chopper.GetComponent<ChopperController>().enabled}, detonation {GameObject.Find("detonationPrefab(Clone)")?.name ?? "none"}");
        chopper.SendMessage("OnCollisionEnter", new Collision { relativeVelocity = new Vector3(0, -30, 0) });
        var detonation = GameObject.Find("detonationPrefab(Clone)");
        Console.WriteLine($"Collision at 30: ChopperController enabled {chopper.GetComponent<ChopperController>().enabled}, {detonation.name} at {detonation.transform.position} {detonation.transform.rotation}");
        for (var second = 2; second <= 4; second += 2)
        {
            Play(2f);
            Console.WriteLine($"{second} s after the crash:");
            Console.WriteLine("  active: " + string.Join(", ", new[] { health.Player, health.RootUI, health.Bootcampexit, health.TRDCamera, health.CockpitCamera,
                health.SpinningPropellers, health.Exhausts, health.Fire1 }.Select(g => $"{g.name} {g.activeSelf}")));
            Console.WriteLine($"  Player parent: {health.Player.transform.parent?.gameObject.name ?? "none"}, Weather parent: {health.Weather.transform.parent?.gameObject.name ?? "none"}");
            Console.WriteLine("  enabled: " + string.Join(", ", new Behaviour[] { chopper.GetComponent<ChopperController>(), chopper.GetComponent<CameraSwitcerForDemoScene1>(),
                chopper.GetComponent<ChopperJoystick>(), health }.Select(b => $"{b.GetType().Name} {b.enabled}")));
            Console.WriteLine($"  chopper at {chopper.transform.position} {chopper.transform.rotation}, kinematic {chopper.GetComponent<Rigidbody>().isKinematic}");
        }
    }
}
