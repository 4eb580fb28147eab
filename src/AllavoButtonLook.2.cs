using RoR2.UI;
using UnityEngine;
using UnityEngine.EventSystems;

namespace DravaRio
{
    // Rotates a button's spiral medallion, faster while the pointer is over it, and runs
    // a light pass across its text on a timer.
    public class AllavoButtonLook : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler
    {
        private const float idleTurn = 25f;
        private const float hoverTurn = 240f;
        private const float shineEvery = 4f;
        private const float shineTime = 0.8f;
        private const float spiralSize = 0.56f;
        private const float spiralInset = 0.55f;

        public RectTransform spiral;
        public RectTransform band;
        public RectTransform area;

        private bool hovered;
        private float angle;
        private float turnSpeed = idleTurn;

        public void OnPointerEnter( PointerEventData eventData ) => hovered = true;

        public void OnPointerExit( PointerEventData eventData ) => hovered = false;

        private void OnDisable() => hovered = false;

        private void Update()
        {
            var turn = Time.unscaledDeltaTime;

            // The hover is not a switch between two angular velocities but an
            // acceleration toward the target.
            turnSpeed = Mathf.MoveTowards( turnSpeed, hovered ? hoverTurn : idleTurn, 900f * turn );
            angle = ( angle + turnSpeed * turn ) % 360f;

            if( spiral )
            {
                var height = ( (RectTransform)transform ).rect.height;
                spiral.sizeDelta = Vector2.one * height * spiralSize;
                spiral.anchoredPosition = new Vector2( height * spiralInset, 0f );
                spiral.localRotation = Quaternion.Euler( 0f, 0f, -angle );
            }

            if( band && area )
            {
                var width = area.rect.width;
                var ratio = Time.unscaledTime % shineEvery / shineTime;
                band.gameObject.SetActive( ratio < 1f );
                band.anchoredPosition = new Vector2( Mathf.Lerp( -band.sizeDelta.x, width + band.sizeDelta.x, ratio ), 0f );
            }
        }
    }
}
