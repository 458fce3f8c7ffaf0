// The console start: one command a line on standard input, the screen after each on standard output.
using System;

Game game = new Game();
string line;
while ((line = Console.ReadLine()) != null)
{
    Console.WriteLine("> " + line);
    try
    {
        Console.Write(game.Do(line));
    }
    catch (Exception e)
    {
        Console.Error.WriteLine(e); //Unity logs an exception from a script and goes on
    }
    Console.WriteLine(game.Screen());
}
