/*
 * Plays the game from standard input: it registers the scenes, queues build index 0 and runs one
 * frame so the menu gets built, then handles one line at a time until input ends or
 * Application.quitting fires.
 */
using System;
using System.Globalization;
using UnityEngine;
using UnityEngine.SceneManagement;

// Plays the game from typed commands, one a line: wait S, press KEY, hold AXIS V, click OBJECT METHOD [ARG], show.
Escenas.Registrar();
SceneManager.LoadScene(0);
Engine.Frame();
bool quit = false;
Application.quitting += () => quit = true;
string line;
while (!quit && (line = Console.ReadLine()) != null)
{
    string[] words = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
    string command = words.Length > 0 ? words[0] : "";
    float number = 0;
    // The number is the last word, read with the invariant culture so "0.5" parses the same under
    // any locale.
    bool hasNumber = words.Length > 1 && float.TryParse(words[^1], NumberStyles.Float, CultureInfo.InvariantCulture, out number);
    if (command == "wait" && words.Length == 2 && hasNumber)
        Engine.Run(number);
    else if (command == "press" && words.Length == 2)
    {
        // IsDefined rejects numeric text such as "42", which Enum.TryParse accepts.
        if (Enum.TryParse(words[1], out KeyCode key) && Enum.IsDefined(key)) Input.Press(key);
        else Console.WriteLine("Unknown key: " + words[1]);
    }
    else if (command == "hold" && words.Length == 3 && hasNumber)
        Input.Hold(words[1], number);
    else if (command == "click" && (words.Length == 3 || words.Length == 4))
    {
        GameObject target = GameObject.Find(words[1]);
        if (target == null) Console.WriteLine("Unknown object: " + words[1]);
        else target.SendMessage(words[2], words.Length == 4 ? words[3] : null);
    }
    else if (command == "show" && words.Length == 1)
    {
        foreach (GameObject o in Engine.Objects)
            if (o.activeInHierarchy && o.tag != "Untagged") Console.WriteLine(o.name + " " + o.tag + " " + o.transform.position);
    }
    else if (command != "")
        Console.WriteLine("Unknown command: " + line);
}
