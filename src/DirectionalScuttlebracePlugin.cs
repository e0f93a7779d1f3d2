/*
 * Loads when BepInEx creates the plugin and installs the DirectionalScuttlePatch prefix, postfix
 * and transpiler on HeroController.HeroDashPressed. Each step that cannot find what it needs logs
 * an error and returns without patching, so the game keeps its normal behaviour.
 */
using System;
using BepInEx;
using BepInEx.Logging;
using HarmonyLib;

[BepInPlugin(PluginGuid, PluginName, PluginVersion)]
public sealed class DirectionalScuttlebracePlugin : BaseUnityPlugin
{
    public const string PluginGuid = "io.garnoren.directionalscuttlebrace";
    public const string PluginName = "Directional Scuttlebrace";
    public const string PluginVersion = "1.0.0";

    private Harmony _harmony;

    private void Awake()
    {
        var heroControllerType = AccessTools.TypeByName("HeroController");
        if (heroControllerType == null)
        {
            Logger.LogError("Could not find HeroController. This game build may have changed.");
            return;
        }

        var target = AccessTools.Method(heroControllerType, "HeroDashPressed");
        if (target == null)
        {
            Logger.LogError("Could not find HeroController.HeroDashPressed. No patch was installed.");
            return;
        }

        // Runs before Patch so the static reflection fields are filled before the prefix can ever
        // execute.
        var shapeFailure = DirectionalScuttlePatch.Initialize(heroControllerType, Logger);
        if (shapeFailure != null)
        {
            Logger.LogError("Could not find " + shapeFailure + ". This game build may have changed; no patch was installed.");
            return;
        }

        // The plugin GUID serves as the Harmony ID for these patches.
        _harmony = new Harmony(PluginGuid);
        try
        {
            var patches = typeof(DirectionalScuttlePatch);
            // Installs all three patches in one call. If the transpiler throws, the exception
            // reaches the catch below.
            _harmony.Patch(
                target,
                prefix: new HarmonyMethod(AccessTools.Method(patches, nameof(DirectionalScuttlePatch.Prefix))),
                postfix: new HarmonyMethod(AccessTools.Method(patches, nameof(DirectionalScuttlePatch.Postfix))),
                transpiler: new HarmonyMethod(AccessTools.Method(patches, nameof(DirectionalScuttlePatch.Transpiler))));
            Logger.LogInfo("Directional Scuttlebrace loaded. Hold Left/Right + Down + Sprint to choose the scuttle direction.");
        }
        catch (Exception e)
        {
            // Also catches the transpiler's InvalidOperationException when the expected Left/Right
            // reads are not found.
            Logger.LogError("Failed to patch HeroController.HeroDashPressed. The game will keep vanilla behaviour. " + e);
        }
    }
}
