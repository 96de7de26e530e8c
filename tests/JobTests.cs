/*
 * Runs the CameraSets plug-in end to end against the World harness in tests/World.cs and asserts
 * what it does to the game. Each test builds a World, switches tracking with the wrist button, and
 * then advances time with Step or moves the head with Drive and DriveAlong. The plug-in reacts on
 * the following Step, not on the press itself. The tests cover registration with OtherLoader,
 * placing and removing the rig, shot switching and camera flights, field-of-view framing, handing
 * the camera back, the intro marker, the intro GIF player and the gizmos.
 */
using System.IO;
using System.Linq;
using System.Reflection;
using DalbeTia.DR_NewEngland_CameraSets;
using EvvoRo;
using FistVR;
using Sodalite.Api;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

public class JobTests
{
    [Fact]
    public void AwakeRegistersTheFolderAndBundleWithOtherLoader()
    {
        // DirectLoads is static and outlives earlier tests, so it is cleared here for Single to
        // prove that Awake registers exactly one load.
        OtherLoader.OtherLoader.DirectLoads.Clear();
        using (new World())
        {
            string[] load = OtherLoader.OtherLoader.DirectLoads.Single();
            // Only entries 0, 1 and 4 of the load are checked: the plug-in assembly's folder, the
            // id and the bundle name.
            Assert.Equal(Path.GetDirectoryName(typeof(DR_NewEngland_CameraSetsPlugin).Assembly.Location), load[0]);
            Assert.Equal("DalbeTia.DR_NewEngland_CameraSets", load[1]);
            Assert.Equal("dr_newengland_camerasets", load[4]);
        }
    }

    [Fact]
    public void WristButtonShowsTheStateAndGoesWithThePlugin()
    {
        using (var world = new World())
        {
            Assert.Equal("Track cameras: OFF", World.ButtonText);
            world.Press();
            world.Step();
            Assert.Equal("Track cameras: ON", World.ButtonText);
            world.Press();
            world.Step();
            Assert.Equal("Track cameras: OFF", World.ButtonText);
            world.Plugin.enabled = false;
            // Disabling the plug-in is expected to remove its button from the wrist menu.
            Assert.Empty(WristMenuAPI.Buttons);
        }
    }

    [Fact]
    public void RigWaitsForItsItemThenIsPlacedOnceAndRemoved()
    {
        using (var world = new World())
        {
            const string waiting = "Waiting for FVRObject ItemID CamSets to be registered.";
            world.Press();
            world.Step();
            // Without a CamSets item, the waiting message is logged once by about 5 s and a second
            // time by 10.5 s, so the wait keeps retrying and logging.
            world.Step(5f);
            Assert.Equal(1, world.Count(waiting));
            world.Step(5.5f);
            Assert.Equal(2, world.Count(waiting));
            // An item with no prefab moves the wait on to the prefab message.
            IM.OD["CamSets"] = new FVRObject();
            world.Step(10.5f);
            Assert.Contains("Waiting for CamSets FVRObject prefab.", world.Log);
            CamSetsController prefab = World.CamSets();
            prefab.transform.position = new Vector3(7f, 0f, 0f);
            // The prefab sits at x 7 with forceWorldOrigin off, yet the rig is still expected at
            // the origin.
            prefab.forceWorldOrigin = false;
            prefab.gameObject.AddComponent<WakeProbe>();
            world.Step(.6f);
            // Two more frames must still give a single "enabled" line, so the rig is placed only
            // once.
            world.Step(.6f);
            Assert.Equal(1, world.Count("CamSets enabled in NewEngland"));
            // The rig belongs to the gameplay scene, not to the DontDestroyOnLoad host of the
            // plug-in.
            Assert.Equal("NewEngland", World.Rig.gameObject.scene.name);
            World.Near(Vector3.zero, World.Rig.transform.position);
            // The probe proves that the rig was already at the origin when Awake ran and that
            // OnEnable ran once.
            Assert.Equal("Awake (0.0, 0.0, 0.0) OnEnable ", World.Rig.GetComponent<WakeProbe>().seen);
            world.Press();
            world.Step();
            Assert.Null(World.Rig);
            world.On();
            world.Plugin.enabled = false;
            // Disabling the plug-in while tracking is on must also remove the rig.
            Assert.Null(World.Rig);
        }
    }

