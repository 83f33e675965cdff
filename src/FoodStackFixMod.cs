/*
 * Replaces how the game merges ingredient lists when two stacks of cooked food combine, so that up
 * to a configurable number of ingredient types survive. The mod constructor loads the saved limit
 * into a static field, which the settings slider edits and the merge prefix reads on every merge.
 * The static constructor applies every patch in this assembly at startup. The transpiler makes the
 * stack-absorb code pass the food's own def to the merge, and the prefix uses that def to find the
 * recipe and the food kind.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Reflection.Emit;
using RimWorld;
using Verse;
using HarmonyLib;
using UnityEngine;

namespace FoodStackFix
{
    public class FoodStackFix : Mod
    {
        public FoodStackFix(ModContentPack content) : base(content)
        {
            // Creating the settings object runs ExposeData, which loads the saved limit into the
            // static field before any merge reads it.
            this.GetSettings<FoodStackFixSetting>();
        }

        public override void DoSettingsWindowContents(Rect inRect)
        {
            var listing_standard = new Listing_Standard();
            listing_standard.Begin(inRect);
            listing_standard.Label("FoodStackFix.Slider".Translate() + FoodStackFixSetting.MaxStackIngredients.ToString());
            // Slider returns a float, so the cast truncates it; the result always stays within 3
            // to 10.
            FoodStackFixSetting.MaxStackIngredients = (int)listing_standard.Slider(
                FoodStackFixSetting.MaxStackIngredients,
                FoodStackFixSetting.MinStackIngredients,
                FoodStackFixSetting.MaxStackIngredientsLimit);
            listing_standard.End();
            base.DoSettingsWindowContents(inRect);
        }

        /// <summary>
        /// MOD设置菜单项名称
        /// </summary>
        public override string SettingsCategory()
        {
            return "FoodStackFix.Name".Translate();
        }
    }

    public class FoodStackFixSetting : ModSettings
    {
        /// <summary>
        /// Static, so the patch can read it without a settings instance; ExposeData saves and loads
        /// it under its own key, falling back to 3.
        /// </summary>
        public static int MaxStackIngredients = DefaultStackIngredients;

        public const int DefaultStackIngredients = 3;

        public const int MinStackIngredients = 3;

        public const int MaxStackIngredientsLimit = 10;

        public override void ExposeData()
        {
            Scribe_Values.Look(ref MaxStackIngredients, "MaxFoodStackIngredients", DefaultStackIngredients, false);
            base.ExposeData();
        }
    }

    [StaticConstructorOnStartup]
    public class Patcher
    {
        public static Harmony instance;

        static Patcher()
        {
            instance = new Harmony("WelriVex.FoodStackFix");
            instance.PatchAll(Assembly.GetExecutingAssembly());
        }
    }

    [HarmonyPatch(typeof(CompIngredients), "MergeIngredients")]
    static class CompIngredients_MergeIngredients_Patch
    {
        /// <summary>
        /// Returning false means the game's own merge never runs; the result is the in-place edit
        /// of destIngredients plus the lost flag.
        /// </summary>
        private static bool Prefix(List<ThingDef> destIngredients, List<ThingDef> srcIngredients, ref bool lostImportantIngredients, ThingDef defToMake)
        {
            lostImportantIngredients = false;
            var maxIngredients = FoodStackFixSetting.MaxStackIngredients;
            // Taken before merging so it can be compared with the trimmed list at the end.
            var foodKindForStacking = GetFoodKindForStacking(destIngredients, defToMake);
            foreach (var item in srcIngredients)
            {
                destIngredients.AddDistinct(item);
            }
            // Example: dest {A,B} plus src {B,C} gives {A,B,C}; with a limit of 3 nothing is
            // dropped.
            if (destIngredients.Count <= maxIngredients)
            {
                return false;
            }
            destIngredients.Shuffle();
            // The shuffle followed by a stable sort keeps the most-tagged types first and puts
            // equally tagged ones in random order.
            destIngredients.SortStable(MostTagsCmp);
            var recipeSlots = new List<IngredientCount>();
            var kept = new List<ThingDef>();
            if (defToMake != null)
            {
                var recipeDef = DefDatabase<RecipeDef>.AllDefs.FirstOrDefault(x => x.ProducedThingDef == defToMake);
                if (recipeDef != null)
                {
                    recipeSlots.AddRange(recipeDef.ingredients);
                }
            }
            bool tagged = true;
            foreach (var ingredient in destIngredients)
            {
                if (tagged)
                {
                    // Once one type has no merge tags this stays false, so only the leading run of
                    // tagged types from the sorted list counts as important.
                    tagged = ingredient.ingredient?.mergeCompatibilityTags?.Any() == true;
                }
                bool inRecipe = false;
                if (recipeSlots.Any())
                {
                    // Each recipe slot can claim only one type, because a matched slot is removed
                    // from the list.
                    var ingredientCount = recipeSlots.FirstOrDefault(x => x.filter.Allows(ingredient));
                    if (ingredientCount != null)
                    {
                        inRecipe = true;
                        recipeSlots.Remove(ingredientCount);
                    }
                }
                if (tagged || inRecipe)
                {
                    kept.AddDistinct(ingredient);
                }
            }
            // With more important types than the limit, nothing is trimmed: the full merged list
            // stays and the flag is raised.
            if (kept.Count > maxIngredients)
            {
                lostImportantIngredients = true;
                return false;
            }
            // Fills the free slots from the sorted list. Example: limit 3, kept {A}, sorted
            // {A,B,C,D} gives {A,B,C}.
            foreach (var ingredient in destIngredients)
            {
                if (kept.Count == maxIngredients)
                {
                    break;
                }
                kept.AddDistinct(ingredient);
            }
            destIngredients.Clear();
            destIngredients.AddRange(kept);
            // Only with Biotech active; dropping the only non-meat type, for instance, turns Any
            // into Meat and raises the flag.
            if (ModsConfig.BiotechActive && GetFoodKindForStacking(destIngredients, defToMake) != foodKindForStacking)
            {
                lostImportantIngredients = true;
            }

            return false;
        }

        /// <summary>
        /// Meat needs some meat type and no plain non-meat type; NonMeat is the reverse. Animal
        /// products that are not meat count for neither, so both kinds present, or none at all,
        /// gives Any. An empty list falls back to the def's no-ingredients kind.
        /// </summary>
        private static FoodKind GetFoodKindForStacking(List<ThingDef> ingredients, ThingDef def)
        {
            if (ingredients.NullOrEmpty())
            {
                var props = def?.GetCompProperties<CompProperties_Ingredients>();
                if (props != null)
                {
                    return props.noIngredientsFoodKind;
                }
                return FoodKind.Any;
            }
            else
            {
                bool hasNonMeat = false;
                bool hasMeat = false;
                for (int i = 0; i < ingredients.Count; i++)
                {
                    if (FoodUtility.GetFoodKind(ingredients[i]) == FoodKind.Meat)
                    {
                        hasMeat = true;
                    }
                    else if (!ingredients[i].IsAnimalProduct)
                    {
                        hasNonMeat = true;
                    }
                }
                if (hasMeat && !hasNonMeat)
                {
                    return FoodKind.Meat;
                }
                if (!hasMeat && hasNonMeat)
                {
                    return FoodKind.NonMeat;
                }
                return FoodKind.Any;
            }
        }

        /// <summary>
        /// Sorts in descending order of tag count; a missing ingredient entry or a missing tag list
        /// counts as zero.
        /// </summary>
        private static readonly Func<ThingDef, ThingDef, int> MostTagsCmp = (ThingDef a, ThingDef b) => Comparer<int>.Default.Compare(b.ingredient?.mergeCompatibilityTags?.Count ?? 0, a.ingredient?.mergeCompatibilityTags?.Count ?? 0);
    }

    [HarmonyPatch(typeof(CompIngredients), "PreAbsorbStack")]
    static class CompIngredients_PreAbsorbStack_Patch
    {
        static IEnumerable<CodeInstruction> Transpiler(IEnumerable<CodeInstruction> instructions)
        {
            var code = new List<CodeInstruction>(instructions);

            for (int index = 0; index < code.Count - 1; index++)
            {
                // Finds the null argument pushed just before the MergeIngredients call. If that
                // pattern is missing, the code is returned unchanged.
                if (code[index].opcode == OpCodes.Ldnull && code[index + 1].opcode == OpCodes.Call &&
                    code[index + 1].operand as MethodInfo == AccessTools.Method(typeof(CompIngredients), "MergeIngredients"))
                {
                    // Changes null into this.parent.def: load this, then its parent field, then
                    // the def field. Only the first match is changed.
                    code[index].opcode = OpCodes.Ldarg_0;
                    code.Insert(index + 1, CodeInstruction.LoadField(typeof(ThingComp), "parent"));
                    code.Insert(index + 2, CodeInstruction.LoadField(typeof(Thing), "def"));
                    break;
                }
            }
            return code;
        }
    }
}
