/*
 * each frame sets its own _Fade through a property block, leaving the shared water material
 * unchanged, and at most every 2.6 seconds starts one ripple at the way's centre when any camera
 * is within 120 units.
 */
using RoR2;
using UnityEngine;

namespace DravaRio.FinalValley
{
    /// <summary>
    /// the ring round a lake a koi leaps from, breathing gently through its
    /// fade. a ripple from the centre every so often while a camera is near.
    /// </summary>
    internal class ValleyKoiMark : MonoBehaviour
    {
        static readonly int FadeId = Shader.PropertyToID("_Fade");
        const float Reach = 120f;
        const float RingEvery = 2.6f;
        public Vector3 middle;

        MeshRenderer ring;
        MaterialPropertyBlock block;
        float nextRing, phase;

        void Start()
        {
            ring = GetComponent<MeshRenderer>();
            block = new MaterialPropertyBlock();
            phase = Random.value * 6f;                    // several lakes shouldn't breathe together
            // the first ripple comes at a random moment within the first 2.6 seconds.
            nextRing = Time.time + Random.value * RingEvery;
        }

        void Update()
        {
            // the fade swings between 0.52 and 0.92, one breath about every 3.7 seconds.
            block.SetFloat(FadeId, 0.72f + 0.2f * Mathf.Sin(Time.time * 1.7f + phase));
            ring.SetPropertyBlock(block);

            if (Time.time < nextRing) return;
            nextRing = Time.time + RingEvery;
            foreach (CameraRigController rig in CameraRigController.readOnlyInstancesList)
                if (rig && rig.sceneCam && (rig.sceneCam.transform.position - middle).sqrMagnitude < Reach * Reach && ValleyRipples.instance)
                {
                    ValleyRipples.instance.Spawn(middle, 1.5f, 11f, 2.2f, 0.75f);
                    // returns at the first near camera, so several cameras still make one ripple.
                    return;
                }
        }
    }
}
