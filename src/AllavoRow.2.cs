using UnityEngine;
using UnityEngine.EventSystems;

namespace DravaRio
{
    // A button inside our custom list: real selection so the EventSystem's focus cues
    // follow it, reporting back so the list knows which row to show and drive.
    public class AllavoRow : MonoBehaviour, ISelectHandler, IPointerEnterHandler, IPointerExitHandler
    {
        public System.Action selected;
        public System.Action<bool> hover;

        public void OnSelect(BaseEventData eventData) => selected?.Invoke();
        public void OnPointerEnter(PointerEventData eventData) => hover?.Invoke(true);
        public void OnPointerExit(PointerEventData eventData) => hover?.Invoke(false);
    }
}
