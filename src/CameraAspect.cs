/*
 * Picks from supportedAspect the ratio closest to the current screen aspect and fits every target
 * camera's viewport to it, leaving bars at the edges. It raises onAspectRatioChanged when the
 * choice changes, and raises onResize at the end of the frame. Update polls Screen.width and
 * Screen.height and calls OnScreenSizeChanged on any change. OnEnable forces a call so that
 * listeners always receive the current ratio.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;


[System.Serializable]
public class AspectRatio
{
    public float Width  = 16;
    public float Height = 9;

    public AspectRatio(int _width, int _height)
    {
        Width  = _width;
        Height = _height;
    }

    /// <summary>
    /// Width over Height, so 9:16 gives 0.5625; a zero Height gives 0.
    /// </summary>
    public float Aspect
    {
        get
        {
            if (Height == 0)
                return 0;
            return Width / Height;
        }
    }

}

public class CameraAspect : MonoBehaviour
{
    public static CameraAspect  instance = null;
    [HideInInspector]
    public int currentAspectRatioIndex = 0;
    public List<Camera> targetCameras = new List<Camera>();

    /// <summary>
    /// The defaults are portrait ratios: 0.5625, 0.625 and 0.75.
    /// </summary>
    public List<AspectRatio> supportedAspect = new List<AspectRatio>(new AspectRatio[] { new AspectRatio(9 , 16), new AspectRatio(10, 16), new AspectRatio(3, 4) });

    private float lastWidth;
    private float lastHeight;

    public Event_int_int        onResize = new Event_int_int();
    public Event_AspectRation   onAspectRatioChanged = new Event_AspectRation();

    [System.Serializable]
    public class Event_int_int : UnityEngine.Events.UnityEvent<int, int>
    {
    }

    [System.Serializable]
    public class Event_AspectRation : UnityEngine.Events.UnityEvent<AspectRatio>
    {
    }

    public CameraAspect()
    {
        // The last instance constructed or enabled wins, and DoResize uses it.
        instance = this;
    }

    void OnEnable()
    {
        instance = this;
        OnScreenSizeChanged(true);
    }

    void Start()
    {
        // Start runs after OnEnable, so this resets the index chosen there. The first Update still
        // sees a size change, because lastWidth and lastHeight start at 0.
        currentAspectRatioIndex = 0;
    }

    void Update()
    {
        if (Screen.width != lastWidth || Screen.height != lastHeight)
        {
            lastWidth = Screen.width;
            lastHeight = Screen.height;
            OnScreenSizeChanged();
        }
    }
        
    public void OnScreenSizeChanged(bool _forceCall = false)
    {
        if (supportedAspect.Count > 0)
        {
            float width = Screen.width;
            float height = Screen.height;
            float aspect = width / height;
            
            // Get Ratio
            int index = currentAspectRatioIndex;

            // The search starts from the current index and switches only on a strictly smaller
            // difference, so ties keep the current ratio. A 768x1024 screen (0.75) picks 3:4.
            for (int i = 0; i < supportedAspect.Count; i++)
            {
                float currentAspectDiff = Mathf.Abs(aspect - supportedAspect[i].Aspect);
                float lastAspectDiff    = Mathf.Abs(aspect - supportedAspect[index].Aspect);
                
                if (currentAspectDiff < lastAspectDiff)
                    index = i;
            }

            

            // Ratio Has Been Changed
            if (index != currentAspectRatioIndex || _forceCall )
            {
                currentAspectRatioIndex = index;
                onAspectRatioChanged.Invoke(supportedAspect[currentAspectRatioIndex]);
            }

            // Apply To Cameras
            float targetRatio = supportedAspect[currentAspectRatioIndex].Aspect;
            Rect rect = new Rect(0f, 0f, 1f, 1f);

            // A 0.5625 screen with a 0.625 target gives scale 0.9: a viewport 0.9 high starting at
            // 0.05, with equal bars above and below.
            float scale = aspect / targetRatio;

            if (aspect < targetRatio)
            {// Wider
                rect.Set(0f, (1f - scale) / 2f, 1f, scale);
            }
            else if (aspect > targetRatio)
            {// Narrower
                // A 0.8 screen with a 0.75 target gives scale 0.9375: a viewport 0.9375 wide
                // starting at 0.03125.
                scale = targetRatio / aspect;
                rect.Set((1f - scale) / 2f, 0f, scale, 1f);
            }
            else
            {
                //fullscreen
                rect.Set(0f, 0f, 1f, 1f);
            }

            for (int i = 0; i < targetCameras.Count; i++)
            {
                if  (targetCameras[i] != null)
                {
                    targetCameras[i].aspect = targetRatio;
                    targetCameras[i].rect = rect;
                }
            }

        }

        // onResize fires even when no ratio is supported, after one end-of-frame wait.
        CallFrameDelay(1, () => {

            onResize.Invoke(Screen.width, Screen.height);
            
        });
        
    }

    void CallFrameDelay(int _delay, System.Action _callBack)
    {
        StartCoroutine( Wait(_delay, _callBack));
    }

    IEnumerator Wait(int _delay, System.Action _callBack)
    {
        // Waits for _delay end-of-frame points; a _delay of 0 runs the callback immediately.
        for (int i = 0; i < _delay; i++)
            yield return new WaitForEndOfFrame();

        if (_callBack != null)
            _callBack();
        
    }

    /// <summary>
    /// Force Resize
    /// </summary>
    public static void DoResize()
    {
        // Needs an instance; with none, this throws.
        instance.OnScreenSizeChanged();
    }
}
