using UnityEngine.EventSystems;
using UnityEngine.UI;

/// <summary>
/// A ScrollRect that ignores dragging; its ScrollRectSlider moves it.
/// </summary>
public class ScrollRectNoDrag : ScrollRect
{
    public override void OnBeginDrag(PointerEventData eventData) { }
    public override void OnDrag(PointerEventData eventData) { }
    public override void OnEndDrag(PointerEventData eventData) { }
}
