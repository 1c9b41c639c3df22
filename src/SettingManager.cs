/*
 * Stores player options in PlayerPrefs under fixed string keys, with one static setter and getter
 * per option, grouped into system, sound and text settings. Booleans are saved as strings and
 * parsed back, while floats and ints use PlayerPrefs' typed storage. Each getter supplies its own
 * default when its key is absent. The three reset methods delete every key in their group, so the
 * next read of each option returns its default. A key must be spelled identically in its setter,
 * getter and reset call, or values are stored and cleared under different names.
 */
using UnityEngine;

public static class SettingManager
{
    //  ======================================================================= SYSTEM

    public static void SetFullscreen(bool fullscreen)
    {
        // bool.ToString writes "True" or "False"; bool.TryParse ignores case, so these read back
        // just like the lowercase default strings.
        PlayerPrefs.SetString("Fullscreen", fullscreen.ToString());
    }

    public static bool GetFullscreen()
    {
        // If the stored text is not a valid boolean, TryParse fails and the getter falls back to
        // the same default as for a missing key, here true.
        return (bool.TryParse(PlayerPrefs.GetString("Fullscreen", "true"), out bool value)) ? value : true;
    }

    public static void SetScreenWidth(int width)
    {
        PlayerPrefs.SetInt("ScreenWidth", width);
    }

    public static int GetScreenWidth()
    {
        // Without a saved width, the default is two thirds of the current display resolution,
        // truncated: a 1920-wide display gives (int)(1920 × 0.6667) = 1280.
        return PlayerPrefs.GetInt("ScreenWidth", (int)(Screen.currentResolution.width * 0.6667f));
    }

    public static void SetScreenHeight(int height)
    {
        PlayerPrefs.SetInt("ScreenHeight", height);
    }

    public static int GetScreenHeight()
    {
        // The same rule applies to height: 1080 × 0.6667 = 720.04, truncated to 720.
        return PlayerPrefs.GetInt("ScreenHeight", (int)(Screen.currentResolution.height * 0.6667f));
    }

    public static void SetVFX(bool vfx)
    {
        PlayerPrefs.SetString("VFX", vfx.ToString());
    }

    public static bool GetVFX()
    {
        return (bool.TryParse(PlayerPrefs.GetString("VFX", "true"), out bool value)) ? value : true;
    }

    public static void SetConfirmation(bool confirm)
    {
        PlayerPrefs.SetString("Confirmation", confirm.ToString());
    }

    public static bool GetConfirmation()
    {
        return (bool.TryParse(PlayerPrefs.GetString("Confirmation", "true"), out bool value)) ? value : true;
    }

    //  ======================================================================= SOUND

    public static void SetBGMVolume(float volume)
    {
        // Volumes are stored as given, with no clamping here; each defaults to 0.8 when unset.
        PlayerPrefs.SetFloat("BGMVolume", volume);
    }

    public static float GetBGMVolume()
    {
        return PlayerPrefs.GetFloat("BGMVolume", 0.8f);
    }

    public static void SetSEVolume(float volume)
    {
        PlayerPrefs.SetFloat("SEVolume", volume);
    }

    public static float GetSEVolume()
    {
        return PlayerPrefs.GetFloat("SEVolume", 0.8f);
    }

    public static void SetSFXVolume(float volume)
    {
        PlayerPrefs.SetFloat("SFXVolume", volume);
    }

    public static float GetSFXVolume()
    {
        return PlayerPrefs.GetFloat("SFXVolume", 0.8f);
    }

    public static void SetCVVolume(float volume)
    {
        PlayerPrefs.SetFloat("CVVolume", volume);
    }

    public static float GetCVVolume()
    {
        return PlayerPrefs.GetFloat("CVVolume", 0.8f);
    }

    public static void SetCrysCV(bool isOn)
    {
        // Each voice toggle below has its own key and defaults to true, so every voice is on until
        // switched off.
        PlayerPrefs.SetString("CrysCV", isOn.ToString());
    }

    public static bool GetCrysCV()
    {
        return (bool.TryParse(PlayerPrefs.GetString("CrysCV", "true"), out bool value)) ? value : true;
    }

    public static void SetRatiaCV(bool isOn)
    {
        PlayerPrefs.SetString("RatiaCV", isOn.ToString());
    }

    public static bool GetRatiaCV()
    {
        return (bool.TryParse(PlayerPrefs.GetString("RatiaCV", "true"), out bool value)) ? value : true;
    }

