/*
 * Drives a spectator camera along a prebuilt route. Each LateUpdate projects the player's head, or
 * targetOverride, onto the routePoints polyline to get progressDistance, picks the CamSetShot
 * whose startDistance has been reached, and places camcorderMount at that shot's point or along
 * its flight samples, aimed at the player. Activate spawns a camcorder under the mount, saves the
 * current spectator settings through reflection and switches them to spawned-object mode;
 * OnDisable puts them back if nothing else has changed them. Route and flight data are in this
 * object's local space, and the field of view is derived from distance so that a fixed height
 * stays framed.
 */
using System;
using System.Reflection;
using FistVR;
using UnityEngine;

namespace EvvoRo
{
    /// <summary>
    /// Data for one camera position: point is the fixed spot, and flightSamples, when it has two or
    /// more entries, is a local-space path that the camera follows instead.
    /// </summary>
    [Serializable]
    public class CamSetShot
    {
        public string sourceName;
        public Transform point;
        /// <summary>
        /// Route distance at which this shot takes over; SelectShot stops at the first start that
        /// has not been reached, so shots must be sorted by this value in ascending order.
        /// </summary>
        public float startDistance;

        /// <summary>
        /// Used only when distanceFraming is off, and then clamped to 1–179 degrees.
        /// </summary>
        public float fieldOfView = 40f;
        public Vector3[] flightSamples;
        /// <summary>
        /// Upper bound of flightTravel; when flightSpeedRelative is set, it also turns travel into
        /// 0–1 path progress.
        /// </summary>
        public float flightLength;
        /// <summary>
        /// Seconds needed to cross the flight path when flightSpeedRelative is false.
        /// </summary>
        public float flightDuration = 13.333333f;
        /// <summary>
        /// Meters of flight travel per meter of player route progress; moving backward along the
        /// route moves the camera back along the path.
        /// </summary>
        public float flightSpeedRatio = 0.7f;
        public bool flightSpeedRelative;
    }

    /// <summary>
    /// The late execution order lets LateUpdate place the camera after scripts with lower order
    /// have moved the player this frame.
    /// </summary>
    [DefaultExecutionOrder(12000)]
    public class CamSetsController : MonoBehaviour
    {
        public Transform camcorderMount;
        public GameObject camcorderPrefab;
        public Transform targetOverride;
        /// <summary>
        /// Route polyline in local space; routeDistances must have the same length and give the
        /// distance along the route at each point, or LateUpdate does nothing.
        /// </summary>
        public Vector3[] routePoints;
        public float[] routeDistances;
        public CamSetShot[] shots;

        /// <summary>
        /// Outputs updated each tracked frame: distance along the route, distance from the route in
        /// meters, camera-to-player distance and the applied FOV.
        /// </summary>
        public float progressDistance;
        public float routeOffsetMeters;
        public float cameraDistanceMeters;
        public float currentFieldOfView;

        private Camcorder camcorder;
        private FVRSceneSettings scene;
        /// <summary>
        /// The settings object, found by reflection, whose mode, FOV and smoothing fields are
        /// written; it is bound in BindCameraSettings.
        /// </summary>
        private object controls;
        /// <summary>
        /// Values saved in Activate so that OnDisable can restore the player's spectator settings.
        /// </summary>
        private object previousMode;
        private object spawnedMode;
        private FieldInfo modeField;
        private FieldInfo fovField;
        private FieldInfo linearField;
        private FieldInfo angularField;
        private Transform previousPoint;
        private float previousFov;
        private float previousLinear;
        private float previousAngular;
        /// <summary>
        /// Unscaled time of the next Activate attempt; activation is tried at most once per second.
        /// </summary>
        private float nextAttempt;
        private bool activated;
        /// <summary>
        /// Shared by both activation warnings, so after the first one neither is logged again until
        /// OnEnable.
        /// </summary>
        private bool warned;
        /// <summary>
        /// Game time at which the current shot began, used by timed flights; it is reset on a jump
        /// or a shot change.
        /// </summary>
        private float shotStarted;
        /// <summary>
        /// Distance covered along the current flight path, driven by route progress.
        /// </summary>
        private float flightTravel;
        private float lastProgress;
        /// <summary>
        /// Target position from the previous frame in local space; a move of more than 50 m from it
        /// forces a full route search.
        /// </summary>
        private Vector3 lastTarget;
        private bool hasLastTarget;