    [Fact]
    public void ItemWithoutControllerIsRefusedAndTheRigFollowsTheScene()
    {
        using (var world = new World())
        {
            // The "Broken" prefab has no CamSetsController, so the spawn must fail, log an error
            // and set the button back to OFF.
            IM.OD["CamSets"] = new FVRObject { Prefab = Program.Prefab("Broken") };
            world.Press();
            world.Step();
            world.Step();
            Assert.Contains("[Error:DR_NewEngland_CameraSets] Could not create CamSets", world.Log);
            Assert.Equal("Track cameras: OFF", World.ButtonText);
            Assert.Null(World.Rig);

            World.CamSets();
            world.On();
            // Loading another scene removes the rig with its scene. Tracking stays ON, so
            // reloading NewEngland places it again.
            SceneManager.LoadScene("Other");
            world.Step(.6f);
            Assert.Null(World.Rig);
            SceneManager.LoadScene("NewEngland");
            world.Step(.6f);
            Assert.NotNull(World.Rig);
        }
    }

    [Fact]
    public void HeadIsProjectedOntoTheRoute()
    {
        using (var world = new World())
        {
            World.CamSets();
            CamSetsController rig = world.On();
            // The route runs along +Z, so a head at (3, 0, 45) is expected to give progress 45 and
            // a side offset of 3 m.
            world.Drive(45f, 3f);
            Assert.Equal(45f, rig.progressDistance, 3);
            Assert.Equal(3f, rig.routeOffsetMeters, 3);
        }
    }

    [Fact]
    public void NativeCamcorderIsMountedAndTheCameraTaken()
    {
        using (var world = new World())
        {
            World.CamSets();
            CamSetsController rig = world.On();
            ControlOptions controls = GM.Options.ControlOptions;
            // Taking the camera means spawned-object mode with both smoothings set to zero.
            Assert.Equal(CameraMode.SpawnedObject, controls.CamMode);
            Assert.Equal(0f, controls.CamSmoothingLinear);
            Assert.Equal(0f, controls.CamSmoothingRotational);
            Camcorder camcorder = rig.camcorderMount.GetComponentInChildren<Camcorder>(true);
            Assert.Same(camcorder.CamPoint, world.Settings.GetCamObjectPoint());
            World.Near(rig.camcorderMount.position, camcorder.CamPoint.position);
            // The mount's position and forward must match the CamPoint, despite the camcorder's
            // scale 2 and its turned, offset CamPoint.
            World.Near(World.Forward(rig.camcorderMount), World.Forward(camcorder.CamPoint));
            Assert.True(camcorder.GetComponent<Rigidbody>().isKinematic);
            // The mounted camcorder must not fall or collide.
            Assert.False(camcorder.GetComponent<Collider>().enabled);
        }
    }

    [Fact]
    public void CamcorderFoundByDisplayNameAndSpectatorSettingsLayoutBound()
    {
        // No item is registered under "Camcorder" here. The one added later under "cc" can only be
        // found by its DisplayName.
        using (var world = new World(camcorder: false))
        {
            GM.Options.SpectatorCamera = new SpectatorCameraOptions();
            World.CamSets();
            world.On();
            Assert.Contains("[CamSets] Waiting for native H3VR Camcorder", world.Log);
            IM.OD["cc"] = new FVRObject { DisplayName = "Camcorder", Prefab = World.Camcorder() };
            world.Step(1.1f);
            Assert.Equal(CameraMode.SpawnedObject, GM.Options.SpectatorCamera.CurrentSettings.CameraMode);
            Assert.Equal(0f, GM.Options.SpectatorCamera.CurrentSettings.CameraSmoothingAngular);
            // When SpectatorCamera options exist, the settings go there and ControlOptions keeps
            // the player's Standard mode.
            Assert.Equal(CameraMode.Standard, GM.Options.ControlOptions.CamMode);
        }
    }

