// The host's part, in place of the Unity editor and player: builds each scene's objects in code,
// wires their fields as the scene would, plays frames, sends the physics messages, calls what the
// inspector's buttons would call, and prints what each scene produced.
using System;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

public static class Program
{
    /// <summary>
    /// A power of two, so it is exact in float and sums of it stay exact: Play(1f) runs exactly 64
    /// frames and Play(0.5f) 32, with no drift in Time.time.
    /// </summary>
    public const float Frame = 1f / 64f;

    public static void Main()
    {
        // Each demo clears the scene, but the clock, PlayerPrefs, the CFInput axes and
        // DecimatorUtility.mode are static and carry over from one demo to the next.
        HelicopterDemo();
        DecimatorDemo();
        PlayerDemo();
    }

    public static void Play(float seconds)
    {
        // Plays frames while t is below seconds; because Frame is exact, Play(2f) plays 128 frames
        // and moves the clock on by exactly 2 s.
        for (var t = 0f; t < seconds; t += Frame)
            MonoBehaviour.PlayFrame(Frame);
    }

    /// <summary>"Maverick" with its components; every other field of its health gets an object of its own.</summary>
    public static ChopperHealthForDemoScene BuildHelicopterScene()
    {
        // Drops the objects and coroutines of any earlier scene; the clock is not reset.
        GameObject.ClearScene();
        var chopper = new GameObject("Maverick");
        chopper.AddComponent<Rigidbody>();
        chopper.AddComponent<ChopperController>();
        chopper.AddComponent<CameraSwitcerForDemoScene1>();
        var joystick = chopper.AddComponent<ChopperJoystick>();
        joystick.JoystickPaddle = new GameObject("JoystickPaddle");
        joystick.JoystickPaddle.transform.parent = chopper.transform;
        // AddComponent runs Awake and OnEnable at once, before the fields below are set; Start
        // runs only on the first PlayFrame, by which time they are filled.
        var health = chopper.AddComponent<ChopperHealthForDemoScene>();
        // Every public GameObject field but Maverick gets a new top-level object named after the
        // field, which is the name the printouts show.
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
        // One frame calls Start on every enabled behaviour of every active object, so the cursor
        // line shows the state Start left.
        MonoBehaviour.PlayFrame(Frame);
        Console.WriteLine($"Cursor visible: {Cursor.visible}");

        // Axes keep their value until set again, so every frame of the following second reads
        // Mouse X 1 and Mouse Y 3.
        CFInput.SetAxis("Mouse X", 1f);
        CFInput.SetAxis("Mouse Y", 3f);
        Play(1f);
        Console.WriteLine($"Paddle local rotation after 1 s of Mouse X 1, Mouse Y 3: {chopper.GetComponent<ChopperJoystick>().JoystickPaddle.transform.localRotation}"
            + $" (target {Quaternion.Euler(10, 0, -5)})");

        chopper.transform.position = new Vector3(40, 15, -30);
        chopper.transform.rotation = Quaternion.Euler(20, 90, 35);
        // SendMessage calls OnCollisionEnter on each of the chopper's components that has it; the
        // impact speed is 20 here and 30 below.
        chopper.SendMessage("OnCollisionEnter", new Collision { relativeVelocity = new Vector3(0, -20, 0) });
        // Find looks for the name Instantiate gives a copy, the original's name plus "(Clone)",
        // among active objects only; while no copy exists it gives null, printed as none.
        Console.WriteLine($"Collision at 20: ChopperController enabled {chopper.GetComponent<ChopperController>().enabled}, detonation {GameObject.Find("detonationPrefab(Clone)")?.name ?? "none"}");
        chopper.SendMessage("OnCollisionEnter", new Collision { relativeVelocity = new Vector3(0, -30, 0) });
        var detonation = GameObject.Find("detonationPrefab(Clone)");
        Console.WriteLine($"Collision at 30: ChopperController enabled {chopper.GetComponent<ChopperController>().enabled}, {detonation.name} at {detonation.transform.position} {detonation.transform.rotation}");
        // Runs for second 2 and then 4: each pass plays 2 s more, so the states are printed 2 s
        // and 4 s after the crash.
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

    /// <summary>
    /// A 9 by 9 grid of vertices, flat where x is below 3 and rolling beyond, with normals and UVs. The
    /// quads left of x = 4 are submesh 0, the rest submesh 1. A skinned one has two bones at the origin.
    /// </summary>
    public static Mesh BuildMesh(string name, bool skinned = false)
    {
        // Height is 0 for x below 3 and 0.5 * sin(1.2 * (x - 3)) * cos(0.9 * y) beyond, which is 0
        // at x = 3, so the parts meet without a step; at x = 4, y = 0 it is about 0.47.
        Func<float, float, float> height = (x, y) => x < 3 ? 0 : 0.5f * MathF.Sin((x - 3) * 1.2f) * MathF.Cos(y * 0.9f);
        var mesh = new Mesh { name = name, subMeshCount = 2 };
        // 81 points row by row, nine to a row: index i sits at (i % 9, i / 9), so index 10 is (1,
        // 1).
        var points = Enumerable.Range(0, 81).Select(i => new Vector2(i % 9, i / 9)).ToArray();
        mesh.vertices = points.Select(p => new Vector3(p.x, p.y, height(p.x, p.y))).ToArray();
        // Normals by central differences, 0.01 each way, so the flat part gets (0, 0, 1) and
        // slopes tilt it away from the rise.
        mesh.normals = points.Select(p => new Vector3(height(p.x - 0.01f, p.y) - height(p.x + 0.01f, p.y),
            height(p.x, p.y - 0.01f) - height(p.x, p.y + 0.01f), 0.02f).normalized).ToArray();
        mesh.uv = points.Select(p => p / 8).ToArray();
        for (var subMesh = 0; subMesh < 2; subMesh++)
            mesh.SetTriangles(Enumerable.Range(0, 64).Where(q => q % 8 / 4 == subMesh)
                .SelectMany(q => new[] { 0, 1, 10, 0, 10, 9 }.Select(corner => q / 8 * 9 + q % 8 + corner)).ToArray(), subMesh);
        if (skinned)
        {
            // Each vertex is bound wholly to one bone, bone 0 for x below 4 and bone 1 otherwise,
            // so the column at x = 4, shared by both submeshes, follows bone 1.
            mesh.boneWeights = points.Select(p => new BoneWeight { boneIndex0 = p.x < 4 ? 0 : 1, weight0 = 1 }).ToArray();
            mesh.bindposes = new[] { Matrix4x4.identity, Matrix4x4.identity };
        }
        return mesh;
    }

    public static Decimator BuildDecimator(Mesh mesh)
    {
        var go = new GameObject(mesh.name);
        // A mesh with bone weights gets a SkinnedMeshRenderer, any other a MeshFilter; boneWeights
        // stays empty unless set, as in BuildMesh without skinned.
        if (mesh.boneWeights.Length > 0)
        {
            var skin = go.AddComponent<SkinnedMeshRenderer>();
            skin.sharedMesh = mesh;
            skin.bones = new[] { new GameObject("Bone0").transform, new GameObject("Bone1").transform };
            foreach (var bone in skin.bones)
                bone.parent = go.transform;
            skin.rootBone = skin.bones[0];
        }
        else
        {
            go.AddComponent<MeshFilter>().sharedMesh = mesh;
        }
        // The Decimator comes last, so the mesh holder is already on the object when AddComponent
        // runs its Awake and OnEnable, if it has them.
        return go.AddComponent<Decimator>();
    }

    static void Report(Decimator decimator, string run)
    {
        var mesh = decimator.GetCurrentMesh();
        // Faces per submesh are index counts over 3; vertices with x above 3 and y below 4.5 are
        // columns 4 to 8 of rows 0 to 4, 25 of them in the undecimated grid.
        Console.WriteLine($"{run}: originalCount {decimator.originalCount}, faceCount {decimator.faceCount}, mesh \"{mesh.name}\", faces per submesh "
            + string.Join(" + ", Enumerable.Range(0, mesh.subMeshCount).Select(i => mesh.GetTriangles(i).Length / 3))
            + $", vertices {mesh.vertices.Length} ({mesh.vertices.Count(v => v.x > 3 && v.y < 4.5f)} in the rolling part's lower half)");
    }

    static void DecimatorDemo()
    {
        Console.WriteLine("== Mesh decimator");
        GameObject.ClearScene();
        var decimator = BuildDecimator(BuildMesh("Hills"));
        Console.WriteLine($"totalFaces {decimator.totalFaces}");
        foreach (var info in decimator.info)
            Console.WriteLine($"  submesh {info.index}: triangles {info.triangles}, centre {info.centre}, size {info.size}");
        Report(decimator, "Start");

        decimator.error = 3;
        decimator.DecimateError();
        Report(decimator, "DecimateError, error 3");

        decimator.totalFaces = 60;
        // DecimatorUtility.mode is static: after this loop it stays curvatureAndArea for every
        // later run, the skinned ones included.
        foreach (var mode in new[] { DecimatorUtility.Mode.curvature, DecimatorUtility.Mode.justArea, DecimatorUtility.Mode.curvatureAndArea })
        {
            DecimatorUtility.mode = mode;
            decimator.Decimate();
            Report(decimator, $"total, totalFaces 60, DecimatorUtility.mode {mode}");
        }

        decimator.mode = Decimator.Modes.subMeshesSpecific;
        decimator.info[0].decimate = true;
        decimator.info[0].faces = 20;
        decimator.info[1].decimate = true;
        decimator.info[1].faces = 50;
        decimator.Decimate();
        Report(decimator, "subMeshesSpecific, 20 and 50");

        decimator.mode = Decimator.Modes.subMeshesEnabled;
        decimator.info[1].decimate = false;
        decimator.Decimate();
        Report(decimator, "subMeshesEnabled, submesh 0 only, totalFaces 60");

        decimator.mode = Decimator.Modes.subMeshesWeighted;
        decimator.info[1].decimate = true;
        decimator.info[1].weight = 0.25f;
        decimator.Decimate();
        Report(decimator, "subMeshesWeighted, weights 1 and 0.25, totalFaces 60");

        var skinnedError = BuildDecimator(BuildMesh("Skinned hills", true));
        skinnedError.DecimateError();
        Report(skinnedError, "Skinned, DecimateError, error 0.01");
        // Each weight gets a fresh mesh and decimator, so only the one zone is in its list and no
        // run builds on another.
        foreach (var weight in new[] { 0.25f, 1f, 4f })
        {
            var skinned = BuildDecimator(BuildMesh("Skinned hills", true));
            skinned.zones.Add(new DecimatorUtility.DecimatorZone { centre = new Vector3(6, 2, 0), size = new Vector3(2.5f, 2.5f, 1), weight = weight });
            skinned.totalFaces = 60;
            skinned.Decimate();
            Report(skinned, $"Skinned, zone over the rolling part's lower half with weight {weight}, totalFaces 60");
        }
    }

    /// <summary>A login with the name, then a display with three emblems, an Image and two Texts.</summary>
    public static OnyxGetLevelAndDisplay BuildPlayerScene(string playerName)
    {
        GameObject.ClearScene();
        // The name is set after AddComponent has run Awake and OnEnable; Start, on the first frame
        // played below, sees it.
        new GameObject("Login").AddComponent<PlayerNameLogin>().playerName = playerName;
        var display = new GameObject("Display").AddComponent<OnyxGetLevelAndDisplay>();
        display.levelEmblem = new[] { "Bronze", "Silver", "Gold" }.Select(emblem => new Sprite { name = emblem }).ToList();
        display.playerEmblem = new GameObject("Emblem").AddComponent<Image>();
        display.playerLevelText = new GameObject("Level").AddComponent<Text>();
        display.playerNameText = new GameObject("Name").AddComponent<Text>();
        return display;
    }

    static void PlayerDemo()
    {
        Console.WriteLine("== Player name login and level display");
        PlayerPrefs.SetInt("AvaLevel", 2);
        var display = BuildPlayerScene("Ava");
        // Half a second is 32 frames: Start runs on the first, and coroutines whose waits end
        // within that time resume.
        Play(0.5f);
        Console.WriteLine($"Login as Ava, stored AvaLevel 2: name text \"{display.playerNameText.text}\", level text \"{display.playerLevelText.text}\", emblem {display.playerEmblem.sprite.name}");
    }
}
