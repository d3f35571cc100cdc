/*
 * Groups the tuning values for an engine and a skid audio source, with rpm ranges paired to pitch
 * and volume ranges and lerp speeds. It is serializable so Unity shows it in the Inspector, and
 * Space(5f) puts a 5-pixel gap between groups.
 */
using System;
using UnityEngine;

namespace 꿼
{
    [Serializable]
    public class CarAudioSettings
    {
        public AudioSource engineSource;
        public AudioSource skidSource;

        [Space(5f)]
        public float minRpm = 600f;
        public float minPitch = 0.25f;
        public float minVolume = 0.4f;

        [Space(5f)]
        public float maxRpm = 6000f;
        public float maxPitch = 1.5f;
        public float maxVolume = 0.6f;

        [Space(5f)]
        public float skidThreshold = 500f;
        public float skidVolume = 0.4f;

        [Space(5f)]
        public float pitchLerpSpeed = 5f;
        public float volumeLerpSpeed = 6f;
        public float topSpeed = 48f;
        public float shiftSpeed = 16f;
    }
}
