// The start: does the host's part, what the game, BepInEx's chainloader and OtherLoader would do,
// then lets the plug-in run in NewEngland. All that it prints is read from the plug-in's objects,
// the game's options and the stand-ins after the plug-in's own code ran.
using System;
using System.Linq;
using DalbeTia.DR_NewEngland_CameraSets;
using EvvoRo;
using FistVR;
using Sodalite.Api;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Object = UnityEngine.Object;

public static class Program
{
    /// <summary>
    /// One frame at 30 frames per second; all time here advances in steps of this size.
    /// </summary>
    private const float Frame = 1f / 30f;

    private static void Main()
    {
        // The game loads NewEngland with the player, the scene settings and the player's options.
        SceneManager.LoadScene("NewEngland");
        // Head is a separate root object that the drive loop moves directly.
        var player = new GameObject("Player").AddComponent<FVRMovementManager>();
        player.Head = new GameObject("Head").transform;
        GM.CurrentMovementManager = player;
        var settings = new GameObject("SceneSettings").AddComponent<FVRSceneSettings>();
        settings.SpectatorCamera = new GameObject("SpectatorCamera").AddComponent<Camera>();
        settings.SetCamObjectPoint(new GameObject("PlayerCamPoint").transform);
        GM.CurrentSceneSettings = settings;
        // SpectatorCamera stays null, so only the ControlOptions layout of the camera options
        // exists.
        GM.Options = new GameOptions();
        ControlOptions controls = GM.Options.ControlOptions;
        // These differ from the stub defaults of 60 and 0, so the printout after OFF can tell them
        // apart.
        controls.CamFOV = 65f;
        controls.CamSmoothingLinear = controls.CamSmoothingRotational = .3f;

        // The game's native Camcorder item.
        GameObject camcorder = Prefab("Camcorder");
        camcorder.AddComponent<Camcorder>().CamPoint = Child(camcorder, "CamPoint", new Vector3(0f, .08f, .15f));
        camcorder.AddComponent<Rigidbody>();
        camcorder.AddComponent<Collider>();
        IM.OD["Camcorder"] = new FVRObject { DisplayName = "Camcorder", Prefab = camcorder };

        // BepInEx's chainloader adds the plug-in to its manager object.
        var manager = new GameObject("BepInEx_Manager");
        // Without this, loading MainMenu at the end would destroy the manager and the plug-in with
        // NewEngland.
        Object.DontDestroyOnLoad(manager);
        // The manager is active, so AddComponent runs the plug-in's Awake and OnEnable at once.
        manager.AddComponent<DR_NewEngland_CameraSetsPlugin>();
        // Index 4 is the any-order bundle list of RegisterDirectLoad.
        foreach (string[] load in OtherLoader.OtherLoader.DirectLoads)
            Console.WriteLine("OtherLoader registration: folder " + load[0] + ", guid " + load[1] + ", bundle " + load[4]);

        Run(Frame);
        Press();
        Run(Frame);

        // OtherLoader has imported the bundle dr_newengland_camerasets: its CamSets and Intro items.
        CamSetsController route = CamSets();
        IM.OD["CamSets"] = new FVRObject { DisplayName = "CamSets", Prefab = route.gameObject };
        IM.OD["Intro"] = new FVRObject { DisplayName = "Intro", Prefab = Intro() };

        // The player drives the route at 25 m/s.
        bool showing = false;
        // routeDistances is the running arc length, so the loop stops once the driven distance
        // reaches its last entry.
        float[] distances = route.routeDistances;
        for (int frame = 0; frame * Frame * 25f < distances[distances.Length - 1]; frame++)
        {
            float driven = frame * Frame * 25f;
            // The last point whose distance is at or below driven; index 0 always qualifies since
            // routeDistances[0] is 0, and the range stops one short so index + 1 exists. At 25 m
            // (frame 30), segment 1 spans about 20.87 to 41.67 m, so index is 1.
            int index = Enumerable.Range(0, distances.Length - 1).Last(each => distances[each] <= driven);
            // Fraction (25 - 20.87) / 20.80 ≈ 0.2 gives about (7.1, 1.2, 24.0), the 1.2 m lift
            // included.
            player.Head.position = Vector3.Lerp(route.routePoints[index], route.routePoints[index + 1],
                (driven - distances[index]) / (distances[index + 1] - distances[index])) + new Vector3(0f, 1.2f, 0f);
            Run(Frame);
            // The CamSets prefab is an asset, never found, so rig is a placed copy or null.
            var rig = Object.FindObjectOfType<CamSetsController>();
            // The assignment inside the message flips showing, so only a change of the intro's
            // presence is printed.
            if (showing != (Object.FindObjectOfType<IntroGifPlayer>() != null))
                Console.WriteLine("t=" + Time.time.ToString("F1") + "s Intro " + ((showing = !showing) ? "spawned" : "gone"));
            // Once per simulated second, while a shot is active.
            if (rig != null && rig.activeShot >= 0 && frame % 30 == 0)
                Console.WriteLine("t=" + Time.time.ToString("F1") + "s progress=" + rig.progressDistance.ToString("F1") +
                    " shot=" + rig.shots[rig.activeShot].sourceName + " camera=" + settings.SpectatorCamera.transform.position +
                    " distance=" + rig.cameraDistanceMeters.ToString("F1") + " fov=" + settings.SpectatorCamera.fieldOfView.ToString("F1") +
                    " mode=" + controls.CamMode + " intro=" + (showing ? "showing" : "no"));
        }

        Press();
        Run(Frame);
        Console.WriteLine("Camera settings after OFF: mode " + controls.CamMode + ", FOV " + controls.CamFOV + ", smoothing " +
            controls.CamSmoothingLinear + "/" + controls.CamSmoothingRotational + ", point " + settings.GetCamObjectPoint().name);
        Press();
        Run(.6f);
        Console.WriteLine("CamSets placed again: " + (Object.FindObjectOfType<CamSetsController>() != null ? "yes" : "no"));
        // This destroys NewEngland's roots; the DontDestroyOnLoad manager and prefabs remain.
        SceneManager.LoadScene("MainMenu");
        Run(.6f);
        Console.WriteLine("CamSets left after leaving NewEngland: " + (Object.FindObjectOfType<CamSetsController>() != null ? "yes" : "none"));
    }

