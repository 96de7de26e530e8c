// Stand-in for the game H3VR (namespace FistVR): not the game, only the members that src/ calls,
// plus those marked [host] that the host's part (example/, tests) needs. The host sets GM's fields
// and fills IM.OD as the game and OtherLoader would.
using System.Collections.Generic;
using UnityEngine;

namespace FistVR
{
    public static class GM
    {
        public static FVRMovementManager CurrentMovementManager;
        public static FVRSceneSettings CurrentSceneSettings;
        public static GameOptions Options;
    }

    public class FVRMovementManager : MonoBehaviour
    {
        public Transform Head;
    }

    public class FVRSceneSettings : MonoBehaviour
    {
        public Camera SpectatorCamera;
        private Transform camObjectPoint;

        // The transform that the spectator camera follows in SpawnedObject mode.
        public Transform GetCamObjectPoint() => camObjectPoint;
        public void SetCamObjectPoint(Transform point) { camObjectPoint = point; }
    }

    public enum CameraMode { Standard, SpawnedObject }

    // Two layouts of the camera options: ControlOptions, and in the newer game version (a host
    // setting SpectatorCamera) SpectatorCamera.CurrentSettings.
    public class GameOptions
    {
        public ControlOptions ControlOptions = new ControlOptions();
        public SpectatorCameraOptions SpectatorCamera;
    }

    public class ControlOptions
    {
        public CameraMode CamMode;
        public float CamFOV = 60f;
        public float CamSmoothingLinear;
        public float CamSmoothingRotational;
    }

    public class SpectatorCameraOptions
    {
        public SpectatorCameraSettings CurrentSettings = new SpectatorCameraSettings();
    }

    public class SpectatorCameraSettings
    {
        public CameraMode CameraMode;
        public float CameraFov = 60f;
        public float CameraSmoothingLinear;
        public float CameraSmoothingAngular;
    }

    public static class IM
    {
        public static Dictionary<string, FVRObject> OD = new Dictionary<string, FVRObject>();
    }

    public class FVRObject
    {
        public string DisplayName;
        /// <summary>[host] The prefab object that the item stands for.</summary>
        public GameObject Prefab;
        public GameObject GetGameObject() => Prefab;
    }

    public class Camcorder : MonoBehaviour
    {
        public Transform CamPoint;
    }
}
