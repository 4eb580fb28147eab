/*
 * Runs a scripted camera for one body. It takes over the view of the camera rig that follows that
 * body and plays a list of timed shots, where each shot is an eye offset and a look offset from an
 * anchor point. Update keeps the clock and claims a rig once. After that the rig pulls each frame
 * through Stand into GetCameraState, which samples the shots by time, fits them to the world
 * geometry and keeps the eye out of walls. Release gives the rig back and destroys Stand.
 */
using System;
using System.Reflection;
using RoR2;
using UnityEngine;

namespace DravaRio {
  public class AllavoCamera {
    /// <summary>
    /// Release uses this field to overwrite the rig's blend start, and skips that write when the
    /// field isn't found.
    /// </summary>
    static readonly FieldInfo lerpCameraState = typeof(CameraRigController)
      .GetField("lerpCameraState", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance);

    GameObject body;
    Func<Anchor, Vector3> anchorPosition;
    Vector3 forward;
    Vector3 right;
    Shot[] shots;
    float time;
    const float groundProbe = 8f;
    CameraRigController rig;
    Stand stand;
    bool released;

    public AllavoCamera(GameObject body, Func<Anchor, Vector3> anchorPosition, Vector3 forward, Shot[] shots) {
      this.body = body;
      this.anchorPosition = anchorPosition;
      this.forward = Allavo.Level(forward, Vector3.forward);
      right = Vector3.Cross(Vector3.up, this.forward).normalized;
      // The array is cloned so the scaling below leaves the caller's array alone; a null array
      // becomes empty, so Update never claims a rig.
      this.shots = shots != null ? (Shot[])shots.Clone() : new Shot[0];
      for (int i = 0; i < this.shots.Length; i++)
        if (this.shots[i].anchor != Anchor.Target) {
          this.shots[i].eye *= 1.17f;
          this.shots[i].look *= 1.17f;
        }
    }

    public void Update(float time) {
      this.time = time;
      // At most one rig is ever claimed, and Sample needs at least one shot. Once a rig is claimed
      // or released, this only records the time.
      if (rig || released || shots.Length == 0) return;
      foreach (var candidate in CameraRigController.readOnlyInstancesList)
        if (candidate && candidate.target == body && !candidate.hasOverride && Own(candidate)) {
          rig = candidate;
          rig.enableFading = false;
          stand = Stand.Create(this, body);
          rig.SetOverrideCam(stand, 0);
          return;
        }
    }

    bool Own(CameraRigController candidate) {
      var current = candidate.viewer ? candidate.viewer.GetCurrentBody() : null;
      return current && current.gameObject == body;
    }

    public void Release(float blend) {
      released = true;
      if (rig) {
        rig.enableFading = true;
        if (stand && rig.IsOverrideCam(stand)) {
          var last = rig.currentCameraState;
          var settle = last;
          // The rig's state briefly faces the level forward while the override is cleared, so
          // SetOverrideCam reads that heading. The true last frame is then written back as both
          // the blend start and the current state.
          settle.rotation = Quaternion.LookRotation(forward);
          rig.currentCameraState = settle;
          rig.SetOverrideCam(null, blend);
          if (lerpCameraState != null) lerpCameraState.SetValue(rig, last);
          rig.currentCameraState = last;
        }
        rig = null;
      }
      if (stand) UnityEngine.Object.Destroy(stand.gameObject);
      stand = null;
    }

    void Place(Shot shot, out Vector3 eye, out Vector3 look) {
      eye = Place(shot.anchor, shot.eye);
      if (!shot.tilt) {
        look = Place(shot.anchor, shot.look);
        return;
      }
      // With tilt, the look point skips its own probe and instead rises by as much as the probe
      // lifted the eye; anchor here is the unprobed eye. For example, an eye at offset y 2 lifted
      // to 5 over a ledge 3 high moves the look point up by 3.
      var anchor = anchorPosition(shot.anchor) + right * shot.eye.x + forward * shot.eye.z + Vector3.up * shot.eye.y;
      look = anchorPosition(shot.anchor) + right * shot.look.x + forward * shot.look.z
        + Vector3.up * (shot.look.y + eye.y - anchor.y);
    }

