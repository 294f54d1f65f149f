public enum LightState
{
	Normal,
	Highlighted,
	Selected,
	Hidden,
	Error,
	// The same value as Normal: Coord reads UnSelected where Game sets Normal.
	UnSelected = Normal
}

public enum LightAxis
{
	X,
	Y
}
