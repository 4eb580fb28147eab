// Stand-in for RoR2's EffectManager, EffectData, DestroyOnTimer, Util, SetStateOnHurt and BullseyeSearch (the game): effects spawned as objects, small helpers.
using System;
using System.Collections.Generic;
using System.Linq;
using EntityStates;
using UnityEngine;
using UnityEngine.Networking;

namespace RoR2
{
    public class EffectData
    {
        public Vector3 origin, start;
        public Quaternion rotation = Quaternion.identity;
        public float scale = 1f;
        public Color32 color = new Color32(255, 255, 255, 255);
        public GameObject rootObject;
        public bool genericBool;
    }

    // Destroys its object once duration has passed.
    public class DestroyOnTimer : MonoBehaviour
    {
        public float duration;
        float age;

        void FixedUpdate()
        {
            age += Time.fixedDeltaTime;
            if (age >= duration) Destroy(gameObject);
        }
    }

    public static class EffectManager
    {
        // A copy of the prefab at the data's origin and rotation; transmit would also send it to clients.
        public static void SpawnEffect(GameObject effectPrefab, EffectData effectData, bool transmit)
        {
            if (!effectPrefab || effectData == null) return;
            // The transmit flag is ignored, so the copy is only ever made locally. The game also
            // sends the effect to clients when transmit is set.
            var go = UnityEngine.Object.Instantiate(effectPrefab, effectData.origin, effectData.rotation);
            go.transform.localScale = effectPrefab.transform.localScale * effectData.scale;
        }
    }

    public static class Util
    {
        public static uint PlaySound(string soundString, GameObject gameObject)
            => string.IsNullOrEmpty(soundString) || !gameObject ? 0u : AkSoundEngine.PostEvent(soundString, gameObject);

        public static GameObject FindNetworkObject(NetworkInstanceId networkInstanceId)
            => NetworkServer.active ? NetworkServer.FindLocalObject(networkInstanceId) : ClientScene.FindLocalObject(networkInstanceId);

        public static Quaternion QuaternionSafeLookRotation(Vector3 forward)
            => forward.sqrMagnitude > Mathf.Epsilon ? Quaternion.LookRotation(forward) : Quaternion.identity;

        public static string RGBToHex(Color32 rgb) => $"{rgb.r:X2}{rgb.g:X2}{rgb.b:X2}";
    }

    public class SetStateOnHurt : MonoBehaviour
    {
        public EntityStateMachine targetStateMachine;
        public bool canBeStunned = true;

        // Puts the object's body machine into a stun for the duration, if it can be stunned.
        public static void SetStunOnObject(GameObject target, float duration)
        {
            var hurt = target ? target.GetComponent<SetStateOnHurt>() : null;
            if (hurt) hurt.SetStun(duration);
        }

        public void SetStun(float duration)
        {
            var machine = targetStateMachine ? targetStateMachine : EntityStateMachine.FindByCustomName(gameObject, "Body");
            if (!canBeStunned || !machine) return;
            machine.SetInterruptState(new StunState { stunDuration = duration }, InterruptPriority.Stun);
        }
    }

    // Finds the hurt boxes of living bodies on the filtered teams within range and angle of the origin.
    public class BullseyeSearch
    {
        public enum SortMode { None, Distance, Angle, DistanceAndAngle }

        public TeamMask teamMaskFilter = TeamMask.all;
        public bool filterByLoS = true;
        public Vector3 searchOrigin, searchDirection;
        public SortMode sortMode = SortMode.Distance;
        public float minDistanceFilter, maxDistanceFilter = float.PositiveInfinity, minAngleFilter, maxAngleFilter = 180f;
        public GameObject viewer;
        List<HurtBox> candidates = new List<HurtBox>();

        public void RefreshCandidates()
        {
            var found = new List<(HurtBox box, float distance, float angle)>();
            foreach (var body in CharacterBody.readOnlyInstancesList)
            {
                if (!body || (viewer && body.gameObject == viewer)) continue;
                var health = body.healthComponent;
                if (!health || !health.alive) continue;
                var team = body.teamComponent ? body.teamComponent.teamIndex : TeamIndex.None;
                if (team != TeamIndex.None && !teamMaskFilter.HasTeam(team)) continue;
                var box = body.mainHurtBox ? body.mainHurtBox : body.GetComponentInChildren<HurtBox>();
                if (!box) continue;
                var to = box.transform.position - searchOrigin;
                float distance = to.magnitude;
                float angle = searchDirection == Vector3.zero || to == Vector3.zero ? 0f : Vector3.Angle(searchDirection, to);
                if (distance < minDistanceFilter || distance > maxDistanceFilter || angle < minAngleFilter || angle > maxAngleFilter) continue;
                if (filterByLoS && Physics.Linecast(searchOrigin, box.transform.position, LayerIndex.world.mask, QueryTriggerInteraction.Ignore)) continue;
                found.Add((box, distance, angle));
            }
            IEnumerable<(HurtBox box, float distance, float angle)> sorted = found;
            if (sortMode == SortMode.Distance) sorted = found.OrderBy(f => f.distance);
            else if (sortMode == SortMode.Angle) sorted = found.OrderBy(f => f.angle);
            else if (sortMode == SortMode.DistanceAndAngle) sorted = found.OrderBy(f => f.distance * f.angle);
            candidates = sorted.Select(f => f.box).ToList();
        }

        public IEnumerable<HurtBox> GetResults() => candidates;
    }
}
