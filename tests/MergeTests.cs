/*
 * Checks the mod's ingredient merging with its kept-types limit set to 3. It does so both through
 * a stack absorbing another and by calling MergeIngredients directly with the fine meal as the
 * thing to make. Each case compares the merged def names, sorted, and the lost-ingredients flag.
 */
using System.Collections.Generic;
using System.Linq;
using RimWorld;
using Verse;
using Xunit;

public class MergeTests
{
    static readonly ThingDef Meal = Host.Defs("MealFine")[0];

    public MergeTests()
    {
        // The Host mod is shared between tests and is not reset, so each test first drags its
        // slider to 3 and switches Biotech off.
        Host.Open(Host.Mod, 3);
        ModsConfig.BiotechActive = false;
    }

    static string[] Names(List<ThingDef> defs) => defs.Select(def => def.defName).OrderBy(name => name).ToArray();

    static bool Merge(string dest, string src, out string[] merged)
    {
        var list = Host.Defs(dest);
        CompIngredients.MergeIngredients(list, Host.Defs(src), out bool lost, Meal);
        merged = Names(list);
        return lost;
    }

    [Fact]
    public void AbsorbingAStackKeepsTheTypeThatFillsTheRecipeSlot()
    {
        // Without the meal's def, corn survives one cut in three.
        for (int i = 0; i < 10; i++)
        {
            var stack = new Thing(Meal).GetComp<CompIngredients>();
            stack.ingredients = Host.Defs("RawCorn");
            var other = new Thing(Meal);
            other.GetComp<CompIngredients>().ingredients = Host.Defs("Meat_Human,Meat_Insect,Milk,Eggs");
            // PreAbsorbStack passes no def to make, so corn can only be kept here through the
            // stack's own meal def. Five types are cut to three, and the loop repeats the check
            // because a wrong cut would not show on every run.
            stack.PreAbsorbStack(other, 1);
            Assert.Equal(new[] { "Meat_Human", "Meat_Insect", "RawCorn" }, Names(stack.ingredients));
        }
    }

    [Fact]
    public void CutsToTheLimitOnlyOverItAndKeepsTaggedTypesFirst()
    {
        Assert.False(Merge("Meat_Cow", "Milk,Meat_Cow,Eggs", out var merged));
        Assert.Equal(new[] { "Eggs", "Meat_Cow", "Milk" }, merged);
        // Five distinct types go over the limit of 3: the two tagged meats are kept, and potatoes
        // take the third place.
        Assert.False(Merge("Milk,Meat_Human", "Eggs,Meat_Insect,RawPotatoes", out merged));
        Assert.Equal(new[] { "Meat_Human", "Meat_Insect", "RawPotatoes" }, merged);
    }

    [Fact]
    public void KeepsAllAndRaisesTheFlagWhenMoreTypesAreImportantThanTheLimit()
    {
        // Besides the two tagged meats, corn and cow meat each fit one of the recipe's two slots.
        Assert.True(Merge("Meat_Human,Meat_Insect", "RawCorn,Meat_Cow,Milk", out var merged));
        Assert.Equal(5, merged.Length);
    }

    [Fact]
    public void RaisesTheFlagForAChangedFoodKindOnlyWithBiotech()
    {
        // The same cow-meat stack takes in three non-meat types, once without Biotech and once
        // with it.
        Assert.False(Merge("Meat_Cow", "RawCorn,RawPotatoes,Milk", out _));
        ModsConfig.BiotechActive = true;
        Assert.True(Merge("Meat_Cow", "RawCorn,RawPotatoes,Milk", out _));
    }
}
