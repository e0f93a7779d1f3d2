/*
 * Runs the plugin's job through Awake on the game's stand-in, and the error paths that keep a
 * wrong game build unpatched. One class, so its tests never run at the same time: Initialize
 * rewrites the patch's static state, and Harmony patches the whole process.
 */
using System;
using System.Reflection;
using System.Reflection.Emit;
using HarmonyLib;
using Xunit;

public sealed class DirectionalScuttlebraceTests
{
    [Fact]
    public void AwakeLetsDownWithLeftOrRightChooseTheCrouchingDash()
    {
        var hero = new HeroController();
        typeof(DirectionalScuttlebracePlugin).GetMethod("Awake", BindingFlags.Instance | BindingFlags.NonPublic)
            .Invoke(new DirectionalScuttlebracePlugin(), null);

        // Returns (moved right, facing right) for one dash press.
        (bool, bool) Press(bool down, bool left, bool right, bool equipped)
        {
            var actions = hero.inputHandler.inputActions;
            actions.Down.IsPressed = down;
            actions.Left.IsPressed = left;
            actions.Right.IsPressed = right;
            GlobalSettings.Gameplay.ScuttleCharmTool.IsEquipped = equipped;
            hero.HeroDashPressed();
            return (hero.MovedRight, hero.FacingRight);
        }

        Assert.Equal((false, true), Press(down: true, left: true, right: false, equipped: true));
        Assert.Equal((true, false), Press(down: true, left: false, right: true, equipped: true));
        // Unequipped, or both directions held: the unpatched method faces from Left/Right itself.
        Assert.Equal((false, false), Press(down: true, left: true, right: false, equipped: false));
        Assert.Equal((false, true), Press(down: true, left: true, right: true, equipped: true));
        // After a directional press the override is gone, so a plain Left faces left again.
        Press(down: true, left: true, right: false, equipped: true);
        Assert.Equal((false, false), Press(down: false, left: true, right: false, equipped: true));
    }

    [Fact]
    public void InitializeNamesTheFirstMissingMember()
    {
        Assert.Equal("HeroController.inputHandler", DirectionalScuttlePatch.Initialize(typeof(object), null));
    }

    [Fact]
    public void TranspilerRefusesABodyWithoutExactlyTwoHorizontalReads()
    {
        var isPressed = AccessTools.PropertyGetter(typeof(PlayerAction), "IsPressed");
        var body = new[]
        {
            new CodeInstruction(OpCodes.Ldfld, AccessTools.Field(typeof(HeroActions), "Left")),
            new CodeInstruction(OpCodes.Callvirt, isPressed),
            new CodeInstruction(OpCodes.Ldfld, AccessTools.Field(typeof(HeroActions), "Down")),
            new CodeInstruction(OpCodes.Callvirt, isPressed),
        };

        Assert.Throws<InvalidOperationException>(() => DirectionalScuttlePatch.Transpiler(body));
    }
}
