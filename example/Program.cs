// Plays the game's part: starts the game's stand-in on the mod's folder (the current one), opens
// the mod's settings window once and closes it, then absorbs one meal stack into another.
using System;
using System.Globalization;
using System.Linq;
using RimWorld;
using UnityEngine;
using Verse;

var rest = args.ToList();
int slider = rest.IndexOf("--slider");
if (slider >= 0)
{
    Listing_Standard.draggedTo = float.Parse(rest[slider + 1], CultureInfo.InvariantCulture);
    rest.RemoveRange(slider, 2);
}
ModsConfig.BiotechActive = rest.Remove("--biotech");
foreach (var mod in Game.Start("."))
{
    Console.WriteLine($"Mod settings: {mod.SettingsCategory()}");
    mod.DoSettingsWindowContents(new Rect());
    mod.WriteSettings();
}
if (rest.Count != 2)
{
    return 0;
}
var known = DefDatabase<ThingDef>.AllDefs.Where(def => def.ingredient != null).Select(def => def.defName).ToList();
var stacks = rest.Select(stack => stack.Split(',', StringSplitOptions.RemoveEmptyEntries)).ToList();
var unknown = stacks.SelectMany(names => names).FirstOrDefault(name => !known.Contains(name));
if (unknown != null)
{
    Console.WriteLine($"Unknown food {unknown}; known: {string.Join(", ", known)}");
    return 1;
}
var meals = stacks.Select(names =>
{
    var meal = new Thing(DefDatabase<ThingDef>.GetNamed("MealFine")).GetComp<CompIngredients>();
    meal.ingredients = names.Select(DefDatabase<ThingDef>.GetNamed).ToList();
    return meal;
}).ToList();
meals[0].PreAbsorbStack(meals[1].parent, 1);
Console.WriteLine($"Merged ingredients: {string.Join(", ", meals[0].ingredients.Select(def => def.defName))}");
return 0;
