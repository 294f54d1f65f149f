/*
 * Runs the boot scene. It sets global options, styles the shared progress and message screens,
 * plays a staged logo intro and loads scene 1 in the background. Scene 1 is held back until its
 * load reaches the pause point and the intro has set isFinish. The progress bar is then completed
 * and the scene is activated.
 */
using System.Collections;
using UnityEngine;
using static Extensions.Coroutines;
using UnityEngine.SceneManagement;
using UnityEngine.Rendering;
using UnityEngine.UI;
using System;

public class Loader : MonoBehaviour
{
    
    public Font font;

    public Sprite buttonSpirte;
    public Sprite indicatorSprite;
    public ColorBlock buttonColors;

    public Interpolation inter;

    public Image glow;
    public Image logo;
    public Image glowLogo;
    public Image mask;

    public Material defaultUI;
    public bool isFinish;
    public AudioClip logoClip;

    public Sprite whieSprite;

    private IEnumerator Start()
    {
        // Unpauses audio and keeps the screen from sleeping for the whole app.
        AudioListener.pause = false;

        Screen.sleepTimeout = SleepTimeout.NeverSleep;

        AdsManager.loadingFont = font;

        Graphics.activeTier = GraphicsTier.Tier1;

        ColorMask.MaskSprite = whieSprite;
        ColorMask.ImageMaterial = defaultUI;
        Console.Background = whieSprite;

        // Intro animation lasting 1.5 seconds from 0 to 1; OnInterRun drives every stage from its
        // progress.
        inter = new Interpolation(1.5f, 0f, 1f, true);
        inter.onProgress.AddEventListener(OnInterRun);
        inter.Start();

        Console.FontFamily = font;
        Console.ShowFPS = false;
        Console.ShowLog = false;

        // The language is set before the progress screen texts below, so those texts use the
        // chosen language.
        Languages.SetLanguage((SystemLanguage)Languages.LoadLanguage());
        
        // ProgressScreen style init
        ProgressScreen.MessageTextStyle.FontFamily = font;
        ProgressScreen.TitleTextStyle.FontFamily = font;
        ProgressScreen.BackgroundColor = new Color(0, 0, 0, 0.75f);
        ProgressScreen.Progress = -1;
        ProgressScreen.TitleText = Languages.Get("text_loading");
        ProgressScreen.MessageText = Languages.Get("text_wait");
        ProgressScreen.IndicatorSprite = indicatorSprite;
        ProgressScreen.indicatorColor1 = new Color(0, 1, 0, 0.25f);
        ProgressScreen.indicatorColor2 = new Color(0, 1, 0, 0.75f);
        ProgressScreen.ProgressBarSize = new Vector2(300, 30);
        ProgressScreen.ProgressBarValueColor = new Color(0, 0.6f, 0);
        ProgressScreen.ProgressBarBorderSize = new Vector2(7, 7);

        // MessageScreen style init
        MessageScreen.ButtonsLayoutMode = LayoutMode.Vertical;
        MessageScreen.TargetResolution = new Vector2(450, 800);
        ProgressScreen.TargetResolution = new Vector2(450, 800);
        ProgressScreen.ProgressBarBorderSize = new Vector2(2, 2);
        MessageScreen.MessageTextStyle.FontFamily = font;
        MessageScreen.ButtonTextStyle.FontFamily = font;
        MessageScreen.ButtonSprite = buttonSpirte;
        MessageScreen.ButtonColors = buttonColors;
        MessageScreen.ButtonSize = new Vector2(350, 90);
        MessageScreen.BackgroundColor = new Color(0, 0, 0, 0.65f);

        // With allowSceneActivation false, Unity holds the load at progress 0.9 until activation
        // is allowed.
        AsyncOperation sceneLoader = SceneManager.LoadSceneAsync(1, LoadSceneMode.Single);
        sceneLoader.allowSceneActivation = false;
        
        ProgressScreen.Progress = 0f;
        yield return new WaitForEndOfFrame();

        // Loops until the load holds at 0.9 and the intro has finished. The progress screen
        // appears only once the intro ends, and its bar follows the load every frame.
        while (!sceneLoader.progress.Equals(0.9f) || !isFinish)
        {
            if (isFinish && !ProgressScreen.IsShowing)
            {
                ProgressScreen.Show();
            }
            yield return new WaitForEndOfFrame();
            ProgressScreen.Progress = sceneLoader.progress;
        }
        ProgressScreen.Progress = 1f;
        // Holds the full bar for a quarter second of real time, unaffected by timeScale, before
        // hiding it and activating the scene.
        yield return new WaitForSecondsRealtime(0.25f);
        ProgressScreen.Hide();
        sceneLoader.allowSceneActivation = true;
    }

    /// <summary>
    /// Each stage, picked by sender.frame, maps the FastSlow progress from 0 to 1 onto one part of
    /// the intro.
    /// </summary>
    private void OnInterRun(Interpolation sender)
    {
        float value = sender.FastSlow;
        switch (sender.frame)
        {
            case 0:
                // Stage 0 plays the logo sound when its progress reaches exactly 1.
                if (value == 1f)
                {
                    AudioSource.PlayClipAtPoint(logoClip, transform.position);
                }
                break;
            case 1:
                // The glow's anchors move from the top edge to the bottom while its pivot moves
                // the opposite way, so it sweeps from just above the screen to just below it. The
                // mask's top edge follows, so at 0.25 the mask covers the lower 75 percent.
                glow.rectTransform.pivot = new Vector2(0.5f, value);
                glow.rectTransform.anchorMin = new Vector2(0, 1 - value);
                glow.rectTransform.anchorMax = new Vector2(1, 1 - value);
                glow.rectTransform.anchoredPosition = Vector2.zero;

                mask.rectTransform.anchorMin = new Vector2(0, 0);
                mask.rectTransform.anchorMax = new Vector2(1, 1- value);
                mask.rectTransform.sizeDelta = new Vector2(0, 0);
                // At the end of this stage the duration changes from 1.5 to 1 second.
                if (value == 1f)
                    sender.duration = 1f;
                break;

            case 2:
                // Fades the logo glow from opaque green to transparent.
                glowLogo.color = Color.Lerp(new Color(0, 1, 0, 1), new Color(0, 1, 0, 0), value);
                break;

            case 3:
                // Fades the screen to opaque black through ColorMask. At the end it stops the
                // interpolation and sets isFinish, which releases the loading loop in Start.
                ColorMask.Set(Color.Lerp(new Color(0, 0, 0, 0), new Color(0, 0, 0, 1), value));
                if (value == 1f)
                {
                    sender.Stop();
                    isFinish = true;
                }
                break;
            default:
                break;
        }
    }
}