    [Fact]
    public void CameraFollowsTheShotsAndFlightsLookingAtTheHead()
    {
        using (var world = new World())
        {
            World.CamSets();
            CamSetsController rig = world.On();
            Transform spectator = world.Settings.SpectatorCamera.transform;
            Assert.Equal(0, rig.activeShot);
            World.Near(new Vector3(20f, 0f, 0f), spectator.position);
            // Shot 0 stands at (20, 0, 0) and the head at the origin, so the camera faces -X
            // towards the head.
            World.Near(new Vector3(-1f, 0f, 0f), World.Forward(spectator));
            world.DriveAlong(10, 100);
            Assert.Equal(1, rig.activeShot);
            // Passing 100 switches to shot 1, whose point is at z 120.
            World.Near(new Vector3(20f, 0f, 120f), spectator.position);
            world.DriveAlong(110, 230);
            // Shot 2 flies by progress with ratio 1 along samples from z 200 to 260, so a head at
            // 230 puts the camera at z 230.
            World.Near(new Vector3(20f, 0f, 230f), spectator.position);
            world.DriveAlong(240, 300);
            world.Step(5f);
            // Shot 3 flies by time over 10 s from z 300 to 400, so 5 s after reaching it the
            // camera is halfway, at z 350.
            World.Near(new Vector3(20f, 0f, 350f), spectator.position);
        }
    }

    [Fact]
    public void HysteresisJumpsAndTheEndOfAFlight()
    {
        using (var world = new World())
        {
            World.CamSets();
            CamSetsController rig = world.On();
            Transform spectator = world.Settings.SpectatorCamera.transform;
            world.DriveAlong(10, 100);
            world.Drive(98f);
            // Going back to 98, just under shot 1's start, keeps shot 1.
            Assert.Equal(1, rig.activeShot);
            world.Drive(98f, 60f);
            // A 60 m sideways move at 98 is expected to drop back to shot 0 at once.
            Assert.Equal(0, rig.activeShot);
            world.Drive(100f);
            world.Drive(96f);
            // After that, shot 0 is expected to stay both at 100 and back at 96.
            Assert.Equal(0, rig.activeShot);
            world.DriveAlong(110, 270);
            // At 270 the progress flight is held at its last sample, z 260.
            World.Near(new Vector3(20f, 0f, 260f), spectator.position);
            world.Drive(215f);
            // A jump back to 215 is expected to put the camera at the shot's point, z 200, not at
            // the progress-mapped z 215.
            World.Near(new Vector3(20f, 0f, 200f), spectator.position);
        }
    }

    [Fact]
    public void FovFramesTheHeadAndIsWrittenToTheGameAndCamera()
    {
        using (var world = new World())
        {
            World.CamSets();
            CamSetsController rig = world.On();
            Camera spectator = world.Settings.SpectatorCamera;
            // The value is checked in three places: the controller, the game's CamFOV and the
            // spectator camera.
            Assert.Equal(22.62f, rig.currentFieldOfView, 2);
            Assert.Equal(rig.currentFieldOfView, GM.Options.ControlOptions.CamFOV);
            Assert.Equal(rig.currentFieldOfView, spectator.fieldOfView);
            // The spectator camera is expected to sit exactly on the camcorder's CamPoint.
            World.Near(world.Settings.GetCamObjectPoint().position, spectator.transform.position);
            World.Near(World.Forward(world.Settings.GetCamObjectPoint()), World.Forward(spectator.transform));
            world.Drive(0f, -20f);
            // Moving the head 20 m further from the shot narrows the view.
            Assert.InRange(rig.currentFieldOfView, 12f, 22f);
            Assert.Equal(1, world.Count("[Log] [CamSets framing]"));
            world.Step(10f);
            // A framing line is logged once at the start and again after 10 s.
            Assert.Equal(2, world.Count("[Log] [CamSets framing]"));
        }
    }

