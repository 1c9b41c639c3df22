/*
 * Plays music, voice and effect clips loaded from Resources on five AudioSources, with linear
 * volume fades. Awake keeps the first instance as a static singleton that survives scene loads and
 * destroys any later copy. Each control method stops the coroutine still running on its channel,
 * turns a negative duration into the channel default, and starts either a stop or a play
 * coroutine, with the filename "Stop" meaning stop. MusicList builds on MusicControl to loop a
 * "|"-separated playlist, recording each track in the save's unlocks.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class SoundManager : MonoBehaviour
{
    public static SoundManager instance;

    public AudioSource          musicPlayer;
    public AudioSource          sfxPlayer;
    public AudioSource          cvPlayer;
    public AudioSource          sePlayer;
    public AudioSource          seLoopPlayer;

    /// <summary>
    /// Fade lengths in seconds, used when a control method receives a negative duration; a duration
    /// of 0 switches without fading.
    /// </summary>
    [Range(0, 5)]
    public float defaultMusicDuration = 1.5f;
    [Range(0, 5)]
    public float defaultSfxDuration;
    [Range(0, 5)]
    public float defaultCvDuration;
    [Range(0, 5)]
    public float defaultSeDuration = 0.3f;

    public static Dictionary<string, string>    songName = new Dictionary<string, string>()
    {
        {"M01", "When everything hasn't yet begun."},
        {"M02", "Wind"},
        {"M03", "Distant Memory"},
        {"M04", "For Tomorrow"},
        {"M05", "The Princess!! ARmix"},
        {"M06", "城镇、假日与祭典"},
        {"M07", "星星之火可以燎原"},
        {"M08", "The Princess!! Violin ver."},
        {"M09", "静逸的海"},
        {"M10", "The Waltz"},
        {"M11", "决意的剑"},
        {"M12", "我将身先士卒"},
        {"M14", "向未来送上祝福"},
    };

    /// <summary>
    /// One coroutine handle per channel; replacing it after StopCoroutine means a new request
    /// cancels the previous fade on that source.
    /// </summary>
    private IEnumerator         _musicIenum;
    private IEnumerator         _sfxIenum;
    private IEnumerator         _cvIenum;
    private IEnumerator         _seIenum;
    private IEnumerator         _seLoopIenum;
    private IEnumerator         _musicListIenum;

    private string              _musicName = string.Empty;
    private string              _seName    = string.Empty;
    private string              _seLoopName  = string.Empty;

    //  =======================================================================

    private void Awake()
    {
        if (instance == null)
        {
            instance = this;
            DontDestroyOnLoad(gameObject);
        }
        else
        {
            // Later copies destroy their whole GameObject, so instance keeps pointing at the first
            // one.
            Destroy(gameObject);
            return;
        }
    }

    //  =======================================================================

    private IEnumerator StopSoundCoroutine(AudioSource player, float duration)
    {
        if (player.isPlaying)
        {
            if (duration > 0)
            {
                // Linear fade from the current volume: volume 1 over 1.5 s drops about 0.667 per
                // second.
                float speed = player.volume / duration;

                while (player.volume > 0)
                {
                    player.volume -= speed * Time.deltaTime;
                    yield return null;
                }
            }

            player.Stop();
        }

        // The clip is unloaded and cleared even if the source was not playing; MusicListCoroutine
        // waits for clip to become null to know a stop has finished.
        if (player.clip != null)
        {
            Resources.UnloadAsset(player.clip);
            player.clip = null;
        }
    }

    private IEnumerator PlaySoundCoroutine(AudioSource player, string path, string filename, float duration)
    {
        // Loading starts before the fade-out so the two overlap.
        ResourceRequest load = Resources.LoadAsync(path + filename, typeof(AudioClip));

        if (duration > 0 && player.isPlaying)
        {
            // When something is already playing, 30% of the duration fades it out and 70% fades
            // the new clip in, so 1.5 s gives 0.45 s out and 1.05 s in. With nothing playing, the
            // fade-in gets the full duration.
            float speed = player.volume / (duration * 0.3f);
            duration *= 0.7f;

            while (player.volume > 0)
            {
                player.volume -= speed * Time.deltaTime;
                yield return null;
            }
        }

        player.Stop();
        player.volume = 0;

        // The old clip is unloaded only when the new file has a different name, so restarting the
        // same file keeps its asset.
        if (player.clip != null && player.clip.name != filename)
            Resources.UnloadAsset(player.clip);

        yield return load;

        player.clip = load.asset as AudioClip;
        player.Play();

        if (duration > 0)
        {
            float speed = 1 / duration;

            while (player.volume < 1)
            {
                player.volume += speed * Time.deltaTime;
                yield return null;
            }
        }

        // Forces volume to exactly 1 after the stepwise fade, or sets it directly when duration is
        // 0.
        player.volume = 1;
    }

    //  =======================================================================

    public void MusicControl(string filename, float duration = -1)
    {
        if (_musicIenum != null)
            StopCoroutine(_musicIenum);

        duration = (duration < 0) ? defaultMusicDuration : duration;

        if (filename == "Stop")
        {
            _musicIenum = StopSoundCoroutine(musicPlayer, duration);
            // The name is recorded immediately, but GetMusicName returns it only while the source
            // plays.
            _musicName = string.Empty;
        }
        else
        {
            _musicIenum = PlaySoundCoroutine(musicPlayer, "Music/", filename, duration);
            _musicName = filename;
        }

        StartCoroutine(_musicIenum);
    }

    public void SFXControl(string filename, float duration = -1)
    {
        if (_sfxIenum != null)
            StopCoroutine(_sfxIenum);

        duration = (duration < 0) ? defaultSfxDuration : duration;

        if (filename == "Stop")
            _sfxIenum = StopSoundCoroutine(sfxPlayer, duration);
        else
            _sfxIenum = PlaySoundCoroutine(sfxPlayer, "SFX/", filename, duration);

        StartCoroutine(_sfxIenum);
    }

    public void CVControl(string filename, float duration = -1)
    {
        if (_cvIenum != null)
            StopCoroutine(_cvIenum);

        duration = (duration < 0) ? defaultCvDuration : duration;

        if (filename == "Stop")
            _cvIenum = StopSoundCoroutine(cvPlayer, duration);
        else
            _cvIenum = PlaySoundCoroutine(cvPlayer, "CV/", filename, duration);

        StartCoroutine(_cvIenum);
    }

    public void SEControl(string filename, float duration = -1)
    {
        if (_seIenum != null)
            StopCoroutine(_seIenum);

        duration = (duration < 0) ? defaultSeDuration : duration;

        if (filename == "Stop")
        {
            _seIenum = StopSoundCoroutine(sePlayer, duration);
            _seName = string.Empty;
        }
        else
        {
            _seIenum = PlaySoundCoroutine(sePlayer, "SE/", filename, duration);
            _seName = filename;
        }

        StartCoroutine(_seIenum);
    }

    public void SELoopControl(string filename, float duration = -1)
    {
        if (_seLoopIenum != null)
            StopCoroutine(_seLoopIenum);

        // Looping effects share the SE folder and the SE fade default.
        duration = (duration < 0) ? defaultSeDuration : duration;

        if (filename == "Stop")
        {
            _seLoopIenum = StopSoundCoroutine(seLoopPlayer, duration);
            _seLoopName  = string.Empty;
        }
        else
        {
            _seLoopIenum = PlaySoundCoroutine(seLoopPlayer, "SE/", filename, duration);
            _seLoopName = filename;
        }

        StartCoroutine(_seLoopIenum);
    }

    public void MusicList(string filenames, float duration = -1)
    {
        if (_musicListIenum != null)
            StopCoroutine(_musicListIenum);

        // "Stop" cancels the playlist and fades out the current track through MusicControl.
        if (filenames == "Stop")
        {
            MusicControl("Stop", duration);
        }
        else
        {
            _musicListIenum = MusicListCoroutine(filenames, duration);
            StartCoroutine(_musicListIenum);
        }
    }

    private IEnumerator MusicListCoroutine(string filenames, float duration)
    {
        string[] seperators = new string[] { "|" };
        // Empty entries are dropped, so "M01||M02|" yields two tracks.
        string[] songNames = filenames.Split(seperators, System.StringSplitOptions.RemoveEmptyEntries);

        for (int a = 0; a < songNames.Length; a++)
        {
            if (!SaveManager.save.unlocks.Contains(songNames[a]))
                SaveManager.save.unlocks.Add(songNames[a]);
        }

        // Track changes fade out over half the duration. With the default -1, halfDuration is
        // -0.5, which MusicControl replaces with its default, and the early-stop margin becomes
        // Max(-0.5, 0.25) = 0.25 s.
        float halfDuration = duration * 0.5f;

        MusicControl("Stop", halfDuration);
        while (musicPlayer.clip != null)
            yield return null;

        for (int i = 0; i < songNames.Length; i++)
        {
            MusicControl(songNames[i], duration);

            if (BGMTitleShow.instance != null)
                BGMTitleShow.instance.ShowBGMTitle(songNames[i]);

            // The clip is assigned only after loading, so this wait keeps clip.length from being
            // read too early.
            while (musicPlayer.clip == null)
                yield return null;

            // Stopping halfDuration before the end lets the fade-out finish at the track's end:
            // with duration 3, the stop comes 1.5 s early.
            while (musicPlayer.time < (musicPlayer.clip.length - Mathf.Max(halfDuration, 0.25f)))
                yield return null;

            MusicControl("Stop", halfDuration);
            while (musicPlayer.clip != null)
                yield return null;

            // Setting i to -1 makes the loop increment restart at the first track, so the playlist
            // repeats until stopped.
            if (i == songNames.Length - 1)
                i = -1;
        }
    }

    //  =======================================================================

    public string GetMusicName()
    {
        if (musicPlayer.isPlaying)
            return _musicName;
        else
            return string.Empty;
    }

    public string GetSEName()
    {
        if (sePlayer.isPlaying)
            return _seName;
        else
            return string.Empty;
    }

    public string GetSELoopName()
    {
        if (seLoopPlayer.isPlaying)
            return _seLoopName;
        else
            return string.Empty;
    }

    public string GetSFXName()
    {
        // SFX and voice names come from the clip itself, because those channels record no name.
        if (sfxPlayer.isPlaying)
            return sfxPlayer.clip.name;
        else
            return string.Empty;
    }

    public string GetCVName()
    {
        if (cvPlayer.isPlaying)
            return cvPlayer.clip.name;
        else
            return string.Empty;
    }
}
