/*
 * Fades a logo in, holds it, then fades it out while the title scene loads in the background.
 * Awake starts one coroutine that owns the sequence and the pending load, and activates the scene
 * only after the fade-out.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;

public class SplashScreen : MonoBehaviour
{
    public Image logoImage;
    public float fadeInDuration;
    public float stayDuration;
    public float fadeOutDuration;

    private Color _clrWht = new Color(1, 1, 1, 0);

    private AsyncOperation load;



    void Awake()
    {
        StartCoroutine(SplashScreenCoroutine());
    }

    IEnumerator SplashScreenCoroutine()
    {
        logoImage.color = _clrWht;

        float progress = 0f;

        // Fade in
        float speed = 1 / fadeInDuration;
        // With fadeInDuration 2, speed is 0.5, so progress reaches 1 after about two seconds.
        while (progress < 1f)
        {
            // increase progress
            progress += Time.deltaTime * speed;

            // apply the new progress amount as alpha
            logoImage.color = Color.Lerp(_clrWht, Color.white, progress);

            // allow the program to skip this single frame
            yield return null;

            // Loading starts once, after the first faded frame, with activation held back so the
            // title scene cannot replace the splash early.
            if (load == null)
            {
                load = SceneManager.LoadSceneAsync("TitleLevel");
                load.allowSceneActivation = false;
            }
        }

        // Stay
        yield return new WaitForSeconds(stayDuration);

        // Fade out
        progress = 0f;
        speed = 1 / fadeOutDuration;

        // While activation is disabled, Unity's load progress stops at 0.9, so passing 0.88 means
        // loading is finished apart from activation.
        while (load.progress < 0.88f)
        {
            yield return null;
        }

        while (progress < 1f)
        {
            // increase progress
            progress += Time.deltaTime * speed;

            // apply the new progress amount as alpha
            logoImage.color = Color.Lerp(Color.white, _clrWht, progress);

            yield return null;
        }

        load.allowSceneActivation = true;
    }
}
