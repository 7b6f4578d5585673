using System;
using UnityEngine;

/// <summary>The host: loads the menu, then runs the typed commands until quit or the end of input.</summary>
public static class Program
{
    public static void Main()
    {
        Game.Boot();
        string line;
        while (!Host.quit && (line = Console.ReadLine()) != null) Game.Execute(line);
    }
}
