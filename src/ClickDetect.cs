/*
 * Turns a Button click into a one-frame flag: Awake replaces the button's listeners with
 * LeftClick, which sets leftClick, and LateUpdate clears it every frame.
 */
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(Button))]
public class ClickDetect : MonoBehaviour {
    
    [HideInInspector]
    public bool leftClick = false;

    private Button _bt;

    void Awake () {

        _bt = GetComponent<Button>();
        _bt.onClick.RemoveAllListeners();
        _bt.onClick.AddListener(LeftClick);
    }

    void LateUpdate()
    {
        leftClick = false;
    }

    public void LeftClick()
    {
        leftClick = true;
    }

}