    public static void SetMichielCV(bool isOn)
    {
        PlayerPrefs.SetString("MichielCV", isOn.ToString());
    }

    public static bool GetMichielCV()
    {
        return (bool.TryParse(PlayerPrefs.GetString("MichielCV", "true"), out bool value)) ? value : true;
    }

    public static void SetUnkownCV(bool isOn)
    {
        // The key is spelled exactly as it is in the getter and in ResetSoundSetting; changing it
        // in only one place would leave stored values unread or uncleared.
        PlayerPrefs.SetString("UnkownCV", isOn.ToString());
    }

    public static bool GetUnkownCV()
    {
        return (bool.TryParse(PlayerPrefs.GetString("UnkownCV", "true"), out bool value)) ? value : true;
    }

    public static void SetNoelCV(bool isOn)
    {
        PlayerPrefs.SetString("NoelCV", isOn.ToString());
    }

    public static bool GetNoelCV()
    {
        return (bool.TryParse(PlayerPrefs.GetString("NoelCV", "true"), out bool value)) ? value : true;
    }

    public static void SetSophyCV(bool isOn)
    {
        PlayerPrefs.SetString("SophyCV", isOn.ToString());
    }

    public static bool GetSophyCV()
    {
        return (bool.TryParse(PlayerPrefs.GetString("SophyCV", "true"), out bool value)) ? value : true;
    }

    public static void SetKatherineCV(bool isOn)
    {
        PlayerPrefs.SetString("KatherineCV", isOn.ToString());
    }

    public static bool GetKatherineCV()
    {
        return (bool.TryParse(PlayerPrefs.GetString("KatherineCV", "true"), out bool value)) ? value : true;
    }

    public static void SetSylvieCV(bool isOn)
    {
        PlayerPrefs.SetString("SylvieCV", isOn.ToString());
    }

    public static bool GetSylvieCV()
    {
        return (bool.TryParse(PlayerPrefs.GetString("SylvieCV", "true"), out bool value)) ? value : true;
    }

    public static void SetCroweCV(bool isOn)
    {
        PlayerPrefs.SetString("CroweCV", isOn.ToString());
    }

    public static bool GetCroweCV()
    {
        return (bool.TryParse(PlayerPrefs.GetString("CroweCV", "true"), out bool value)) ? value : true;
    }

    public static void SetAngelaCV(bool isOn)
    {
        PlayerPrefs.SetString("AngelaCV", isOn.ToString());
    }

    public static bool GetAngelaCV()
    {
        return (bool.TryParse(PlayerPrefs.GetString("AngelaCV", "true"), out bool value)) ? value : true;
    }

    public static void SetMaleCV(bool isOn)
    {
        PlayerPrefs.SetString("MaleCV", isOn.ToString());
    }

    public static bool GetMaleCV()
    {
        return (bool.TryParse(PlayerPrefs.GetString("MaleCV", "true"), out bool value)) ? value : true;
    }

    public static void SetFemaleCV(bool isOn)
    {
        PlayerPrefs.SetString("FemaleCV", isOn.ToString());
    }

    public static bool GetFemaleCV()
    {
        return (bool.TryParse(PlayerPrefs.GetString("FemaleCV", "true"), out bool value)) ? value : true;
    }

    public static void SetShowBGMTitle(bool show)
    {
        PlayerPrefs.SetString("ShowBGMTitle", show.ToString());
    }

    public static bool GetShowBGMTitle()
    {
        return (bool.TryParse(PlayerPrefs.GetString("ShowBGMTitle", "true"), out bool value)) ? value : true;
    }

    public static void SetShowBGMTitleDuration(string duration)
    {
        // The duration is kept as text and returned unparsed, defaulting to "5"; any numeric
        // conversion happens in callers.
        PlayerPrefs.SetString("ShowBGMTitleDuration", duration);
    }

    public static string GetShowBGMTitleDuration()
    {
        return PlayerPrefs.GetString("ShowBGMTitleDuration", "5");
    }

    public static void SetNextDialogueStopCV(bool stop)
    {
        PlayerPrefs.SetString("NextDialogueStopCV", stop.ToString());
    }

    public static bool GetNextDialogueStopCV()
    {
        return (bool.TryParse(PlayerPrefs.GetString("NextDialogueStopCV", "true"), out bool value)) ? value : true;
    }

