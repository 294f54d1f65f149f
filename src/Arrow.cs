/*
 * Points a UI arrow image at a target RectTransform and shows a caption beside it, following the
 * target each frame until it is hidden. Show sets the position, turns the image to face the chosen
 * side and places the caption, and it can start a repeating blink. Hide clears the target, hides
 * both parts and cancels all invokes. Other code reaches the component through the static
 * instance.
 */
using UnityEngine;
using UnityEngine.UI;

public class Arrow : MonoBehaviour {

    public static Arrow instance;

    Transform target;
	public Image image;
    public RectTransform msgGO;
    public Text msg;
	public Vector3 delta = new Vector3();

    /// <summary>
    /// Setting instance in the constructor means the most recently constructed Arrow is the one
    /// that instance refers to.
    /// </summary>
    public Arrow()
    {
        instance = this;
    }

    // Use this for initialization
    void Start () {
        msgGO.gameObject.SetActive(false);
        image.enabled = false;
	}
	
	// Update is called once per frame
	void Update () {
        if(target)
        {
            transform.position = target.position;
        }
	}

	public void Show(RectTransform _target, string _msg, float _textPosition, MessageAnchor _anchor = MessageAnchor.Bottom, bool _flash = true)
    {
        // Cancelling any earlier blink first keeps repeated Show calls from stacking several
        // repeating Flash invokes.
        CancelInvoke("Flash");
        transform.position = _target.position;
        target = _target;
        msgGO.gameObject.SetActive(true);
        image.enabled = true;
        if (_anchor == MessageAnchor.Bottom)
        {
			image.transform.rotation = Quaternion.Euler(0f,0f,0f);
        } else if (_anchor == MessageAnchor.Top)
        {
			image.transform.rotation = Quaternion.Euler(0f,0f, 180f);
        }
		else if (_anchor == MessageAnchor.Left)
        {
			image.transform.rotation = Quaternion.Euler(0f,0f, -90f);
        }
		else if (_anchor == MessageAnchor.Right)
        {
			image.transform.rotation = Quaternion.Euler(0f,0f, 90f);
        }
        // _textPosition is a fraction of the parent's height shared by the pivot and both anchors,
        // so 0 puts the caption at the bottom edge and 1 at the top, stretched across the full
        // width.
        msgGO.pivot = new Vector2(0.5f, _textPosition);
        msgGO.anchorMin = new Vector2(0.0f, _textPosition);
        msgGO.anchorMax = new Vector2(1.0f, _textPosition);
        msgGO.anchoredPosition = new Vector2();
        if (_flash)
        {
            // The blink starts after 1 second and then toggles the image every 0.5 seconds.
            InvokeRepeating("Flash", 1, 0.5f);
        }
        msg.text = _msg;
    }

    public void Hide()
    {
        target = null;
        msgGO.gameObject.SetActive(false);
        image.enabled = false;
		CancelInvoke();
    }

	public void Flash()
	{
		image.enabled = !image.enabled;
	}
}
