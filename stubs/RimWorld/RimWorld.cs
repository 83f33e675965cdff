// A plain stand-in of the game RimWorld, which can't be had here: its cooked-food ingredients and
// a few food defs, made in code.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using Verse;

namespace RimWorld
{
    public enum FoodKind { Any, Meat, NonMeat }

    public static class FoodUtility
    {
        public static FoodKind GetFoodKind(ThingDef def) => def.IsMeat ? FoodKind.Meat : FoodKind.NonMeat;
    }

    public class CompProperties_Ingredients : CompProperties
    {
        public FoodKind noIngredientsFoodKind;
    }

    public class CompIngredients : ThingComp
    {
        public List<ThingDef> ingredients = new List<ThingDef>();

        public void PreAbsorbStack(Thing otherStack, int count)
        {
            MergeIngredients(ingredients, otherStack.GetComp<CompIngredients>().ingredients, out bool lostImportantIngredients, null);
            if (lostImportantIngredients)
            {
                Console.WriteLine($"Message: important ingredients were lost merging {parent.def.defName}.");
            }
        }

        /// <summary>Kept out of line so that a patch of it holds for every caller.</summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void MergeIngredients(List<ThingDef> destIngredients, List<ThingDef> srcIngredients, out bool lostImportantIngredients, ThingDef defToMake)
        {
            // In this stub every source type not already present is added, the flag stays false
            // and defToMake is ignored; the game's own MergeIngredients also caps how many
            // ingredient types a merged list keeps.
            lostImportantIngredients = false;
            foreach (var ingredient in srcIngredients)
            {
                destIngredients.AddDistinct(ingredient);
            }
        }
    }

    public static class FoodDefs
    {
        private static ThingDef Food(string defName, bool meat, bool animalProduct, params string[] tags)
        {
            var def = new ThingDef { defName = defName, IsMeat = meat, IsAnimalProduct = animalProduct };
            def.ingredient = new IngredientProperties { mergeCompatibilityTags = tags.ToList() };
            DefDatabase<ThingDef>.AllDefs.Add(def);
            return def;
        }

        /// <summary>Raw foods, a meal that records its ingredients, and its recipe, whose two
        /// slots take a vegetable and a plain meat.</summary>
        internal static void Load()
        {
            var potatoes = Food("RawPotatoes", false, false);
            var corn = Food("RawCorn", false, false);
            var cow = Food("Meat_Cow", true, false);
            var chicken = Food("Meat_Chicken", true, false);
            Food("Meat_Human", true, false, "HumanMeat");
            Food("Meat_Insect", true, false, "InsectMeat");
            Food("Milk", false, true);
            Food("Eggs", false, true);
            var meal = new ThingDef { defName = "MealFine" };
            meal.comps.Add(new CompProperties_Ingredients());
            DefDatabase<ThingDef>.AllDefs.Add(meal);
            var recipe = new RecipeDef { defName = "CookMealFine", ProducedThingDef = meal };
            recipe.ingredients.Add(new IngredientCount { filter = new ThingFilter { allowed = { potatoes, corn } } });
            recipe.ingredients.Add(new IngredientCount { filter = new ThingFilter { allowed = { cow, chicken } } });
            DefDatabase<RecipeDef>.AllDefs.Add(recipe);
        }
    }
}
