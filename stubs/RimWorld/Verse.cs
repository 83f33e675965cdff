// A plain stand-in of the game RimWorld: only what the mod and its host call. The console is its
// screen.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Xml.Linq;
using RimWorld;
using UnityEngine;

namespace UnityEngine
{
    public struct Rect { }
}

namespace Verse
{
    public static class Game
    {
        public static string ConfigFolder = "Config";

        /// <summary>Loads the food defs once, then the mod in modFolder as the game does.</summary>
        public static List<Mod> Start(string modFolder)
        {
            if (DefDatabase<ThingDef>.AllDefs.Count == 0)
            {
                FoodDefs.Load();
            }
            foreach (var file in Directory.GetFiles(Path.Combine(modFolder, "Languages", "English", "Keyed"), "*.xml"))
            {
                foreach (var key in XElement.Load(file).Elements())
                {
                    Translator.keyed[key.Name.LocalName] = key.Value;
                }
            }
            var content = new ModContentPack(modFolder);
            var types = Directory.GetFiles(Path.Combine(modFolder, "Assemblies"), "*.dll")
                .SelectMany(file => Assembly.LoadFrom(file).GetTypes()).ToList();
            var mods = types.Where(t => t.IsSubclassOf(typeof(Mod))).Select(t => (Mod)Activator.CreateInstance(t, content)).ToList();
            foreach (var type in types.Where(t => t.IsDefined(typeof(StaticConstructorOnStartupAttribute))))
            {
                RuntimeHelpers.RunClassConstructor(type.TypeHandle);
            }
            return mods;
        }
    }

    public static class Translator
    {
        internal static readonly Dictionary<string, string> keyed = new Dictionary<string, string>();

        public static string Translate(this string key) => keyed.TryGetValue(key, out var text) ? text : key;
    }

    public class StaticConstructorOnStartupAttribute : Attribute { }

    public class ModContentPack
    {
        public readonly string PackageId;

        public ModContentPack(string rootDir) =>
            PackageId = (string)XElement.Load(Path.Combine(rootDir, "About", "About.xml")).Element("packageId");
    }

    public abstract class Mod
    {
        public readonly ModContentPack Content;
        private ModSettings settings;

        public Mod(ModContentPack content) => Content = content;

        private string SettingsFile => Path.Combine(Game.ConfigFolder, $"Mod_{Content.PackageId}_{settings.GetType().Name}.xml");

        public T GetSettings<T>() where T : ModSettings, new()
        {
            if (settings == null)
            {
                settings = new T();
                if (File.Exists(SettingsFile))
                {
                    Scribe_Values.Expose(settings, XElement.Load(SettingsFile), false);
                }
            }
            return (T)settings;
        }

        public void WriteSettings()
        {
            var node = new XElement("SettingsBlock");
            Scribe_Values.Expose(settings, node, true);
            Directory.CreateDirectory(Game.ConfigFolder);
            node.Save(SettingsFile);
        }

        public virtual void DoSettingsWindowContents(Rect inRect) { }

        public virtual string SettingsCategory() => "";
    }

    public abstract class ModSettings
    {
        public virtual void ExposeData() { }
    }

    public static class Scribe_Values
    {
        private static XElement node;
        private static bool saving;

        internal static void Expose(ModSettings settings, XElement settingsNode, bool save)
        {
            node = settingsNode;
            saving = save;
            settings.ExposeData();
        }

        public static void Look<T>(ref T value, string label, T defaultValue = default(T), bool forceSave = false)
        {
            if (saving)
            {
                if (forceSave || !Equals(value, defaultValue))
                {
                    node.Add(new XElement(label, value));
                }
                return;
            }
            var saved = node.Element(label);
            value = saved == null ? defaultValue : (T)Convert.ChangeType(saved.Value, typeof(T), CultureInfo.InvariantCulture);
        }
    }

    public class Listing_Standard
    {
        /// <summary>Where the player drags the next slider to; null when nobody drags it.</summary>
        public static float? draggedTo;

        public void Begin(Rect rect) => Console.WriteLine("+------");

        public void Label(string label) => Console.WriteLine(label);

        public float Slider(float value, float min, float max)
        {
            if (draggedTo != null)
            {
                value = Math.Min(Math.Max(draggedTo.Value, min), max);
                draggedTo = null;
            }
            Console.WriteLine($"{min} |{value}| {max}");
            return value;
        }

        public void End() => Console.WriteLine("+------");
    }

    public class Def
    {
        public string defName;
    }

    public class ThingDef : Def
    {
        public IngredientProperties ingredient;
        public bool IsMeat, IsAnimalProduct;
        public List<CompProperties> comps = new List<CompProperties>();

        public T GetCompProperties<T>() where T : CompProperties => comps.OfType<T>().FirstOrDefault();
    }

    public class IngredientProperties
    {
        public List<string> mergeCompatibilityTags;
    }

    public class RecipeDef : Def
    {
        public ThingDef ProducedThingDef;
        public List<IngredientCount> ingredients = new List<IngredientCount>();
    }

    public class IngredientCount
    {
        public ThingFilter filter;
    }

    public class ThingFilter
    {
        public HashSet<ThingDef> allowed = new HashSet<ThingDef>();

        public bool Allows(ThingDef def) => allowed.Contains(def);
    }

    public class CompProperties { }

    public static class DefDatabase<T> where T : Def
    {
        public static readonly List<T> AllDefs = new List<T>();

        /// <summary>
        /// A name with no def gives null here and nothing else; the game's GetNamed, by default,
        /// also logs an error before returning null.
        /// </summary>
        public static T GetNamed(string defName) => AllDefs.FirstOrDefault(def => def.defName == defName);
    }

    public static class ModsConfig
    {
        public static bool BiotechActive;
    }

    public static class GenCollection
    {
        private static readonly Random random = new Random();

        public static void AddDistinct<T>(this List<T> list, T item)
        {
            if (!list.Contains(item))
            {
                list.Add(item);
            }
        }

        public static void Shuffle<T>(this List<T> list) => Reorder(list, list.OrderBy(item => random.Next()));

        /// <summary>OrderBy is stable: equal items keep their order.</summary>
        public static void SortStable<T>(this List<T> list, Func<T, T, int> comparator) =>
            Reorder(list, list.OrderBy(item => item, Comparer<T>.Create((a, b) => comparator(a, b))));

        private static void Reorder<T>(List<T> list, IEnumerable<T> order)
        {
            var items = order.ToList();
            list.Clear();
            list.AddRange(items);
        }

        public static bool NullOrEmpty<T>(this List<T> list) => list == null || list.Count == 0;
    }

    public class Thing
    {
        public ThingDef def;
        public readonly List<ThingComp> comps = new List<ThingComp>();

        public Thing(ThingDef def)
        {
            this.def = def;
            // Only an ingredients comp is built, and right in this constructor; in the game,
            // ThingWithComps builds a comp for each entry of the def's comps list when it
            // initializes its comps.
            if (def.GetCompProperties<CompProperties_Ingredients>() != null)
            {
                comps.Add(new CompIngredients { parent = this });
            }
        }

        public T GetComp<T>() where T : ThingComp => comps.OfType<T>().FirstOrDefault();
    }

    public class ThingComp
    {
        public Thing parent;
    }
}
