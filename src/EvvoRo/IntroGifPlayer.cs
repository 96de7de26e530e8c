/*
 * Maps elapsed unscaled time onto frameDurations, scaled so that the whole sequence lasts
 * playbackDuration, and shows the matching cell of an atlas grid on a RawImage. Awake builds
 * cumulative frame end times, OnEnable restarts at frame 0, and Update only moves forward, holding
 * the last frame once it is reached.
 */
using UnityEngine;
using UnityEngine.UI;

namespace EvvoRo
{
    // Plays an animation stored as frame atlases on a RawImage.
    public sealed class IntroGifPlayer : MonoBehaviour
    {
        public RawImage target;
        public Texture2D[] atlases;
        public int columns = 4;
        public int rows = 4;
        public int frameWidth = 480;
        public int frameHeight = 270;
        public int padding = 2;
        public float playbackDuration = 9.20f;
        public float[] frameDurations;

        /// <summary>
        /// Cumulative end time of each frame in source seconds; for example, durations 0.1 and 0.2
        /// give 0.1 and 0.3.
        /// </summary>
        float[] frameEnds;
        float sourceDuration;
        float startedAt;
        int frame;
        int shownFrame = -1;

        void Awake()
        {
            if (target == null) target = GetComponent<RawImage>();
            if (frameDurations == null || frameDurations.Length == 0) return;
            frameEnds = new float[frameDurations.Length];
            for (int index = 0; index < frameEnds.Length; index++)
            {
                sourceDuration += Mathf.Max(.01f, frameDurations[index]);
                frameEnds[index] = sourceDuration;
            }
        }

        void OnEnable()
        {
            startedAt = Time.unscaledTime;
            frame = 0;
            shownFrame = -1;
            ShowFrame(0);
        }

        void Update()
        {
            if (frameEnds == null || sourceDuration <= 0f) return;
            // Source time is scaled so that the summed durations fit playbackDuration.
            float sourceTime = (Time.unscaledTime - startedAt) * sourceDuration / Mathf.Max(.01f, playbackDuration);
            while (frame < frameEnds.Length - 1 && sourceTime >= frameEnds[frame]) frame++;
            ShowFrame(frame);
        }

        void ShowFrame(int index)
        {
            // Nothing is reassigned while the frame is unchanged.
            if (target == null || atlases == null || columns <= 0 || rows <= 0 || index == shownFrame) return;
            int perAtlas = columns * rows;
            // Frames fill each atlas row by row, columns × rows per atlas; frames beyond the
            // supplied atlases are not shown.
            int atlas = index / perAtlas;
            int cell = index % perAtlas;
            if (atlas >= atlases.Length || atlases[atlas] == null) return;
            Texture2D texture = atlases[atlas];
            // Each cell spans the frame size plus padding on both sides, and V is flipped because
            // UV origin is at the bottom while rows count from the top; for example, cell 5 of a
            // 4-column grid is at x = 486, y = 276.
            float x = cell % columns * (frameWidth + 2 * padding) + padding;
            float y = cell / columns * (frameHeight + 2 * padding) + padding;
            target.texture = texture;
            target.uvRect = new Rect(x / texture.width, 1f - (y + frameHeight) / texture.height,
                frameWidth / (float)texture.width, frameHeight / (float)texture.height);
            shownFrame = index;
        }
    }
}