        public string camcorderItemID = "Camcorder";
        public bool forceWorldOrigin = true;
        /// <summary>
        /// Meters the player must fall back below a shot's start before SelectShot returns to the
        /// previous shot.
        /// </summary>
        public float switchHysteresis = 3f;
        /// <summary>
        /// Index into shots; it is -1 until the first SelectShot after Activate.
        /// </summary>
        public int activeShot = -1;

        public bool distanceFraming = true;
        /// <summary>
        /// Height in meters that the distance-based FOV keeps in the vertical view.
        /// </summary>
        public float framingHeight = 8f;
        public float minimumTrackingFov = 2f;
        public float maximumTrackingFov = 75f;
        /// <summary>
        /// Rate of the exponential easing toward the requested FOV; higher values zoom faster.
        /// </summary>
        public float zoomResponse = 4f;
        private float nextFramingDiagnostic;
        /// <summary>
        /// False until the first framed frame, so the first FOV is applied without easing.
        /// </summary>
        private bool hasFraming;

        /// <summary>
        /// Index into routeDistances of the start gate; CrossedIntroMarker clamps it to the array's
        /// range.
        /// </summary>
        public int raceStartGate = 5;
        public string introItemID = "Intro";
        public float introAfterStartMeters = 50f;
        /// <summary>
        /// Seconds of unscaled time before the spawned intro is removed.
        /// </summary>
        public float introLifetime = 9.2f;
        private GameObject introInstance;
        private float introExpiresAt;
        /// <summary>
        /// Best route segment found last frame; -1 means there is none yet, which forces a full
        /// search.
        /// </summary>
        private int segment = -1;
        private float introPreviousProgress;
        private bool introHasProgress;
        private bool introArmed;

        /// <summary>
        /// Reads a public field by name; a null owner or a missing field gives null instead of
        /// throwing, so reads can be nested.
        /// </summary>
        private static object ReadField(object owner, string name)
        {
            if (owner == null) return null;
            FieldInfo field = owner.GetType().GetField(name);
            return field == null ? null : field.GetValue(owner);
        }

        /// <summary>
        /// Finds the spectator settings object inside options and caches the four field handles for
        /// it; it returns false unless all four exist, and parses the spawned-object value from the
        /// mode field's enum type.
        /// </summary>
        private bool BindCameraSettings(object options)
        {
            object spectatorSettings = ReadField(ReadField(options, "SpectatorCamera"), "CurrentSettings");
            bool usesSpectatorSettings = spectatorSettings != null;
            // Different game versions expose either SpectatorCamera.CurrentSettings or ControlOptions.
            // Bind whichever exists.
            controls = usesSpectatorSettings ? spectatorSettings : ReadField(options, "ControlOptions");
            if (controls == null) return false;
            Type type = controls.GetType();
            modeField = type.GetField(usesSpectatorSettings ? "CameraMode" : "CamMode");
            fovField = type.GetField(usesSpectatorSettings ? "CameraFov" : "CamFOV");
            linearField = type.GetField(usesSpectatorSettings ? "CameraSmoothingLinear" : "CamSmoothingLinear");
            angularField = type.GetField(usesSpectatorSettings ? "CameraSmoothingAngular" : "CamSmoothingRotational");
            if (modeField == null || fovField == null || linearField == null || angularField == null) return false;
            spawnedMode = Enum.Parse(modeField.FieldType, "SpawnedObject");
            return true;
        }

