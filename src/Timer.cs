using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The countdown bar: Value 1 is full and 0 is empty.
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
			fill.fillAmount = value;
		}
	}
}