    private static void Run(float seconds)
    {
        // One step for Frame; for 0.6 s, 18 or 19 steps, depending on rounding of the float sum.
        for (float run = 0f; run < seconds; run += Frame) Time.Step(Frame);
    }

    // The player presses the plug-in's wrist-menu button.
    private static void Press()
    {
        // Single throws unless exactly one button is registered.
        WristMenuButton button = WristMenuAPI.Buttons.Single();
        Console.WriteLine("Wrist menu: pressing \"" + button.Text + "\"");
        button.Click();
        Run(Frame);
        Console.WriteLine("Wrist menu: " + string.Join(", ", WristMenuAPI.Buttons.Select(each => "\"" + each.Text + "\"")));
    }

    // Asset objects: active, as prefabs are, and kept across scene loads.
    public static GameObject Prefab(string name)
    {
        // asset keeps the object from waking or running; DontDestroyOnLoad lets it outlive the
        // MainMenu load.
        var root = new GameObject(name) { asset = true };
        Object.DontDestroyOnLoad(root);
        return root;
    }

    public static Transform Child(GameObject parent, string name, Vector3 position)
    {
        Transform child = new GameObject(name).transform;
        child.SetParent(parent.transform, false);
        child.localPosition = position;
        return child;
    }

    // The CamSets prefab: a 480 m route curving through the town and four shots, the third a flight.
    private static CamSetsController CamSets()
    {
        GameObject root = Prefab("CamSets");
        var controller = root.AddComponent<CamSetsController>();
        controller.camcorderMount = Child(root, "CamcorderMount", Vector3.zero);
        // Points step 20 m in z, with x swaying by up to about 30 m along a sine.
        controller.routePoints = Enumerable.Range(0, 25).Select(index => new Vector3(30f * (float)Math.Sin(index * .2f), 0f, 20f * index)).ToArray();
        controller.routeDistances = new float[controller.routePoints.Length];
        // Each entry adds one segment's straight length to the previous; index 0 keeps the default
        // 0.
        for (int index = 1; index < controller.routePoints.Length; index++)
            controller.routeDistances[index] = controller.routeDistances[index - 1] + (controller.routePoints[index] - controller.routePoints[index - 1]).magnitude;
        // Shot points are children of root, so they are copied with it.
        controller.shots = new[]
        {
            new CamSetShot { sourceName = "gate", startDistance = 0f, point = Child(root, "gate", new Vector3(-15f, 3f, 60f)) },
            new CamSetShot { sourceName = "church", startDistance = 130f, point = Child(root, "church", new Vector3(60f, 8f, 170f)) },
            new CamSetShot
            {
                sourceName = "flyover", startDistance = 250f, point = Child(root, "flyover", new Vector3(-10f, 20f, 240f)),
                flightSamples = new[] { new Vector3(-10f, 20f, 240f), new Vector3(-30f, 25f, 300f), new Vector3(-20f, 15f, 380f) },
                flightLength = 150f, flightSpeedRatio = .9f, flightSpeedRelative = true,
            },
            new CamSetShot { sourceName = "bridge", startDistance = 400f, point = Child(root, "bridge", new Vector3(-45f, 6f, 470f)) },
        };
        return controller;
    }

    // The Intro prefab: a RawImage and its player, blank placeholder atlases for the animation's art.
    private static GameObject Intro()
    {
        GameObject root = Prefab("Intro");
        root.AddComponent<RawImage>();
        var gif = root.AddComponent<IntroGifPlayer>();
        // The 30 durations of 0.15 s add up to 4.5 s.
        gif.atlases = new[] { new Texture2D(1936, 1096), new Texture2D(1936, 1096) };
        gif.frameDurations = Enumerable.Repeat(.15f, 30).ToArray();
        return root;
    }
}