        private bool IsSpawnedMode()
        {
            // Compares the boxed enum values, so this is true only while the camera mode holds the
            // spawned-object value.
            return Equals(modeField.GetValue(controls), spawnedMode);
        }

        void Awake()
        {
            // Pins the controller to the world origin, so local route data lines up with world
            // coordinates.
            if (forceWorldOrigin)
            {
                transform.position = Vector3.zero;
                transform.rotation = Quaternion.identity;
                transform.localScale = Vector3.one;
            }
        }

        void OnEnable()
        {
            // Resets tracking and intro state, so a re-enabled controller searches the whole route
            // and retries activation at once; OnDisable clears activated.
            nextAttempt = 0f;
            warned = false;
            segment = -1;
            hasLastTarget = false;
            introHasProgress = false;
            introArmed = false;
            hasFraming = false;
            nextFramingDiagnostic = 0f;
        }

        void LateUpdate()
        {
            // The intro timeout is checked first so that the intro expires even on frames where
            // the checks below return early.
            if (introInstance != null && Time.unscaledTime >= introExpiresAt) RemoveIntro();
            Transform target = targetOverride;
            if (target == null && GM.CurrentMovementManager != null) target = GM.CurrentMovementManager.Head;
            // Without a target, shots, or a route of at least two points with matching distances,
            // nothing is updated.
            if (target == null || shots == null || shots.Length == 0 ||
                routePoints == null || routePoints.Length < 2 ||
                routeDistances == null || routeDistances.Length != routePoints.Length) return;

            // Works in this object's local space, the space of routePoints and flightSamples.
            Vector3 local = transform.InverseTransformPoint(target.position);
            // Route progress and the intro are updated before activation, so the intro marker is
            // tracked even while the camcorder is not ready.
            bool repositioned = UpdateRouteProgress(local);
            UpdateIntro(repositioned);

            if (!activated)
            {
                if (Time.unscaledTime < nextAttempt) return;
                nextAttempt = Time.unscaledTime + 1f;
                if (!Activate()) return;
            }

            // Stops moving the camera whenever something else has changed the scene's camera point
            // or mode; those changes are not overwritten.
            if (scene == null || camcorder == null || scene.GetCamObjectPoint() != camcorder.CamPoint ||
                !IsSpawnedMode()) return;

            int previousShot = activeShot;
            SelectShot(repositioned);
            CamSetShot shot = shots[activeShot];
            if (shot.point == null) return;
            // A jump or a new shot restarts the flight: timed flights count from now, and travel
            // starts from zero.
            if (repositioned || previousShot != activeShot)
            {
                shotStarted = Time.time;
                flightTravel = 0f;
                lastProgress = progressDistance;
            }

            // Fixed shots use point; with a flight path, this position is overwritten below.
            camcorderMount.position = shot.point.position;
            if (shot.flightSamples != null && shot.flightSamples.Length > 1)
            {
                // Travel grows by route progress times flightSpeedRatio and is clamped to the path
                // length; for example, 10 m of progress at ratio 0.7 adds 7 m.
                flightTravel = Mathf.Clamp(flightTravel + (progressDistance - lastProgress) * shot.flightSpeedRatio, 0f, shot.flightLength);
                float progress = shot.flightSpeedRelative
                    ? flightTravel / Mathf.Max(.01f, shot.flightLength)
                    : (Time.time - shotStarted) / Mathf.Max(.01f, shot.flightDuration);
                // Maps 0–1 progress onto sample indices: with 5 samples and progress 0.6, sample
                // is 2.4, so the mount sits 40% of the way from sample 2 to sample 3, and the Min
                // keeps progress 1 on the last segment with t = 1.
                float sample = Mathf.Clamp01(progress) * (shot.flightSamples.Length - 1);
                int firstSample = Mathf.Min((int)sample, shot.flightSamples.Length - 2);
                camcorderMount.position = transform.TransformPoint(Vector3.Lerp(
                    shot.flightSamples[firstSample], shot.flightSamples[firstSample + 1], sample - firstSample));
            }
            lastProgress = progressDistance;
            Vector3 toTarget = target.position - camcorderMount.position;
            // Aiming is skipped when the camera is within about 3 cm of the target, where the
            // direction is not usable.
            if (toTarget.sqrMagnitude > .001f)
                camcorderMount.rotation = Quaternion.LookRotation(toTarget, Vector3.up);

            cameraDistanceMeters = toTarget.magnitude;
            float requestedFov = CalculateFramingFov(shot.fieldOfView, cameraDistanceMeters);
            // Snaps to the new FOV on the first frame, on a jump or on a shot change; otherwise it
            // eases by a frame-rate independent factor, for example zoomResponse 4 at 90 fps
            // closes about 4.3% of the gap per frame.
            if (!hasFraming || repositioned || previousShot != activeShot)
                currentFieldOfView = requestedFov;
            else
                currentFieldOfView = Mathf.Lerp(currentFieldOfView, requestedFov,
                    1f - Mathf.Exp(-Mathf.Max(.01f, zoomResponse) * Time.unscaledDeltaTime));
            hasFraming = true;
            // Writes the FOV into the spectator settings as well as onto the camera below.
            fovField.SetValue(controls, currentFieldOfView);
            // Framing state is logged every 10 seconds, as a warning when the player is more than
            // 40 m from the route.
            if (Time.unscaledTime >= nextFramingDiagnostic)
            {
                nextFramingDiagnostic = Time.unscaledTime + 10f;
                string message = "[CamSets framing] source=usa2/route_3 mirrorX=true shot=" + shot.sourceName +
                    " progress=" + progressDistance.ToString("F1") +
                    " routeOffset=" + routeOffsetMeters.ToString("F1") +
                    " cameraDistance=" + cameraDistanceMeters.ToString("F1") +
                    " fov=" + currentFieldOfView.ToString("F1") +
                    " player=" + target.position + " camera=" + camcorderMount.position;
                if (routeOffsetMeters > 40f)
                    Debug.LogWarning(message + " (player is far from the route_3 reference line)", this);
                else
                    Debug.Log(message, this);
            }

            // The camcorder's pose and the FOV are also copied straight onto the spectator camera.
            Camera spectator = scene.SpectatorCamera;
            if (spectator != null)
            {
                spectator.transform.position = camcorder.CamPoint.position;
                spectator.transform.rotation = camcorder.CamPoint.rotation;
                spectator.fieldOfView = currentFieldOfView;
            }
        }

