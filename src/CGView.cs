using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Shows unlocked CGs one at a time; a click steps to the next, and after the last returns to
/// Extra.
/// </summary>
public class CGView : MonoBehaviour
{
    public Image cgImage;

    private Sprite[] _sprites = new Sprite[0];
    private int _index;

    public void ShowCG(Sprite[] sprites)
    {
        _sprites = sprites;
        _index = 0;
        cgImage.sprite = _sprites[0];
    }

    /// <summary>
    /// Called by the view's click.
    /// </summary>
    public void Next()
    {
        _index++;
        if (_index < _sprites.Length)
            cgImage.sprite = _sprites[_index];
        else
            TitleManager.instance.SwitchToState("Extra");
    }
}
