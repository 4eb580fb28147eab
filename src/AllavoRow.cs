/*
 * Relays a row's UI focus to the selected callback, and mouse enter and leave to hover as true or
 * false; either callback may be left unset.
 */
using UnityEngine;
using UnityEngine.EventSystems;

namespace DravaRio {

  // A menu row that reports focus and mouse hover separately.
  public class AllavoRow : MonoBehaviour, ISelectHandler, IPointerEnterHandler, IPointerExitHandler {
    public System.Action selected;
    public System.Action<bool> hover;

    public void OnSelect(BaseEventData eventData) => selected?.Invoke();
    public void OnPointerEnter(PointerEventData eventData) => hover?.Invoke(true);
    public void OnPointerExit(PointerEventData eventData) => hover?.Invoke(false);
  }
}
