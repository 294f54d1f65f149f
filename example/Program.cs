// The start: does the Unity player's part on the engine stand-in. A 450x800 screen, scene 0 loaded, then each
// line of standard input is a command; simulated time passes only by `wait`:
//   wait S | tap PATH | type PATH TEXT | select PATH N | size W H | show [PATH] | quit
// It ends on quit, at the end of input, or when the game calls Application.Quit.
using System.Globalization;
using UnityEngine;
using UnityEngine.UI;

public static class Program
{
    public static void Main()
    {
        Engine.Reset();
        Scenes.Register();
        Engine.LoadScene(0);
        string line;
        while (!Engine.QuitRequested && (line = System.Console.ReadLine()) != null)
        {
            if (!Execute(line))
                break;
        }
    }

    // Runs one command; false for quit. Problems are printed as one "error:" line.
    public static bool Execute(string line)
    {
        line = line.Trim();
        int space = line.IndexOf(' ');
        string command = space < 0 ? line : line.Substring(0, space);
        string arg = space < 0 ? string.Empty : line.Substring(space + 1).Trim();
        try
        {
            switch (command)
            {
                case "":
                    break;
                case "quit":
                    return false;
                case "wait":
                    Engine.Run(Number(arg));
                    break;
                case "tap":
                    Engine.Tap(Need(arg));
                    break;
                case "type":
                    space = arg.IndexOf(' ');
                    InputField input = Need(space < 0 ? arg : arg.Substring(0, space)).GetComponent<InputField>();
                    if (input == null)
                        throw new System.Exception("no input field at " + arg);
                    input.text = space < 0 ? string.Empty : arg.Substring(space + 1);
                    break;
                case "select":
                    space = arg.LastIndexOf(' ');
                    Dropdown dropdown = Need(arg.Substring(0, space)).GetComponent<Dropdown>();
                    if (dropdown == null)
                        throw new System.Exception("no dropdown at " + arg.Substring(0, space));
                    dropdown.value = (int)Number(arg.Substring(space + 1));
                    break;
                case "size":
                    string[] size = arg.Split(' ');
                    Screen.SetResolution((int)Number(size[0]), (int)Number(size[1]), false);
                    break;
                case "show":
                    var lines = Scenes.Show(arg);
                    if (lines == null)
                        throw new System.Exception("no object at " + arg);
                    foreach (string shown in lines)
                        System.Console.WriteLine(shown);
                    break;
                default:
                    throw new System.Exception("unknown command " + command);
            }
        }
        catch (System.Exception e)
        {
            System.Console.WriteLine("error: " + line + ": " + e.Message);
        }
        return true;
    }

    static GameObject Need(string path)
    {
        GameObject go = Scenes.Find(path);
        if (go == null)
            throw new System.Exception("no object at " + path);
        return go;
    }

    static float Number(string text)
    {
        return float.Parse(text, CultureInfo.InvariantCulture);
    }
}
