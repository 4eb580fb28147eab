/*
 * Each frame, on unscaled time so it keeps running while the game is paused, eases the spiral's
 * turn rate toward the hover or idle speed. It then sizes, places and rotates the spiral from the
 * button's own height, and slides the band across the area once per period. Hover comes from
 * pointer events and is cleared on disable, so a button that hides under the cursor does not come
 * back spinning fast.
 */
using UnityEngine;
using UnityEngine.EventSystems;

namespace DravaRio {

  // The button's look: the spiral turns all the time and speeds up under the cursor, and the band sweeps the
  // art on a period of its own. They are pictures; the control stays where the layout put it.
  public class AllavoButtonLook : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler {
    private const float idleTurn = 25f, hoverTurn = 240f, shineEvery = 4f, shineTime = 0.8f;
    private const float spiralSize = 0.56f, spiralInset = 0.55f;
    public RectTransform spiral;
    public RectTransform band;
    public RectTransform area;

    private bool hovered;
    private float angle;
    private float turnSpeed = idleTurn;

    public void OnPointerEnter(PointerEventData eventData) => hovered = true;
    public void OnPointerExit(PointerEventData eventData) => hovered = false;
    private void OnDisable() => hovered = false;

    private void Update() {
      float dt = Time.unscaledDeltaTime;
      // At 900 degrees per second each second, going from 25 to 240 takes about 0.24 s.
      turnSpeed = Mathf.MoveTowards(turnSpeed, hovered ? hoverTurn : idleTurn, 900f * dt);
      angle = (angle + turnSpeed * dt) % 360f;

      if (spiral) {
        float height = ((RectTransform)transform).rect.height;
        spiral.sizeDelta = Vector2.one * height * spiralSize;
        spiral.anchoredPosition = new Vector2(height * spiralInset, 0);
        spiral.localRotation = Quaternion.Euler(0, 0, -angle);
      }
      if (band && area) {
        float width = area.rect.width;
        // For example, at an unscaled time of 9.4 s, 9.4 % 4 = 1.4 and t = 1.75, so the band is
        // hidden; it shows only during the first 0.8 s of every 4 s.
        float t = Time.unscaledTime % shineEvery / shineTime;
        band.gameObject.SetActive(t < 1);
        // The band runs from one band width left of the area to one band width past its right
        // edge, so it starts and ends fully outside.
        band.anchoredPosition = new Vector2(Mathf.Lerp(-band.sizeDelta.x, width + band.sizeDelta.x, t), 0);
      }
    }
  }
}
