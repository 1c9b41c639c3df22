/*
 * Drives a 16-strip spectrum display and two particle systems from the music player's audio while
 * the title screen is in its Extra state. Each frame, Update reads the left and right spectra and
 * groups the 512 bins into 16 widening bands. It smooths them with rise and fall buffers and
 * divides them by a per-band peak that starts at the audio profile. The results set strip height
 * and colour, keep the ambient particles running while any band is audible, and fire a burst when
 * a band passes 0.3, at most once per burstInterval. Outside Extra, both particle systems are
 * stopped and cleared.
 */
using UnityEngine;
using UnityEngine.UI;

public class AudioVisualizer : MonoBehaviour
{
    public float audioProfile;
    /// <summary>
    /// Awake reads indices 0 to 15, so this needs at least 16 objects, each with a RectTransform
    /// and an Image.
    /// </summary>
    public GameObject[] strips;
    public float minHeight;
    public float maxHeight;
    public Color startColor;
    public Color endColor;

    public ParticleSystem mainParticle;
    public ParticleSystem massParticle;
    [Range(0f, 1f)]
    public float burstInterval;

    private AudioSource source;
    private RectTransform[] stripRects = new RectTransform[16];
    private Image[] stripImages = new Image[16];
    private float nextBurstTime;

    float[] _audioBand = new float[16];
    float[] _audioBandBuffer = new float[16];

    float[] _samplesLeft = new float[512];
    float[] _samplesRight = new float[512];

    float[] _freqBand = new float[16];
    float[] _bandBuffer = new float[16];
    float[] _freqBandHighest = new float[16];

    float[] _bufferDecrease = new float[16];
    float[] _bufferIncrease = new float[16];

    void Awake()
    {
        source = SoundManager.instance.musicPlayer;

        // Seeds every band's peak so the divisions in CreateAudioBands have a starting value.
        SetAudioProfile(audioProfile);

        for (int i = 0; i < 16; i++)
        {
            stripRects[i] = strips[i].GetComponent<RectTransform>();
            stripImages[i] = strips[i].GetComponent<Image>();
            // Starting rise step for BandBuffer, which multiplies it by 1.5 on each rising frame
            // and restores it on a fall.
            _bufferIncrease[i] = 0.05f;
        }
    }

    void Update()
    {
        if (TitleManager.instance == null) return;

        if (TitleManager.instance.currentState != State.Extra)
        {
            if (massParticle.isPlaying)
                massParticle.Stop(true, ParticleSystemStopBehavior.StopEmittingAndClear);

            if (mainParticle.isPlaying)
                mainParticle.Stop(true, ParticleSystemStopBehavior.StopEmittingAndClear);

            return;
        }

        // Runs before this frame's analysis, so it uses last frame's buffered values; the mass
        // particle stops only after index 15 is checked with no band above 0.005.
        for (int i = 0; i < 16; i++)
        {
            if (_audioBandBuffer[i] > 0.005f)
            {
                if (!massParticle.isPlaying)
                    massParticle.Play();

                break;
            }
            else if (i == 15)
            {
                if (massParticle.isPlaying)
                    massParticle.Stop(true, ParticleSystemStopBehavior.StopEmittingAndClear);
            }
        }

        GetSpectrum();
        MakeFrequencyBands();
        BandBuffer();
        CreateAudioBands();
        UpdateStripHeight();

        if (Time.time >= nextBurstTime)
        {
            for (int i = 0; i < 16; i++)
            {
                if (_audioBandBuffer[i] > 0.3f)
                {
                    mainParticle.Play();
                    nextBurstTime = Time.time + burstInterval;
                    break;
                }
            }
        }
    }

    void UpdateStripHeight()
    {
        for (int i = 0; i < 16; i++)
        {
            stripRects[i].sizeDelta = new Vector2(stripRects[i].sizeDelta.x, Mathf.Lerp(minHeight, maxHeight, _audioBandBuffer[i]));
            stripImages[i].color = Color.Lerp(startColor, endColor, _audioBandBuffer[i]);
        }
    }

    public void SetAudioProfile(float profile)
    {
        for (int i = 0; i < 16; i++)
        {
            _freqBandHighest[i] = profile;
        }
    }

    void GetSpectrum()
    {
        source.GetSpectrumData(_samplesLeft, 0, FFTWindow.Blackman);
        source.GetSpectrumData(_samplesRight, 1, FFTWindow.Blackman);
    }

    void MakeFrequencyBands()
    {
        int count = 0;

        for (int i = 0; i < 16; i++)
        {
            float avg = 0;
            // Band widths grow geometrically: band 0 takes round(1.36) = 1 bin, band 1 takes
            // round(1.85) = 2, band 2 takes round(2.51) = 3.
            int sampleCount = Mathf.RoundToInt(Mathf.Pow(1.35967f, i + 1));

            for (int j = 0; j < sampleCount; j++)
            {
                // Weights each bin by its position plus one, so higher bins count more.
                avg += (_samplesLeft[count] + _samplesRight[count]) * (count + 1);

                count++;
            }

            // count is the running total of bins used so far, not this band's width; for example,
            // band 1 sums 2 bins and divides by 3.
            avg /= count;

            _freqBand[i] = avg * 10;
        }
    }

    void BandBuffer()
    {
        for (int i = 0; i < 16; i++)
        {
            if (_freqBand[i] > _bandBuffer[i])
            {
                _bufferDecrease[i] = 0.005f;
                // Rises by the growing step but never overshoots the raw band value.
                _bandBuffer[i] = Mathf.Min(_bandBuffer[i] + _bufferIncrease[i], _freqBand[i]);
                _bufferIncrease[i] *= 1.5f;
            }

            if (_freqBand[i] < _bandBuffer[i])
            {
                // Falls by a step that grows 1.1 times per frame (0.005, 0.0055, 0.00605), never
                // dropping below the raw value.
                _bandBuffer[i] = Mathf.Max(_freqBand[i], _bandBuffer[i] - _bufferDecrease[i]);
                _bufferDecrease[i] *= 1.1f;
                _bufferIncrease[i] = 0.05f;
            }
        }
    }

    void CreateAudioBands()
    {
        for (int i = 0; i < 16; i++)
        {
            if (_freqBand[i] > _freqBandHighest[i])
            {
                _freqBandHighest[i] = _freqBand[i];

                // In debug builds, a new peak is copied to all 16 bands, so one loud band raises
                // every band's divisor.
                if (Debug.isDebugBuild)
                {
                    audioProfile = _freqBandHighest[i];
                    SetAudioProfile(_freqBandHighest[i]);

                    Debug.Log(SoundManager.instance.musicPlayer.clip.name + " needs to increase audio profile to: " + _freqBandHighest[i]);
                }
            }

            _audioBand[i] = (_freqBand[i] / _freqBandHighest[i]);
            // Mathf.Lerp and Color.Lerp in UpdateStripHeight clamp this ratio to the range 0 to 1.
            _audioBandBuffer[i] = (_bandBuffer[i] / _freqBandHighest[i]);
        }
    }
}
