/*
 * Adds a wrist-menu toggle. While the toggle is on and a loaded scene named NewEngland exists, it
 * copies the CamSets prefab into that scene, and it destroys the copy when the toggle is turned
 * off or the scene is gone. Awake registers the mod's directory with OtherLoader. Update rebuilds
 * the button whenever buttonDirty is set, then polls every half second for the scene and for the
 * registered FVRObject. Toggle, OnEnable, OnDisable and the failure path all change requested and
 * buttonDirty together, so the label always follows the request.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Reflection;
using BepInEx;
using BepInEx.Logging;
using FistVR;
using Sodalite;
using Sodalite.Api;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace DalbeTia.DR_NewEngland_CameraSets
{
    [BepInPlugin("DalbeTia.DR_NewEngland_CameraSets", "DR_NewEngland_CameraSets", "1.0.0")]
    [BepInDependency("nrgill28.Sodalite", "1.4.1")]
    [BepInDependency("h3vr.otherloader", "1.3.0")]
    [BepInProcess("h3vr.exe")]
    [Description("Built with MeatKit")]
    public sealed class DR_NewEngland_CameraSetsPlugin : BaseUnityPlugin
    {
        /// <summary>
        /// Hides BaseUnityPlugin.Logger with a static copy so static code can log; it stays null
        /// until Awake has run.
        /// </summary>
        internal static new ManualLogSource Logger;
        /// <summary>
        /// Folder that holds this plugin's assembly; it is passed as the load path to
        /// RegisterDirectLoad.
        /// </summary>
        private readonly static string BasePath = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
        /// <summary>
        /// Unscaled time before which both "waiting" warnings are held back, so they repeat at most
        /// once every 10 seconds between them.
        /// </summary>
        private float nextWarning;
        /// <summary>
        /// requested is the user's toggle; buttonDirty starts true so the first Update creates the
        /// wrist-menu button.
        /// </summary>
        private bool requested, buttonDirty = true;
        private WristMenuButton button;
        /// <summary>
        /// Controller on the spawned copy; while it is non-null Update does not spawn another one.
        /// </summary>
        private EvvoRo.CamSetsController instance;
        /// <summary>
        /// Unscaled time of the next scene poll; it is reset to 0 on enable and on toggle so the
        /// next Update polls at once.
        /// </summary>
        private float nextCheck;

        void Awake()
        {
            Logger = base.Logger;
            LoadAssets();
        }

        /// <summary>
        /// Called once from Awake, so the assets are queued before any poll in Update looks for the
        /// CamSets FVRObject.
        /// </summary>
        private void LoadAssets() => OtherLoader.OtherLoader.RegisterDirectLoad(
            BasePath, "DalbeTia.DR_NewEngland_CameraSets", "", "", "dr_newengland_camerasets", "");

        /// <summary>
        /// Re-enabling starts with tracking off and forces a fresh button, matching the state that
        /// OnDisable leaves.
        /// </summary>
        void OnEnable()
        {
            requested = false;
            buttonDirty = true;
            nextCheck = 0f;
        }
        /// <summary>
        /// Wrist-menu click handler: it flips the request, marks the label for rebuild and clears
        /// nextCheck so the scene is polled on the next frame instead of up to half a second later.
        /// </summary>
        private void Toggle(object sender, ButtonClickEventArgs args) { requested = !requested; buttonDirty = true; nextCheck = 0f; }

        void Update()
        {
            // To show the current label, the old button is removed and a new one is added in its
            // place.
            if (buttonDirty)
            {
                if (button != null) WristMenuAPI.Buttons.Remove(button);
                button = new WristMenuButton(requested ? "Track cameras: ON" : "Track cameras: OFF", Toggle);
                WristMenuAPI.Buttons.Add(button);
                buttonDirty = false;
            }
            // With tracking off, RemoveSet runs every frame and returns at once when there is no
            // copy.
            if (!requested) { RemoveSet(); return; }
            // Polling uses unscaled time, so a time scale of zero does not stop it.
            if (Time.unscaledTime < nextCheck) return;
            nextCheck = Time.unscaledTime + .5f;

            Scene scene = default(Scene); bool found = false;
            // Every scene in the scene manager is scanned; the name match ignores case, and scenes
            // that are still loading are skipped.
            for (int index = 0; index < SceneManager.sceneCount; index++)
            {
                Scene loaded = SceneManager.GetSceneAt(index);
                if (loaded.isLoaded && string.Equals(loaded.name, "NewEngland", StringComparison.OrdinalIgnoreCase))
                { scene = loaded; found = true; break; }
            }
            // Leaving the scene destroys the copy but keeps requested, so the copy is spawned
            // again the next time NewEngland is loaded.
            if (!found) { RemoveSet(); return; }
            if (instance != null) return;

            GameObject created = null;
            try
            {
                FVRObject item;
                if (IM.OD == null || !IM.OD.TryGetValue("CamSets", out item) || item == null)
                {
                    // The scene can be ready before OtherLoader has finished importing this mod's
                    // FVRObject, so keep polling.
                    if (Time.unscaledTime >= nextWarning)
                    {
                        Logger.LogWarning("Waiting for FVRObject ItemID CamSets to be registered.");
                        nextWarning = Time.unscaledTime + 10f;
                    }
                    return;
                }
                // A registered item whose prefab is not loaded yet is also treated as not ready
                // and polled again.
                GameObject source = item.GetGameObject();
                if (source == null)
                {
                    if (Time.unscaledTime >= nextWarning)
                    {
                        Logger.LogWarning("Waiting for CamSets FVRObject prefab.");
                        nextWarning = Time.unscaledTime + 10f;
                    }
                    return;
                }
                // A prefab without the controller is a hard error; the catch below turns tracking
                // off instead of retrying every half second.
                if (source.GetComponent<EvvoRo.CamSetsController>() == null)
                    throw new InvalidOperationException("CamSets FVRObject must reference the CamSets prefab with CamSetsController.");

                // Copied from the prefab made inactive for the moment, so that the copy does not
                // wake at once in the active scene.
                bool sourceActive = source.activeSelf;
                source.SetActive(false);
                // The finally restores the prefab's own active state even if Instantiate throws.
                try { created = Instantiate(source); }
                finally { source.SetActive(sourceActive); }
                created.name = "CamSets";
                // The copy stays inactive until it sits in the target scene with a reset
                // transform, so CamSetsController's Awake and OnEnable first run in its final
                // place.
                created.SetActive(false);
                // Moving it into NewEngland ties its lifetime to that scene, so unloading the
                // scene destroys it too.
                SceneManager.MoveGameObjectToScene(created, scene);
                created.transform.position = Vector3.zero;
                created.transform.rotation = Quaternion.identity;
                created.transform.localScale = Vector3.one;
                instance = created.GetComponent<EvvoRo.CamSetsController>();
                created.SetActive(true);
                Logger.LogInfo("CamSets enabled in NewEngland: usa2/route_3, 46 shots, X mirrored.");
            }
            catch (Exception exception)
            {
                // On any failure the partial copy is destroyed and tracking is switched off with a
                // relabelled button, so the error is logged once instead of on every poll.
                if (created != null) Destroy(created);
                instance = null;
                requested = false;
                buttonDirty = true;
                Logger.LogError("Could not create CamSets: " + exception);
            }
        }

        /// <summary>
        /// Disabling the controller first runs its OnDisable at once, which restores the spectator
        /// settings, before the deferred Destroy takes effect.
        /// </summary>
        private void RemoveSet()
        {
            if (instance == null) return;
            instance.enabled = false;
            instance.gameObject.SetActive(false);
            Destroy(instance.gameObject);
            instance = null;
        }

        /// <summary>
        /// Turns tracking off, destroys the copy and takes the button off the wrist menu;
        /// buttonDirty lets the next Update add the button back after re-enabling.
        /// </summary>
        void OnDisable()
        {
            requested = false;
            RemoveSet();
            if (button != null) { WristMenuAPI.Buttons.Remove(button); button = null; }
            buttonDirty = true;
        }
    }
}
