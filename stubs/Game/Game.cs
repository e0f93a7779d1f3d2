/*
 * Stand-in for the game's Assembly-CSharp, which cannot be had here. It holds only what the
 * plugin looks up by reflection, under the same names, and a HeroDashPressed that faces from the
 * Left/Right input, then dashes: away from the facing in a crouching dash (Down held with the
 * Scuttlebrace equipped), else the way the hero faces.
 */
using System.Runtime.CompilerServices;

public sealed class PlayerAction
{
    public bool IsPressed { get; set; }
}

public sealed class HeroActions
{
    public PlayerAction Down = new PlayerAction();
    public PlayerAction Left = new PlayerAction();
    public PlayerAction Right = new PlayerAction();
}

public sealed class InputHandler
{
    public HeroActions inputActions = new HeroActions();
}

public sealed class HeroController
{
    public InputHandler inputHandler = new InputHandler();

    public bool FacingRight { get; private set; }

    public bool MovedRight { get; private set; }

    public void FaceLeft() => FacingRight = false;

    public void FaceRight() => FacingRight = true;

    // A copy the JIT inlined into a caller would not see the Harmony patch.
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void HeroDashPressed()
    {
        // Each read compiles to ldfld Left/Right then callvirt get_IsPressed, the pair the
        // plugin's transpiler rewrites.
        if (inputHandler.inputActions.Right.IsPressed)
            FaceRight();
        else if (inputHandler.inputActions.Left.IsPressed)
            FaceLeft();

        bool crouching = inputHandler.inputActions.Down.IsPressed && GlobalSettings.Gameplay.ScuttleCharmTool.IsEquipped;
        MovedRight = crouching ? !FacingRight : FacingRight;
    }
}

public sealed class ScuttlebraceTool
{
    public bool IsEquipped { get; set; }
}

namespace GlobalSettings
{
    public static class Gameplay
    {
        public static ScuttlebraceTool ScuttleCharmTool { get; } = new ScuttlebraceTool();
    }
}
