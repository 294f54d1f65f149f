/// <summary>
/// Five plain enums, each numbered from 0 in declaration order, so MessageResult.Ok is 0 and Cancel
/// is 5.
/// </summary>
public enum MessageAnchor
{
	Top,
	Bottom,
	Left,
	Right
}

public enum MessageButtons
{
	Ok,
	YesNo,
	YesNoCancel,
	RetryAbortCancel
}

public enum MessageResult
{
	Ok,
	Yes,
	No,
	Abort,
	Retry,
	Cancel
}

public enum MessageCustomResult
{
	Button1,
	Button2,
	Button3
}

public enum LayoutMode
{
	Horizontal,
	Vertical,
	AutoByScreenSize,
	AutoByTargetSize
}
