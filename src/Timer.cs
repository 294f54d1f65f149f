using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The countdown bar: Value 1 is full and 0 is empty. Without a fill set, the first Image found
/// in the children (or on this object) is used.
/// </summary>
public class Timer : MonoBehaviour
{
	public Image fill;

	private float _value = 1f;
	public float Value
	{
		get { return _value; }
		set
		{
			_value = value;
			if (fill == null)
				fill = GetComponentInChildren<Image>();
			fill.fillAmount = value;
		}
	}
}