    //  ======================================================================= TEXT

    public static void SetInstantMode(bool isOn)
    {
        PlayerPrefs.SetString("InstantMode", isOn.ToString());
    }

    public static bool GetInstantMode()
    {
        // Instant mode and SkipAll default to false, unlike most toggles here.
        return (bool.TryParse(PlayerPrefs.GetString("InstantMode", "false"), out bool value)) ? value : false;
    }

    public static void SetTextSpeed(float speed)
    {
        PlayerPrefs.SetFloat("TextSpeed", speed);
    }

    public static float GetTextSpeed()
    {
        // Text speed defaults to 0.67 and auto-page speed to 0.5; neither is range-checked.
        return PlayerPrefs.GetFloat("TextSpeed", 0.67f);
    }

    public static void SetAutoPageSpeed(float speed)
    {
        PlayerPrefs.SetFloat("AutoPageSpeed", speed);
    }

    public static float GetAutoPageSpeed()
    {
        return PlayerPrefs.GetFloat("AutoPageSpeed", 0.5f);
    }

    public static void SetForwardKey(string key)
    {
        PlayerPrefs.SetString("ForwardKey", key);
    }

    public static string GetForwardKey()
    {
        // The forward key is a free-form name, "ctrl" by default, returned as stored.
        return PlayerPrefs.GetString("ForwardKey", "ctrl");
    }

    public static void SetSkipAll(bool all)
    {
        PlayerPrefs.SetString("SkipAll", all.ToString());
    }

    public static bool GetSkipAll()
    {
        return (bool.TryParse(PlayerPrefs.GetString("SkipAll", "false"), out bool value)) ? value : false;
    }

    public static void SetSkipVFX(bool skip)
    {
        PlayerPrefs.SetString("SkipVFX", skip.ToString());
    }

    public static bool GetSkipVFX()
    {
        // SkipVFX defaults to true even though SkipAll defaults to false.
        return (bool.TryParse(PlayerPrefs.GetString("SkipVFX", "true"), out bool value)) ? value : true;
    }

    //  =======================================================================

    public static void ResetSystemSetting()
    {
        // Deleting keys rather than writing defaults lets each getter's fallback apply, including
        // a screen size derived from whichever display is current at the next read.
        PlayerPrefs.DeleteKey("Fullscreen");
        PlayerPrefs.DeleteKey("ScreenWidth");
        PlayerPrefs.DeleteKey("ScreenHeight");
        PlayerPrefs.DeleteKey("VFX");
        PlayerPrefs.DeleteKey("Confirmation");
    }

    public static void ResetSoundSetting()
    {
        // Volumes, every voice toggle, the BGM title options and NextDialogueStopCV all belong to
        // the sound group.
        PlayerPrefs.DeleteKey("BGMVolume");
        PlayerPrefs.DeleteKey("SEVolume");
        PlayerPrefs.DeleteKey("SFXVolume");
        PlayerPrefs.DeleteKey("CVVolume");

        PlayerPrefs.DeleteKey("CrysCV");
        PlayerPrefs.DeleteKey("RatiaCV");
        PlayerPrefs.DeleteKey("MichielCV");
        PlayerPrefs.DeleteKey("UnkownCV");
        PlayerPrefs.DeleteKey("NoelCV");
        PlayerPrefs.DeleteKey("SophyCV");
        PlayerPrefs.DeleteKey("KatherineCV");
        PlayerPrefs.DeleteKey("SylvieCV");
        PlayerPrefs.DeleteKey("CroweCV");
        PlayerPrefs.DeleteKey("AngelaCV");
        PlayerPrefs.DeleteKey("MaleCV");
        PlayerPrefs.DeleteKey("FemaleCV");

        PlayerPrefs.DeleteKey("ShowBGMTitle");
        PlayerPrefs.DeleteKey("ShowBGMTitleDuration");

        PlayerPrefs.DeleteKey("NextDialogueStopCV");
    }
    
    public static void ResetTextSetting()
    {
        PlayerPrefs.DeleteKey("TextSpeed");
        PlayerPrefs.DeleteKey("AutoPageSpeed");
        PlayerPrefs.DeleteKey("ForwardKey");
        PlayerPrefs.DeleteKey("SkipAll");
        PlayerPrefs.DeleteKey("SkipVFX");

        // InstantMode is cleared along with the rest of the text group.
        PlayerPrefs.DeleteKey("InstantMode");
    }
}
