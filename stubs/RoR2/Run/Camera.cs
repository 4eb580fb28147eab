// Stand-in for the game's camera rig (RoR2): CameraRigController following its target or an override ICameraStateProvider, CameraState, NonSolidToCamera.
using System.Collections.Generic;
using System.Collections.ObjectModel;
using UnityEngine;

namespace RoR2
{
    public struct CameraState
    {
        public Vector3 position;
        public Quaternion rotation;
        public float fov;

        public static CameraState Lerp(ref CameraState a, ref CameraState b, float t) => new CameraState
        {
            position = Vector3.Lerp(a.position, b.position, t),
            rotation = Quaternion.Slerp(a.rotation, b.rotation, t),
            fov = Mathf.Lerp(a.fov, b.fov, t)
        };
    }

    public interface ICameraStateProvider
    {
        void GetCameraState(CameraRigController cameraRigController, ref CameraState cameraState);
        bool IsUserLookAllowed(CameraRigController cameraRigController);
        bool IsUserControlAllowed(CameraRigController cameraRigController);
        bool IsHudAllowed(CameraRigController cameraRigController);
    }

    public class CameraRigController : MonoBehaviour
    {
        static readonly List<CameraRigController> instancesList = new List<CameraRigController>();
        public static readonly ReadOnlyCollection<CameraRigController> readOnlyInstancesList = instancesList.AsReadOnly();

        public Camera sceneCam;
        public GameObject target;
        public NetworkUser viewer;
        public bool enableFading = true;
        public float baseFov = 60f;
        public CameraState currentCameraState;
        CameraState lerpCameraState;
        ICameraStateProvider overrideCam;
        float overrideBlend, overrideTime;

        public LocalUser localUserViewer => viewer ? viewer.localUser : null;
        public CharacterBody targetBody => target ? target.GetComponent<CharacterBody>() : null;
        public bool hasOverride => overrideCam != null && !(overrideCam is Object o && !o);

        void OnEnable() { if (!instancesList.Contains(this)) instancesList.Add(this); }
        void OnDisable() => instancesList.Remove(this);

        // Hands the camera to a provider (null gives it back), blending from the current state over blendTime seconds.
        public void SetOverrideCam(ICameraStateProvider provider, float blendTime = 0.5f)
        {
            if (provider == overrideCam) return;
            lerpCameraState = currentCameraState;
            overrideCam = provider;
            overrideBlend = blendTime;
            overrideTime = 0f;
        }

        public bool IsOverrideCam(ICameraStateProvider provider) => provider != null && overrideCam == provider;

        void LateUpdate()
        {
            var desired = currentCameraState;
            desired.fov = baseFov;
            if (hasOverride) overrideCam.GetCameraState(this, ref desired);
            else
            {
                overrideCam = null;
                var body = targetBody;
                Vector3 focus = body ? body.corePosition : target ? target.transform.position : currentCameraState.position;
                Vector3 forward = body && body.inputBank ? body.inputBank.aimDirection : target ? target.transform.forward : Vector3.forward;
                desired.rotation = Quaternion.LookRotation(forward);
                // The game places the camera from the target's camera parameters and pulls it in
                // against walls; this stub keeps it 8 units behind and 1.5 above the focus along
                // the aim direction, with no collision test.
                desired.position = focus - forward * 8f + Vector3.up * 1.5f;
            }
            overrideTime += Time.deltaTime;
            float t = overrideBlend > 0f ? Mathf.Clamp01(overrideTime / overrideBlend) : 1f;
            currentCameraState = t < 1f ? CameraState.Lerp(ref lerpCameraState, ref desired, t) : desired;
            if (sceneCam)
            {
                sceneCam.transform.SetPositionAndRotation(currentCameraState.position, currentCameraState.rotation);
                sceneCam.fieldOfView = currentCameraState.fov;
            }
        }
    }
}

namespace RoR2
{
    // Marks a collider the camera may pass through.
    public class NonSolidToCamera : MonoBehaviour { }
}
