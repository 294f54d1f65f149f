// Console reads the parity: an odd (bottom) value puts the newest line last.
public enum ConsoleAligment
{
    LeftTop = 0,
    LeftBottom = 1,
    RightTop = 2,
    RightBottom = 3
}
