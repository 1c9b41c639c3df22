/*
 * Keeps a Slider and a ScrollRectNoDrag in step, so the slider works as a page indicator for the
 * scroll view. Awake caches the scroll direction and the slider's range and whole-number mode,
 * then routes both controls' change events into UpdateSlider. UpdateSlider maps the slider range
 * onto the 0–1 normalized scroll position in either direction and refreshes the page label and
 * buttons. The next and previous buttons, and SetSlider, only change slider.value and let the
 * slider event move the view.
 */
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(Slider))]
public class ScrollRectSlider : MonoBehaviour
{
    public ScrollRectNoDrag     scroll;
    public Slider               slider;
    public TMPro.TextMeshProUGUI pageNum;
    public Button               nextButton;
    public Button               previousButton;
    /// <summary>
    /// Distance in content units that one button press moves when the slider is not in whole-number
    /// mode; it is divided by the content size along the scroll axis.
    /// </summary>
    public float                nextPreviousLength;

    private bool                _horizontal;
    private bool                _integer;
    /// <summary>
    /// The range is cached once in Awake, so later changes to slider.minValue or maxValue are not
    /// seen by the mapping or the button checks.
    /// </summary>
    private float               _sliderMin;
    private float               _sliderMax;

    //  =======================================================================

    private void Awake()
    {
        // RequireComponent guarantees a Slider on this object for the fallback; scroll has no
        // fallback and must be assigned.
        if (slider == null)
            slider = GetComponent<Slider>();

        _horizontal = scroll.horizontal;
        _integer    = slider.wholeNumbers;
        _sliderMax  = slider.maxValue;
        _sliderMin  = slider.minValue;

        // Clearing runtime listeners first leaves exactly one handler from this component on each
        // event.
        slider.onValueChanged.RemoveAllListeners();
        slider.onValueChanged.AddListener(value =>
            {
                UpdateSlider(false, value);
            }
        );

        scroll.onValueChanged.RemoveAllListeners();
        scroll.onValueChanged.AddListener(value =>
            {
                // passive is true here because the value comes from the scroll view, and the
                // slider is moved to match it. A horizontal view starts at 0, its left end, so its
                // position is flipped to match the vertical one, which starts at 1, its top.
                UpdateSlider(true, (_horizontal) ? 1f - value.x : value.y);
            }
        );
    }

    private void Start()
    {
        if (pageNum != null)
            pageNum.text = slider.value.ToString();

        if (nextButton != null)
        {
            nextButton.onClick.RemoveAllListeners();
            nextButton.onClick.AddListener(NextPage);
        }

        if (previousButton != null)
        {
            previousButton.onClick.RemoveAllListeners();
            previousButton.onClick.AddListener(PreviousPage);
        }

        CheckNextPrevious();
    }

    //  =======================================================================

    public void UpdateSlider(bool passive, float value)
    {
        if (passive)
        {
            // Lerp runs from max to min, so position 1 (top, or left after the flip) gives the
            // first page. With range 1 to 5, position 0.5 gives 3, and 0.6 gives 2.6, rounded to 3
            // in whole-number mode.
            if (_integer)
                slider.value = Mathf.Round(Mathf.Lerp(_sliderMax, _sliderMin, value));
            else
                slider.value = Mathf.Lerp(_sliderMax, _sliderMin, value);
        }
        else
        {
            // Horizontal maps min to 0 and vertical maps min to 1, matching the flip in Awake:
            // with range 1 to 5, value 2 gives a horizontal position of 0.25 and a vertical one of
            // 0.75.
            if (_horizontal)
                scroll.horizontalNormalizedPosition = Mathf.InverseLerp(_sliderMin, _sliderMax, value);
            else
                scroll.verticalNormalizedPosition = Mathf.InverseLerp(_sliderMax, _sliderMin, value);
        }

        if (pageNum != null)
            pageNum.text = slider.value.ToString();

        CheckNextPrevious();
    }

    private void CheckNextPrevious()
    {
        // The 0.01 margin lets a fractional slider count as at an end when float steps land just
        // short of min or max.
        if (slider.value >= (_sliderMax - 0.01f))
        {
            if (nextButton != null)
            {
                if (nextButton.interactable)
                    nextButton.interactable = false;
            }
        }
        else
        {
            if (nextButton != null && !nextButton.interactable)
                nextButton.interactable = true;
        }

        if (slider.value <= (_sliderMin + 0.01f))
        {
            if (previousButton != null)
            {
                if (previousButton.interactable)
                    previousButton.interactable = false;
            }
        }
        else
        {
            if (previousButton != null && !previousButton.interactable)
                previousButton.interactable = true;
        }
    }

    public void NextPage()
    {
        // Whole-number mode steps by one page; the guard stops stepping at max and the slider
        // clamps to its range.
        if (_integer)
        {
            if (slider.value < _sliderMax)
                slider.value += 1f;
        }
        else
        {
            if (slider.value < _sliderMax)
                slider.value += nextPreviousLength / ((_horizontal) ? scroll.content.sizeDelta.x : scroll.content.sizeDelta.y);
        }
    }

    public void PreviousPage()
    {
        if (_integer)
        {
            if (slider.value > _sliderMin)
                slider.value -= 1f;
        }
        else
        {
            if (slider.value > _sliderMin)
                slider.value -= nextPreviousLength / ((_horizontal) ? scroll.content.sizeDelta.x : scroll.content.sizeDelta.y);
        }
    }

    public void SetSlider(float page)
    {
        // Out-of-range pages are rejected without any change; the message is logged only in debug
        // builds.
        if (page < _sliderMin || page > _sliderMax)
        {
            if (Debug.isDebugBuild)
                Debug.Log("Page number out of range. Page: " + page + " Range: " + _sliderMin + " to " + _sliderMax);

            return;
        }

        // Setting slider.value fires its change event, which moves the scroll view through
        // UpdateSlider.
        slider.value = (_integer) ? Mathf.Round(page) : page;
    }
}