    [Fact]
    public void FovClampedOrTheShotsOwnAndSteeringStopsWhenThePlayerTakesTheCamera()
    {
        using (var world = new World())
        {
            World.CamSets().distanceFraming = false;
            world.Head.position = new Vector3(-45f, 0f, 0f);
            CamSetsController rig = world.On();
            // With distance framing off, the shot's own value of 40 is used and a framing warning
            // is logged.
            Assert.Equal(40f, rig.currentFieldOfView);
            Assert.Contains("[Warning] [CamSets framing]", world.Log);
            rig.distanceFraming = true;
            world.Drive(0f, 18f);
            // A head 2 m from the shot asks for a wide view, which is expected to be clamped at
            // 75.
            Assert.Equal(75f, rig.currentFieldOfView);
            world.Settings.SetCamObjectPoint(world.PlayerPoint);
            world.Drive(100f);
            // Once the player's point is back in the settings, the rig stops steering: the camera
            // stays at shot 0 and CamFOV stays 75.
            World.Near(new Vector3(20f, 0f, 0f), world.Settings.SpectatorCamera.transform.position);
            Assert.Equal(75f, GM.Options.ControlOptions.CamFOV);
        }
    }

    [Fact]
    public void OffGivesThePlayersCameraBack()
    {
        using (var world = new World())
        {
            World.CamSets();
            world.On();
            world.Press();
            world.Step();
            ControlOptions controls = GM.Options.ControlOptions;
            Assert.Same(world.PlayerPoint, world.Settings.GetCamObjectPoint());
            Assert.Equal(CameraMode.Standard, controls.CamMode);
            // Turning off restores the values the World set up: Standard mode, 70 and 0.5.
            Assert.Equal(70f, controls.CamFOV);
            Assert.Equal(.5f, controls.CamSmoothingLinear);
            Assert.Equal(.5f, controls.CamSmoothingRotational);
        }
    }

    [Fact]
    public void SettingsAreLeftAloneOnceThePlayerTookTheCameraBack()
    {
        using (var world = new World())
        {
            World.CamSets();
            world.On();
            world.Settings.SetCamObjectPoint(world.PlayerPoint);
            world.Press();
            world.Step();
            // The player took the camera back before the press, so turning off must leave the
            // rig's values in place.
            Assert.Equal(CameraMode.SpawnedObject, GM.Options.ControlOptions.CamMode);
            Assert.Equal(0f, GM.Options.ControlOptions.CamSmoothingLinear);
        }
    }

    [Fact]
    public void IntroIsSpawnedPastTheMarkerForItsLifetime()
    {
        using (var world = new World())
        {
            World.CamSets();
            World.Intro();
            world.On();
            world.DriveAlong(10, 90);
            // No intro appears before the marker at 100.
            Assert.Null(Object.FindObjectOfType<RawImage>());
            world.Drive(100f);
            RawImage intro = Object.FindObjectOfType<RawImage>();
            // The intro spawns at the head's route position, in the gameplay scene.
            World.Near(new Vector3(0f, 0f, 100f), intro.transform.position);
            Assert.Equal("NewEngland", intro.gameObject.scene.name);
            world.Step(9f);
            Assert.NotNull(Object.FindObjectOfType<RawImage>());
            world.Step(.3f);
            // Its lifetime ends between 9 and 9.3 s.
            Assert.Null(Object.FindObjectOfType<RawImage>());
        }
    }