        /// <summary>
        /// Returns the vertical FOV that fits framingHeight at the given distance, clamped to the
        /// tracking range; for example, 8 m at 20 m gives 2·atan(4/20) ≈ 22.6°, while at 2 m it
        /// gives 126.9°, which is clamped to 75°.
        /// </summary>
        private float CalculateFramingFov(float sourceFov, float distance)
        {
            float sourceValue = Mathf.Clamp(sourceFov, 1f, 179f);
            if (!distanceFraming) return sourceValue;

            float maxValue = Mathf.Clamp(maximumTrackingFov, 1f, 179f);
            // The minimum is clamped below the maximum, so reversed settings cannot make an empty
            // range.
            float minValue = Mathf.Clamp(minimumTrackingFov, 1f, maxValue);
            float safeHeight = Mathf.Max(1f, framingHeight);
            float safeDistance = Mathf.Max(.1f, distance);
            float centeredVerticalFov = 2f * Mathf.Atan2(safeHeight * .5f, safeDistance) * Mathf.Rad2Deg;
            return Mathf.Clamp(centeredVerticalFov, minValue, maxValue);
        }

        /// <summary>
        /// Projects the target onto the route, normally searching only 15 segments on either side
        /// of the last one, and returns true for a jump: the first call, a move of more than 50 m
        /// since the last frame, or a segment change of more than 15.
        /// </summary>
        private bool UpdateRouteProgress(Vector3 local)
        {
            int old = segment;
            bool reposition = segment < 0 || !hasLastTarget || (local - lastTarget).sqrMagnitude > 2500f;
            int best;
            float bestDistance;
            if (reposition) Project(local, 0, routePoints.Length - 2, out best, out bestDistance);
            else
            {
                int first = Mathf.Max(0, segment - 15);
                int last = Mathf.Min(routePoints.Length - 2, segment + 15);
                Project(local, first, last, out best, out bestDistance);
                // The windowed result is rejected when it is more than 40 m from the route (1600
                // is 40 squared), or when it lands on a window edge that is not the end of the
                // route, since the nearest segment may lie outside the window.
                if (bestDistance > 1600f || (best == first && first > 0) || (best == last && last < routePoints.Length - 2))
                    Project(local, 0, routePoints.Length - 2, out best, out bestDistance);
            }
            if (old >= 0 && Mathf.Abs(best - old) > 15) reposition = true;
            // Project gives a squared distance; the square root turns it into meters.
            routeOffsetMeters = Mathf.Sqrt(bestDistance);
            segment = best;
            lastTarget = local;
            hasLastTarget = true;
            return reposition;
        }