    Vector3 Place(Anchor anchor, Vector3 offset) {
      var origin = anchorPosition(anchor) + right * offset.x + forward * offset.z;
      var eye = origin + Vector3.up * offset.y;
      // With a ceiling within groundProbe above the eye, the offset is kept as given.
      if (Physics.Raycast(eye, Vector3.up, groundProbe, LayerIndex.world.mask, QueryTriggerInteraction.Ignore))
        return eye;
      // Otherwise the ray is cast down from groundProbe above the eye to the origin height. Ground
      // above the origin lifts the eye to keep its offset over it: origin y 0, offset y 2 and a
      // ledge at 3 give eye y 5.
      if (Physics.Raycast(eye + Vector3.up * groundProbe, Vector3.down, out var hit, groundProbe + offset.y, LayerIndex.world.mask, QueryTriggerInteraction.Ignore) && hit.point.y > origin.y)
        eye.y = hit.point.y + offset.y;
      return eye;
    }

    void GetCameraState(ref CameraState cameraState) {
      Sample(time, out var eye, out var look, out float fov);
      var toTarget = eye - look;
      float distance = toTarget.magnitude;
      // A 0.3 sphere cast from look toward eye pulls the eye in front of a wall, but never closer
      // than 0.8 to the look point.
      if (distance > 0.01f && Physics.SphereCast(look, 0.3f, toTarget / distance, out var hit, distance, LayerIndex.world.mask, QueryTriggerInteraction.Ignore))
        eye = look + toTarget / distance * Mathf.Max(0.8f, hit.distance);
      cameraState.position = eye;
      // Falls back to forward when eye and look coincide, because LookRotation needs a non-zero
      // direction.
      cameraState.rotation = Quaternion.LookRotation((look - eye).sqrMagnitude > 0.0001f ? look - eye : forward);
      cameraState.fov = fov;
    }

    void Sample(float t, out Vector3 eye, out Vector3 look, out float fov) {
      int next = 0;
      // Shots must be sorted by time; next stops at the first shot later than t.
      while (next < shots.Length && shots[next].time <= t)
        next++;
      var from = shots[Mathf.Max(0, next - 1)];
      if (next == 0 || next >= shots.Length || shots[next].cut) {
        Place(from, out eye, out look);
        fov = from.fov;
        return;
      }
      var to = shots[next];
      // The 0.001 floor avoids dividing by zero when two shots share a time. For example, shots at
      // 0 and 2 with t 1 give slide 0.5.
      float slide = Mathf.SmoothStep(0, 1, (t - from.time) / Mathf.Max(0.001f, to.time - from.time));
      Place(from, out var fromEye, out var fromLook);
      Place(to, out var toEye, out var toLook);
      eye = Vector3.Lerp(fromEye, toEye, slide);
      look = Vector3.Lerp(fromLook, toLook, slide);
      fov = Mathf.Lerp(from.fov, to.fov, slide);
    }

    public struct Shot {
      public float time;
      public Anchor anchor;
      public Vector3 eye;
      public Vector3 look;
      public float fov;
      public bool cut;
      public bool tilt;

      public Shot(float time, Anchor anchor, Vector3 eye, Vector3 look, float fov = 55, bool cut = false) {
        this.time = time;
        this.anchor = anchor;
        this.eye = eye;
        this.look = look;
        this.fov = fov;
        this.cut = cut;
        tilt = false;
      }
    }

    public enum Anchor {
      Target,
      A,
      B,
      Mid,
    }

    /// <summary>
    /// Given to the rig as its override. It hides the HUD and blocks mouse look but keeps movement
    /// input, and it destroys itself once the body is gone.
    /// </summary>
    class Stand : MonoBehaviour, ICameraStateProvider {
      AllavoCamera owner;
      GameObject body;

      public static Stand Create(AllavoCamera owner, GameObject body) {
        var stand = new GameObject("AllavoCamera").AddComponent<Stand>();
        stand.owner = owner;
        stand.body = body;
        return stand;
      }

      void Update() {
        if (!body) Destroy(gameObject);
      }

      public void GetCameraState(CameraRigController cameraRigController, ref CameraState cameraState) {
        owner.GetCameraState(ref cameraState);
      }

      public bool IsUserLookAllowed(CameraRigController cameraRigController) => false;
      public bool IsUserControlAllowed(CameraRigController cameraRigController) => true;
      public bool IsHudAllowed(CameraRigController cameraRigController) => false;
    }
  }
}
