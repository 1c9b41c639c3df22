using UnityEngine;
using UnityEngine.SceneManagement;

/// <summary>
/// Survives scene loads: starts the levels in order, returns to the title after the last one, and
/// asks before quitting when the confirmation setting is on.
/// </summary>
public class GameManager : MonoBehaviour
{
    public static GameManager instance;
    public string[] levels = { "DemoLevel" };

    private System.Action _cancelQuit;

    void Awake()
    {
        if (instance == null)
        {
            instance = this;
            DontDestroyOnLoad(gameObject);
        }
        else
        {
            Destroy(gameObject);
        }
    }

    public void StartGame()
    {
        SceneManager.LoadScene(levels[0]);
    }

    /// <summary>
    /// Loads the level after the given one, or the title after the last.
    /// </summary>
    public void FinishLevel(string level)
    {
        int next = System.Array.IndexOf(levels, level) + 1;
        SceneManager.LoadScene(next > 0 && next < levels.Length ? levels[next] : "TitleLevel");
    }

    /// <summary>
    /// With confirmation on, the title's Modal asks: its yes button quits, its no button calls
    /// CancelQuit, which hands back to cancel.
    /// </summary>
    public void TryQuit(System.Action cancel)
    {
        if (SettingManager.GetConfirmation())
        {
            _cancelQuit = cancel;
            TitleManager.instance.SwitchToState("Modal");
        }
        else
        {
            Application.Quit();
        }
    }

    /// <summary>
    /// Unlocks granted outside a level end, as on the extras screen, are kept too.
    /// </summary>
    void OnApplicationQuit()
    {
        SaveManager.Save();
    }

    public void CancelQuit()
    {
        if (_cancelQuit != null)
            _cancelQuit();
        _cancelQuit = null;
    }
}