        /// <summary>
        /// Picks the last shot whose start has been reached, with shot 0 as the default, and
        /// applies hysteresis only to stepping back by one shot; with starts 0, 100 and 200 and
        /// hysteresis 3, shot 2 stays active when falling to 199 until progress drops below 197.
        /// </summary>
        private void SelectShot(bool repositioned)
        {
            int desired = 0;
            for (int index = 1; index < shots.Length; index++)
            {
                if (progressDistance >= shots[index].startDistance) desired = index;
                else break;
            }

            // Jumps, invalid indices and changes of more than one shot switch at once.
            if (repositioned || activeShot < 0 || activeShot >= shots.Length || Mathf.Abs(desired - activeShot) > 1)
            {
                activeShot = desired;
            }
            else if (desired > activeShot)
            {
                activeShot = desired;
            }
            else if (desired < activeShot &&
                progressDistance < shots[activeShot].startDistance - Mathf.Max(0f, switchHysteresis))
            {
                activeShot = desired;
            }
            // One-shot hysteresis prevents same-spot point flashing at a shot boundary.
        }

        /// <summary>
        /// Finds the segment in first..last that is closest to position, clamping the projection to
        /// the segment, and sets progressDistance by interpolating routeDistances at the closest
        /// point; distance is squared, and the 0.0001 floor guards zero-length segments.
        /// </summary>
        private void Project(Vector3 position, int first, int last, out int best, out float distance)
        {
            best = first;
            distance = float.MaxValue;
            for (int index = first; index <= last; index++)
            {
                Vector3 start = routePoints[index];
                Vector3 line = routePoints[index + 1] - start;
                float t = Mathf.Clamp01(Vector3.Dot(position - start, line) / Mathf.Max(.0001f, line.sqrMagnitude));
                float candidate = (position - (start + line * t)).sqrMagnitude;
                if (candidate < distance)
                {
                    distance = candidate;
                    best = index;
                    progressDistance = Mathf.Lerp(routeDistances[index], routeDistances[index + 1], t);
                }
            }
        }

