/*
 * Drags the settings slider and checks the limit the window shows. The first window showed 3 over
 * an empty config, and a drag to 7.9 shows 7. A freshly started copy of the mod then reads the
 * saved 7 back from the config folder, not the unsaved 4.
 */
using System.Linq;
using Verse;
using Xunit;

public class SettingsTests
{
    const string Label = "Ingredient types kept per merged stack: ";

    [Fact]
    public void SliderSetsTheLimitAndTheGameRemembersIt()
    {
        Assert.Contains(Label + "3\n", Host.FirstWindow);
        Assert.Equal("Food Stack Fix", Host.Mod.SettingsCategory());
        Host.Open(Host.Mod, 7.9f);
        Assert.Contains(Label + "7\n", Host.Open(Host.Mod));
        Host.Mod.WriteSettings();
        Host.Open(Host.Mod, 4);
        Assert.Contains(Label + "7\n", Host.Open(Game.Start(Host.ModFolder).Single()));
    }
}
