/*
 * Smooths download speed in bytes per second over the last eight samples, taken at least 0.3
 * seconds of unscaled time apart.
 */
using UnityEngine;

namespace pure.net
{
    public class DownloadSpeed
    {
        const int CACHE_SIZE = 8;
        const float INTERVAL = 0.3f;

        readonly float[] _speeds = new float[CACHE_SIZE];
        float _prevtime = -1f;
        float _prevLoaded;
        int _currentIndex;

        public float speed { get; private set; }

        public void Update(float byteLoaded, float byteTotal)
        {
            float now = Time.unscaledTime;
            // On the first call the previous time is placed just over one interval back, so a
            // sample is taken immediately.
            if (_prevtime < 0f)
                _prevtime = now - INTERVAL - 1e-05f;
            if (now - _prevtime >= INTERVAL)
            {
                // A drop in byteLoaded counts as 0. Example: 600 more bytes after 0.3 s gives 2000
                // bytes per second.
                float current = Mathf.Max(byteLoaded - _prevLoaded, 0f) / (now - _prevtime);
                _speeds[_currentIndex % CACHE_SIZE] = current;
                _currentIndex++;
                _prevLoaded = byteLoaded;
                _prevtime = now;
            }
            float sum = 0f;
            for (int i = 0; i < CACHE_SIZE; ++i)
                sum += _speeds[i];
            // Empty slots count in the average, so a single sample of 2000 shows as 250 until all
            // eight slots fill.
            speed = sum / CACHE_SIZE;
        }

        public void Clear()
        {
            _prevtime = -1f;
            _prevLoaded = 0f;
            speed = 0f;
            for (int i = 0; i < CACHE_SIZE; ++i)
                _speeds[i] = 0f;
        }
    }
}