        /// <summary>
        /// Spawns the camcorder once, binds the spectator settings, saves their old values and
        /// points them at its camera point; on false it is retried a second later.
        /// </summary>
        private bool Activate()
        {
            if (GM.CurrentSceneSettings == null || GM.Options == null || camcorderMount == null) return false;

            if (camcorder == null)
            {
                GameObject source = camcorderPrefab;
                if (source == null && IM.OD != null)
                {
                    FVRObject item;
                    if (IM.OD.TryGetValue(camcorderItemID, out item)) source = item.GetGameObject();
                    else
                    {
                        // Falls back to any entry whose key or display name is Camcorder, ignoring
                        // case.
                        foreach (var candidate in IM.OD)
                        {
                            if (string.Equals(candidate.Key, "Camcorder", StringComparison.OrdinalIgnoreCase) ||
                                string.Equals(candidate.Value.DisplayName, "Camcorder", StringComparison.OrdinalIgnoreCase))
                            {
                                source = candidate.Value.GetGameObject();
                                break;
                            }
                        }
                    }
                }
                if (source == null || source.GetComponentInChildren<Camcorder>(true) == null)
                {
                    if (!warned)
                    {
                        Debug.LogWarning("[CamSets] Waiting for native H3VR Camcorder. Check camcorderItemID or assign camcorderPrefab.", this);
                        warned = true;
                    }
                    return false;
                }
                GameObject instance = Instantiate(source);
                instance.name = "H3VR_Camcorder";
                // Passing false keeps the prefab's local values, so its transform is relative to
                // the mount.
                instance.transform.SetParent(camcorderMount, false);
                camcorder = instance.GetComponentInChildren<Camcorder>(true);
                if (camcorder.CamPoint == null)
                {
                    Destroy(instance);
                    camcorder = null;
                    return false;
                }
                // Visible prefab, but no unsupported behavior and no colliders while painted to view.
                foreach (Rigidbody body in instance.GetComponentsInChildren<Rigidbody>(true))
                {
                    body.isKinematic = true;
                    body.useGravity = false;
                }
                foreach (Collider collider in instance.GetComponentsInChildren<Collider>(true)) collider.enabled = false;
                // The camcorder component itself is disabled; only its CamPoint transform is used.
                camcorder.enabled = false;
                Transform visual = instance.transform;
                // Offsets the model inside the mount so that CamPoint falls on the mount's
                // position and orientation: the local rotation undoes CamPoint's rotation relative
                // to the root, and the position moves the scaled, rotated camera point back to the
                // mount's origin.
                Vector3 cameraPoint = visual.InverseTransformPoint(camcorder.CamPoint.position);
                Quaternion cameraRotation = Quaternion.Inverse(visual.rotation) * camcorder.CamPoint.rotation;
                visual.localRotation = Quaternion.Inverse(cameraRotation);
                visual.localPosition = -(visual.localRotation * Vector3.Scale(cameraPoint, visual.localScale));
                instance.SetActive(true);
            }

            scene = GM.CurrentSceneSettings;
            if (!BindCameraSettings(GM.Options))
            {
                if (!warned)
                {
                    Debug.LogWarning("[CamSets] Camera settings are not ready or unsupported.", this);
                    warned = true;
                }
                return false;
            }
            // Saves the current camera point, mode, FOV and smoothing before they are overwritten,
            // for OnDisable to restore.
            previousPoint = scene.GetCamObjectPoint();
            previousMode = modeField.GetValue(controls);
            previousFov = (float)fovField.GetValue(controls);
            previousLinear = (float)linearField.GetValue(controls);
            previousAngular = (float)angularField.GetValue(controls);
            modeField.SetValue(controls, spawnedMode);
            linearField.SetValue(controls, 0f);
            angularField.SetValue(controls, 0f);
            scene.SetCamObjectPoint(camcorder.CamPoint);
            activated = true;
            // Makes SelectShot choose afresh on the first tracked frame.
            activeShot = -1;
            return true;
        }

