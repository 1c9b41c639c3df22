/*
 * Shakes its own transform for level commands. It swings the local position along a sine wave, up
 * or right, around the position captured in Awake, then puts it back. A sync shake sets
 * LevelManager.ready when it finishes. An async shake stores its command index in _shakeAsyncLin
 * and hands it to LevelManager.RemoveAsyncLin when it ends or is replaced.
 */
using UnityEngine;
using System.Collections;

public class VFX : MonoBehaviour
{
    public static VFX instance;
    public float strength;
    public float shakePeriod;

    Vector3 _iPosition;
    IEnumerator _shakeCoroutine;
    int _shakeAsyncLin = -2; // Level文件的VFX位置

    struct VFXCommand
    {
        public bool sync;
        public string type;
        public float duration;

        /// <summary>
        /// Reads command[1] as the sync flag (true unless it parses as a bool), command[2] as the
        /// type, and command[3] as the duration (0.5 if it fails to parse). Fewer than four
        /// elements throws.
        /// </summary>
        public VFXCommand(string[] command)
        {
            if (!bool.TryParse(command[1], out sync)) sync = true;
            type = command[2];
            if (!float.TryParse(command[3], out duration)) duration = 0.5f;
        }
    }

    void Awake()
    {
        if (instance == null)
        {
            instance = this;
            _iPosition = transform.localPosition;
        }
        else Destroy(gameObject);
    }

    public void VFXControl(string[] command, int index)
    {
        VFXCommand vfxCommand = new VFXCommand(command);
        if (vfxCommand.type == "ShakeVer" || vfxCommand.type == "ShakeHor")
        {
            // A new shake replaces the one already running, and releases its async line.
            if (_shakeCoroutine != null) StopCoroutine(_shakeCoroutine);
            LevelManager.RemoveAsyncLin(_shakeAsyncLin);
            if (!vfxCommand.sync) _shakeAsyncLin = index;
            _shakeCoroutine = ShakeCoroutine(vfxCommand.duration, vfxCommand.sync, vfxCommand.type);
            StartCoroutine(_shakeCoroutine);
        }
        else if (Debug.isDebugBuild) Debug.Log("Unknown VFX at: " + index);
    }

    IEnumerator ShakeCoroutine(float duration, bool sync, string mode)
    {
        transform.localPosition = _iPosition;
        // When effects are being skipped there is no motion, but the position is still reset and
        // completion is still signalled.
        if (!LevelManager.instance.SkippingVFX())
        {
            // speed equals 2π/shakePeriod, so one full sine cycle takes shakePeriod seconds. For
            // example, shakePeriod 0.1 gives about 62.8 rad/s, and with strength 0.2 the object
            // swings ±0.2 units ten times a second.
            float timeCount = 0, speed = 1f / (shakePeriod / Mathf.PI / 2); // 计算移动速度
            Vector3 movement = mode == "ShakeVer" ? Vector3.up : Vector3.right; // 计算震动方向

            while (timeCount < duration)
            {
                transform.localPosition = _iPosition + movement * Mathf.Sin(timeCount * speed) * strength;
                timeCount += Time.deltaTime;

                // After each frame the loop waits while LevelManager.pause is set, so pause time
                // does not count toward duration.
                yield return null;

                while (LevelManager.pause) yield return null;
            }
        }

        transform.localPosition = _iPosition;
        if (sync) LevelManager.ready = true;
        else LevelManager.RemoveAsyncLin(_shakeAsyncLin);
    }
}
