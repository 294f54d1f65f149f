/// <summary>
/// Two ad kinds: Skipable is 0 and Rewarded is 1, by declaration order.
/// </summary>
public enum AdsType
{
	Skipable,
	Rewarded
}
