using System;
using System.IO;
using System.Linq;
using DalbeTia.DR_NewEngland_CameraSets;
using EvvoRo;
using FistVR;
using Sodalite.Api;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;
using static Program;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

// The game as the plug-in meets it: NewEngland loaded, the player, the camera options, the native
// Camcorder item, and the plug-in added as BepInEx's chainloader adds it. The test route runs
// straight along +Z, 10 m a segment, shots at 0, 100, 200 (flight by progress) and 300 (flight by
// time).
public sealed class World : IDisposable
{
    private readonly StringWriter console = new StringWriter();
    private readonly TextWriter previousOut = Console.Out;
    public readonly Transform Head, PlayerPoint;
    public readonly FVRSceneSettings Settings;
    public readonly DR_NewEngland_CameraSetsPlugin Plugin;

    public World(bool camcorder = true)
    {
        Console.SetOut(console);
        SceneManager.LoadScene("NewEngland");
        IM.OD.Clear();
        var player = new GameObject("Player").AddComponent<FVRMovementManager>();
        Head = player.Head = new GameObject("Head").transform;
        GM.CurrentMovementManager = player;
        Settings = GM.CurrentSceneSettings = new GameObject("SceneSettings").AddComponent<FVRSceneSettings>();
        Settings.SpectatorCamera = new GameObject("Spectator").AddComponent<Camera>();
        PlayerPoint = new GameObject("PlayerCamPoint").transform;
        Settings.SetCamObjectPoint(PlayerPoint);
        GM.Options = new GameOptions();
        GM.Options.ControlOptions.CamFOV = 70f;
        GM.Options.ControlOptions.CamSmoothingLinear = GM.Options.ControlOptions.CamSmoothingRotational = .5f;
        if (camcorder) IM.OD["Camcorder"] = new FVRObject { Prefab = Camcorder() };
        var host = new GameObject("BepInEx_Manager");
        UnityEngine.Object.DontDestroyOnLoad(host);
        Plugin = host.AddComponent<DR_NewEngland_CameraSetsPlugin>();
        Step();
    }

    public string Log => console.ToString();
    public int Count(string text) => Log.Split(text).Length - 1;
    public static string ButtonText => WristMenuAPI.Buttons.Single().Text;
    public static CamSetsController Rig => UnityEngine.Object.FindObjectOfType<CamSetsController>();
    public static Vector3 Forward(Transform transform) => transform.rotation * new Vector3(0f, 0f, 1f);

    public void Step(float seconds = .1f) => UnityEngine.Time.Step(seconds);
    public void Press() => WristMenuAPI.Buttons.Single().Click();

    public void Drive(float z, float x = 0f)
    {
        Head.position = new Vector3(x, 0f, z);
        Step();
    }

    // Drives in 10 m frames from one route distance to another, both included.
    public void DriveAlong(int from, int to)
    {
        for (int z = from; z != to; z += Math.Sign(to - from) * 10) Drive(z);
        Drive(to);
    }

    // Presses the button ON: the plug-in places the rig, whose controller takes the camera a frame later.
    public CamSetsController On()
    {
        Press();
        Step();
        Step();
        return Rig;
    }

    // The native Camcorder: scaled, its CamPoint off the origin and turned.
    public static GameObject Camcorder()
    {
        GameObject root = Prefab("Camcorder");
        root.transform.localScale = new Vector3(2f, 2f, 2f);
        Transform point = Child(root, "CamPoint", new Vector3(0f, .1f, .3f));
        point.localRotation = Quaternion.LookRotation(new Vector3(1f, 0f, 1f), Vector3.up);
        root.AddComponent<Camcorder>().CamPoint = point;
        root.AddComponent<Rigidbody>();
        root.AddComponent<Collider>();
        return root;
    }

    // The bundle's CamSets item; the returned prefab controller can be changed before the rig is placed.
    public static CamSetsController CamSets()
    {
        GameObject root = Prefab("CamSets");
        var controller = root.AddComponent<CamSetsController>();
        controller.camcorderMount = Child(root, "Mount", Vector3.zero);
        controller.routePoints = Enumerable.Range(0, 41).Select(index => new Vector3(0f, 0f, 10f * index)).ToArray();
        controller.routeDistances = Enumerable.Range(0, 41).Select(index => 10f * index).ToArray();
        controller.shots = new[]
        {
            new CamSetShot { startDistance = 0f, point = Child(root, "Shot0", new Vector3(20f, 0f, 0f)) },
            new CamSetShot { startDistance = 100f, point = Child(root, "Shot1", new Vector3(20f, 0f, 120f)) },
            new CamSetShot
            {
                startDistance = 200f, point = Child(root, "Shot2", new Vector3(20f, 0f, 200f)), flightSpeedRelative = true,
                flightSamples = new[] { new Vector3(20f, 0f, 200f), new Vector3(20f, 0f, 260f) }, flightLength = 60f, flightSpeedRatio = 1f,
            },
            new CamSetShot
            {
                startDistance = 300f, point = Child(root, "Shot3", new Vector3(20f, 0f, 300f)), flightDuration = 10f,
                flightSamples = new[] { new Vector3(20f, 0f, 300f), new Vector3(20f, 0f, 400f) },
            },
        };
        IM.OD["CamSets"] = new FVRObject { Prefab = root };
        return controller;
    }

    public static void Intro()
    {
        GameObject root = Prefab("Intro");
        root.AddComponent<RawImage>();
        IM.OD["Intro"] = new FVRObject { Prefab = root };
    }

    public static void Near(Vector3 expected, Vector3 actual) =>
        Assert.True((expected - actual).magnitude < .01f, "expected " + expected + ", got " + actual);

    public void Dispose()
    {
        UnityEngine.Object.Destroy(Plugin.gameObject);
        Console.SetOut(previousOut);
    }
}

// Records how the rig's behaviours start: the position at Awake, and each OnEnable.
public sealed class WakeProbe : MonoBehaviour
{
    public string seen = "";
    void Awake() => seen += "Awake " + transform.position + " ";
    void OnEnable() => seen += "OnEnable ";
}