        /// <summary>
        /// Returns true on the frame that route progress first moves forward past the marker,
        /// introAfterStartMeters beyond the start gate, and never on a jump; for example, with
        /// start 500 and marker 550, going from 548 to 551 spawns once, and there is no second
        /// spawn until progress falls to 500 or less.
        /// </summary>
        private bool CrossedIntroMarker(bool repositioned)
        {
            float start = routeDistances[Mathf.Clamp(raceStartGate, 0, routeDistances.Length - 1)];
            float marker = start + Mathf.Max(0f, introAfterStartMeters);

            if (!introHasProgress)
            {
                // Initializing before the start, or anywhere after the marker, must not spawn the intro.
                introHasProgress = true;
                introPreviousProgress = progressDistance;
                introArmed = progressDistance < marker;
                return false;
            }

            // Moving backward before the start is allowed, but must re-arm the next forward crossing.
            if (progressDistance <= start) introArmed = true;
            bool crossed = introArmed && !repositioned &&
                introPreviousProgress < marker && progressDistance >= marker;
            if (progressDistance >= marker) introArmed = false;
            introPreviousProgress = progressDistance;
            return crossed;
        }

        /// <summary>
        /// On a marker crossing, spawns the intro prefab at the player's head, replacing any intro
        /// still showing; failures are logged and leave no instance.
        /// </summary>
        private void UpdateIntro(bool repositioned)
        {
            if (!CrossedIntroMarker(repositioned)) return;
            Transform head = GM.CurrentMovementManager == null ? null : GM.CurrentMovementManager.Head;
            if (head == null) return;
            try
            {
                FVRObject item;
                if (IM.OD == null || !IM.OD.TryGetValue(introItemID, out item) || item == null)
                {
                    Debug.LogWarning("[CamSets] Missing FVRObject ItemID: " + introItemID, this);
                    return;
                }
                GameObject prefab = item.GetGameObject();
                if (prefab == null)
                {
                    Debug.LogWarning("[CamSets] Intro FVRObject has no loaded prefab.", this);
                    return;
                }
                RemoveIntro();
                introInstance = Instantiate(prefab, head.position, head.rotation);
                introInstance.name = "Intro";
                // Keep the temporary display in the same native scene used for the first-person race view.
                UnityEngine.SceneManagement.SceneManager.MoveGameObjectToScene(introInstance, gameObject.scene);
                introInstance.SetActive(true);
                // The expiry is checked at the start of LateUpdate.
                introExpiresAt = Time.unscaledTime + Mathf.Max(0f, introLifetime);
            }
            catch (Exception ex)
            {
                RemoveIntro();
                Debug.LogError("[CamSets] Could not spawn Intro: " + ex, this);
            }
        }

        private void RemoveIntro()
        {
            if (introInstance == null) return;
            introInstance.SetActive(false);
            Destroy(introInstance);
            introInstance = null;
        }

        /// <summary>
        /// Restores the saved camera point only if it is still this camcorder's, and the saved
        /// mode, FOV and smoothing only if the mode is still spawned-object, so changes made
        /// meanwhile are kept.
        /// </summary>
        void OnDisable()
        {
            RemoveIntro();
            introHasProgress = false;
            introArmed = false;
            if (activated && scene != null && camcorder != null && scene.GetCamObjectPoint() == camcorder.CamPoint)
            {
                scene.SetCamObjectPoint(previousPoint);
                if (controls != null && IsSpawnedMode())
                {
                    modeField.SetValue(controls, previousMode);
                    fovField.SetValue(controls, previousFov);
                    linearField.SetValue(controls, previousLinear);
                    angularField.SetValue(controls, previousAngular);
                }
            }
            activated = false;
        }

        /// <summary>
        /// Draws shot points and flight paths in the editor, converting flight samples from local
        /// space as LateUpdate does.
        /// </summary>
        void OnDrawGizmosSelected()
        {
            if (shots == null) return;
            Gizmos.color = Color.cyan;
            foreach (CamSetShot shot in shots)
            {
                if (shot.point != null) Gizmos.DrawWireSphere(shot.point.position, 1f);
                if (shot.flightSamples == null) continue;
                for (int index = 1; index < shot.flightSamples.Length; index++)
                    Gizmos.DrawLine(transform.TransformPoint(shot.flightSamples[index - 1]), transform.TransformPoint(shot.flightSamples[index]));
            }
        }
    }
}
