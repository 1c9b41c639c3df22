using System.Collections;
using UnityEngine;
using TMPro;

/// <summary>
/// Shows the title of the song that starts, for 5 s, 10 s or always, as the sound settings say.
/// </summary>
public class BGMTitleShow : MonoBehaviour
{
    public static BGMTitleShow instance;
    public TextMeshProUGUI titleText;
    public UITransition titleUI;

    private bool _shown;
    private IEnumerator _hideCoroutine;

    void Awake()
    {
        instance = this;
    }

    public void ShowBGMTitle(string file)
    {
        titleText.text = SoundManager.songName[file];
        _shown = true;
        RefreshBGMTitleDuration();
    }

    /// <summary>
    /// Applies the current settings to the title shown: hides it when showing is off, and else
    /// keeps it for the set duration from now.
    /// </summary>
    public void RefreshBGMTitleDuration()
    {
        if (_hideCoroutine != null)
            StopCoroutine(_hideCoroutine);

        if (!_shown || !SettingManager.GetShowBGMTitle())
        {
            titleUI.HideUI();
            return;
        }

        titleUI.ShowUI();
        if (SettingManager.GetShowBGMTitleDuration() != "Always")
        {
            _hideCoroutine = HideCoroutine(float.Parse(SettingManager.GetShowBGMTitleDuration()));
            StartCoroutine(_hideCoroutine);
        }
    }

    IEnumerator HideCoroutine(float duration)
    {
        yield return new WaitForSeconds(duration);
        _shown = false;
        titleUI.HideUI();
    }
}
