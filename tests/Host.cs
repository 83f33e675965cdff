using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;
using Verse;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>Starts the mod once, as the example does, with an empty config folder.</summary>
static class Host
{
    public static readonly string ModFolder = Path.GetFullPath(Path.Combine(AppContext.BaseDirectory, "../../../.."));
    public static readonly Mod Mod;
    public static readonly string FirstWindow;

    static Host()
    {
        Game.ConfigFolder = Directory.CreateTempSubdirectory().FullName;
        Mod = Game.Start(ModFolder).Single();
        FirstWindow = Open(Mod);
    }

    /// <summary>Draws the mod's settings window and returns the screen's lines.</summary>
    public static string Open(Mod mod, float? drag = null)
    {
        var screen = new StringWriter();
        var console = Console.Out;
        Console.SetOut(screen);
        Listing_Standard.draggedTo = drag;
        mod.DoSettingsWindowContents(new Rect());
        Console.SetOut(console);
        return screen.ToString();
    }

    public static List<ThingDef> Defs(string names) => names.Split(',').Select(DefDatabase<ThingDef>.GetNamed).ToList();
}