    [Fact]
    public void NoIntroOnAJumpOrPastTheMarkerUntilReArmedBeforeTheStart()
    {
        using (var world = new World())
        {
            // No Intro item is registered, so this warning counts each time the marker's intro is
            // triggered.
            const string crossed = "[Warning] [CamSets] Missing FVRObject ItemID: Intro";
            World.CamSets();
            world.On();
            world.DriveAlong(10, 90);
            // Jumping from 90 to 160 skips the marker without triggering it.
            world.Drive(160f);
            world.Press();
            world.Step();
            world.On();
            world.DriveAlong(170, 200);
            // Going back to 60 and forward past 100 again does not re-arm the intro.
            world.DriveAlong(190, 60);
            world.DriveAlong(70, 110);
            Assert.Equal(0, world.Count(crossed));
            world.DriveAlong(100, 50);
            world.DriveAlong(60, 110);
            // Only going back to 50 re-arms it, so the next crossing triggers it once.
            Assert.Equal(1, world.Count(crossed));
        }
    }

    private static IntroGifPlayer Intro(float[] frameDurations)
    {
        var root = new GameObject("Intro");
        // The object stays inactive until the fields are set, so the player's Awake and OnEnable
        // see them.
        root.SetActive(false);
        root.AddComponent<RawImage>();
        var player = root.AddComponent<IntroGifPlayer>();
        player.atlases = new[] { new Texture2D(1936, 1096), new Texture2D(1936, 1096) };
        player.frameDurations = frameDurations;
        player.playbackDuration = 4.8f;
        root.SetActive(true);
        return player;
    }

    [Fact]
    public void FramesAdvanceStretchedToThePlaybackDurationAcrossAtlases()
    {
        using (var world = new World())
        {
            IntroGifPlayer player = Intro(Enumerable.Repeat(.1f, 24).ToArray());
            RawImage image = player.GetComponent<RawImage>();
            world.Step(.5f);
            // 24 frames of 0.1 s stretched to 4.8 s take 0.2 s each, so 0.5 s shows frame 2. The
            // expected values fit cells 484 px wide and 274 px high, inset 2 px: x is 2 + 2 × 484
            // = 970.
            Assert.Equal(970f / 1936f, image.uvRect.x, 4);
            world.Step(3.8f);
            Assert.Same(player.atlases[1], image.texture);
            Assert.Equal(486f / 1936f, image.uvRect.x, 4);
            // At 4.3 s, frame 21 is frame 5 of the second atlas: column 1 gives x 486 and row 1
            // gives top 276. Its bottom edge, measured up from the foot, is 1 − (276 + 270) /
            // 1096.
            Assert.Equal(1f - 546f / 1096f, image.uvRect.y, 4);
            Assert.Equal(480f / 1936f, image.uvRect.width, 4);
            Assert.Equal(270f / 1096f, image.uvRect.height, 4);
        }
    }

    [Fact]
    public void WithoutFrameDurationsTheFirstFrameStays()
    {
        using (var world = new World())
        {
            IntroGifPlayer player = Intro(null);
            world.Step(5f);
            Assert.Same(player.atlases[0], player.GetComponent<RawImage>().texture);
            // With null durations, frame 0 stays: atlas 0, x 2.
            Assert.Equal(2f / 1936f, player.GetComponent<RawImage>().uvRect.x, 4);
        }
    }

    [Fact]
    public void GizmosDrawShotPointsAndFlightPathsInWorldSpace()
    {
        using (var world = new World())
        {
            CamSetsController prefab = World.CamSets();
            prefab.transform.position = new Vector3(5f, 0f, 0f);
            // The gizmo method is private, so reflection is used to call it on the prefab.
            typeof(CamSetsController).GetMethod("OnDrawGizmosSelected", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(prefab, null);
            Assert.Contains("wire sphere (25.0, 0.0, 120.0)", world.Log);
            // Points and flight samples are offset by the prefab's x 5: shot 1's (20, 0, 120) is
            // drawn at (25, 0, 120).
            Assert.Contains("line (25.0, 0.0, 200.0) -> (25.0, 0.0, 260.0)", world.Log);
        }
    }
}
