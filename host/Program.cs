// The start of the game outside Unity: plays the Unity player's part (see Game and Scenes) and reads
// one command a line from standard input until the input ends or the game quits.
using System;
using UnityEngine;

Game.Echo = Console.WriteLine;
Game.Boot();
Commands.Frame();
string line;
while (!Player.QuitRequested && (line = Console.ReadLine()) != null)
{
    if (line.Trim().Length == 0) continue;
    Console.WriteLine("> " + line.Trim());
    string result = Game.Run(line);
    if (result.Length > 0) Console.WriteLine(result);
}
