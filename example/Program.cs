/*
 * Starts the plugin as the loader does, on the game's stand-in: creates the hero, creates the
 * plugin and calls its Awake. Then each line of standard input is one dash press, naming the
 * controls held (down, left, right) and "equipped" for the Scuttlebrace; each prints where the
 * hero moved and faces.
 */
using System;
using System.Linq;
using System.Reflection;

// Created first, so that the game's assembly is loaded when Awake looks for HeroController.
var hero = new HeroController();
typeof(DirectionalScuttlebracePlugin).GetMethod("Awake", BindingFlags.Instance | BindingFlags.NonPublic)
    .Invoke(new DirectionalScuttlebracePlugin(), null);

string line;
while ((line = Console.ReadLine()) != null)
{
    var held = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
    var actions = hero.inputHandler.inputActions;
    actions.Down.IsPressed = held.Contains("down");
    actions.Left.IsPressed = held.Contains("left");
    actions.Right.IsPressed = held.Contains("right");
    GlobalSettings.Gameplay.ScuttleCharmTool.IsEquipped = held.Contains("equipped");
    hero.HeroDashPressed();
    Console.WriteLine("moved " + (hero.MovedRight ? "right" : "left") + ", facing " + (hero.FacingRight ? "right" : "left"));
}
