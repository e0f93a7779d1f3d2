/*
 * Lets Down plus Left or Right choose the direction of the crouching dash in
 * HeroController.HeroDashPressed, but only while the ScuttleCharmTool reports IsEquipped.
 * Initialize resolves every game member by reflection before the method is patched. The Prefix
 * picks a facing and sets a shared static flag. The transpiled Left/Right reads inside the method
 * see that flag and report false, so the original code cannot change the facing again. The Postfix
 * clears the flag after the original method returns.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Reflection.Emit;
using BepInEx.Logging;
using HarmonyLib;

internal static class DirectionalScuttlePatch
{
    private static ManualLogSource _logger;
    /// <summary>
    /// True only between a Prefix that forced a facing and the matching Postfix;
    /// HorizontalGuardIsPressed reads it.
    /// </summary>
    private static bool _directionalOverride;
    /// <summary>
    /// Limits the failure warning to the first exception, since the prefix runs on every dash
    /// press.
    /// </summary>
    private static bool _warnedOnce;
    private static FieldInfo _inputHandlerField;
    private static FieldInfo _inputActionsField;
    private static FieldInfo _downField;
    private static FieldInfo _leftField;
    private static FieldInfo _rightField;
    private static MethodInfo _isPressedGetter;
    private static MethodInfo _faceLeft;
    private static MethodInfo _faceRight;
    private static MethodInfo _scuttleToolGetter;
    private static MethodInfo _isEquippedGetter;

    /// <summary>
    /// Returns the name of the first member it cannot resolve, or null once all fields are set.
    /// Prefix dereferences these fields without checks, so patching must wait until this returns
    /// null.
    /// </summary>
    public static string Initialize(Type heroControllerType, ManualLogSource logger)
    {
        _logger = logger;
        _inputHandlerField = AccessTools.Field(heroControllerType, "inputHandler");
        if (_inputHandlerField == null)
            return "HeroController.inputHandler";

        _inputActionsField = AccessTools.Field(_inputHandlerField.FieldType, "inputActions");
        if (_inputActionsField == null)
            return "InputHandler.inputActions";

        Type actionsType = _inputActionsField.FieldType;
        _downField = AccessTools.Field(actionsType, "Down");
        _leftField = AccessTools.Field(actionsType, "Left");
        _rightField = AccessTools.Field(actionsType, "Right");
        if (_downField == null || _leftField == null || _rightField == null)
            return "HeroActions.Down/Left/Right";

        _isPressedGetter = AccessTools.PropertyGetter(_downField.FieldType, "IsPressed");
        if (_isPressedGetter == null)
            return "IsPressed on " + _downField.FieldType.Name;

        _faceLeft = AccessTools.Method(heroControllerType, "FaceLeft", Type.EmptyTypes);
        _faceRight = AccessTools.Method(heroControllerType, "FaceRight", Type.EmptyTypes);
        if (_faceLeft == null || _faceRight == null)
            return "HeroController.FaceLeft/FaceRight";

        Type gameplayType = heroControllerType.Assembly.GetType("GlobalSettings.Gameplay");
        if (gameplayType == null)
            return "GlobalSettings.Gameplay";

        _scuttleToolGetter = AccessTools.PropertyGetter(gameplayType, "ScuttleCharmTool");
        // The getter is later invoked with a null target, so only a static property is accepted.
        if (_scuttleToolGetter == null || !_scuttleToolGetter.IsStatic)
            return "GlobalSettings.Gameplay.ScuttleCharmTool";

        _isEquippedGetter = AccessTools.PropertyGetter(_scuttleToolGetter.ReturnType, "IsEquipped");
        if (_isEquippedGetter == null)
            return "IsEquipped on " + _scuttleToolGetter.ReturnType.Name;

        return null;
    }

    public static void Prefix(object __instance)
    {
        // Cleared first so a true flag left behind, for example by a call whose Postfix never ran,
        // cannot suppress input on this call.
        _directionalOverride = false;
        try
        {
            object inputHandler = _inputHandlerField.GetValue(__instance);
            if (inputHandler == null)
                return;

            object actions = _inputActionsField.GetValue(inputHandler);
            if (actions == null)
                return;

            // Without Down held or the charm equipped, the method runs unchanged.
            if (!IsPressed(_downField.GetValue(actions)) || !IsScuttlebraceEquipped())
                return;

            bool left = IsPressed(_leftField.GetValue(actions));
            bool right = IsPressed(_rightField.GetValue(actions));
            // Left held and Right released gives left=true, right=false, so FaceRight is invoked.
            // Both held or neither held leaves the original behaviour.
            if (left == right)
                return;

            (left ? _faceRight : _faceLeft).Invoke(__instance, null);
            // Set only after the facing call succeeds; if Invoke throws, the catch keeps the flag
            // false.
            _directionalOverride = true;
        }
        catch (Exception e)
        {
            _directionalOverride = false;
            if (!_warnedOnce)
            {
                _warnedOnce = true;
                _logger?.LogWarning("Could not read Scuttlebrace input; using vanilla behaviour. " + e);
            }
        }
    }

    public static void Postfix()
    {
        // Returns the transpiled Left/Right reads to normal input for every later call.
        _directionalOverride = false;
    }

    /// <summary>
    /// Rewrites each `ldfld Left` or `ldfld Right` that is directly followed by `callvirt
    /// get_IsPressed` into a call to HorizontalGuardIsPressed.
    /// </summary>
    public static IEnumerable<CodeInstruction> Transpiler(IEnumerable<CodeInstruction> instructions)
    {
        var code = instructions.ToList();
        var guard = AccessTools.Method(typeof(DirectionalScuttlePatch), nameof(HorizontalGuardIsPressed));
        int patchedChecks = 0;

        // Starts at 1 because each match also inspects the previous instruction.
        for (int i = 1; i < code.Count; i++)
        {
            if (code[i].opcode != OpCodes.Callvirt || !(code[i].operand is MethodInfo { Name: "get_IsPressed" }))
                continue;
            if (code[i - 1].opcode != OpCodes.Ldfld || !(code[i - 1].operand is FieldInfo field))
                continue;
            if (field.Name != "Left" && field.Name != "Right")
                continue;

            // Redirect only these boolean control reads. The replacement preserves
            // their stack contract: object control -> bool.
            code[i].opcode = OpCodes.Call;
            code[i].operand = guard;
            patchedChecks++;
        }

        // Any count other than 2 throws. Harmony.Patch then fails, and the plugin's catch keeps
        // the original method.
        if (patchedChecks != 2)
        {
            throw new InvalidOperationException(
                "Expected to patch the Left and Right input checks in HeroDashPressed, but found " +
                patchedChecks + ". This Assembly-CSharp build may have changed; refusing to install a partial patch.");
        }

        return code;
    }

    public static bool HorizontalGuardIsPressed(object inputControl)
    {
        // While the override is active, both horizontal inputs read as not pressed.
        return !_directionalOverride && IsPressed(inputControl);
    }

    private static bool IsScuttlebraceEquipped()
    {
        // A null tool counts as not equipped.
        object tool = _scuttleToolGetter.Invoke(null, null);
        return tool != null && (bool)_isEquippedGetter.Invoke(tool, null);
    }

    private static bool IsPressed(object inputControl)
    {
        return inputControl != null && (bool)_isPressedGetter.Invoke(inputControl, null);
    }
}
