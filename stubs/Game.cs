// Stand-in for the game: only what the mod, the example and the tests call.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;
using RimWorld;
using UnityEngine;

namespace UnityEngine
{
	public class Texture2D
	{
	}
}

namespace RimWorld
{
	public class Faction
	{
		public static readonly Faction OfPlayer = new();
	}

	public class CompPowerTrader : Verse.ThingComp
	{
		public bool PowerOn;
	}

	public class CompBreakdownable : Verse.ThingComp
	{
		public bool BrokenDown;
	}

	public static class StatDefOf
	{
		public static readonly string MeatAmount = "MeatAmount", LeatherAmount = "LeatherAmount";
	}

	public static class MessageTypeDefOf
	{
		public static readonly string RejectInput = "RejectInput", PositiveEvent = "PositiveEvent";
	}

	public static class FleckDefOf
	{
		public static readonly string LineEMP, ExplosionFlash;
	}
}

namespace Verse
{
	public class ThingDef
	{
		public string defName;
		public Type thingClass = typeof(Thing);
		public List<Type> comps;
		public RaceProperties race;
		public List<ThingDefCountClass> butcherProducts;
		public Dictionary<string, float> statBases = new();
	}

	public class RaceProperties
	{
		public ThingDef meatDef, leatherDef;
		public bool IsAnomalyEntity;
	}

	public class ThingDefCountClass
	{
		public ThingDef thingDef;
		public int count;
	}

	public static class DefDatabase<T>
	{
		public static readonly Dictionary<string, T> defs = new();

		/// <summary>
		/// Gives null for an unknown name and ignores errorOnFail, unlike the game, which logs an
		/// error when that flag is set.
		/// </summary>
		public static T GetNamed(string defName, bool errorOnFail = true) => defs.TryGetValue(defName, out T def) ? def : default;
	}

	public static class ModLoader
	{
		public static void Load(string folder)
		{
			Array.ForEach(Directory.GetFiles(folder + "/Assemblies", "*.dll"), dll => Assembly.Load(Path.GetFileNameWithoutExtension(dll)));
			foreach (XElement e in Xml(folder + "/Defs").Where(x => x.Name == "ThingDef"))
			{
				// A comp names its class, or CompProperties_X stands for CompX.
				DefDatabase<ThingDef>.defs[(string)e.Element("defName")] = new ThingDef
				{
					defName = (string)e.Element("defName"),
					thingClass = FindType((string)e.Element("thingClass")),
					comps = e.Element("comps").Elements().Select(li => FindType((string)li.Element("compClass")
						?? ((string)li.Attribute("Class")).Replace("Properties_", ""))).ToList()
				};
			}
			foreach (XElement e in Xml(folder + "/Languages/English/Keyed"))
			{
				Translator.keyed[e.Name.LocalName] = e.Value;
			}
		}

		private static IEnumerable<XElement> Xml(string dir) => Directory.GetFiles(dir, "*.xml", SearchOption.AllDirectories)
			.SelectMany(f => XDocument.Load(f).Root.Elements());

		private static Type FindType(string name) => AppDomain.CurrentDomain.GetAssemblies()
			.Select(a => a.GetType(name) ?? a.GetType("RimWorld." + name)).First(t => t != null);
	}

	public static class Translator
	{
		public static readonly Dictionary<string, string> keyed = new();

		public static string Translate(this string key, params object[] args) =>
			keyed.TryGetValue(key, out string text) ? string.Format(text, args) : key;
	}

	public struct IntVec3
	{
		public int x, z;
	}

	public enum DestroyMode
	{
		Vanish
	}

	public enum ThingPlaceMode
	{
		Near
	}

	public enum ThingRequestGroup
	{
		Corpse
	}

	public class Thing
	{
		public ThingDef def;
		public int stackCount = 1;
		public IntVec3 Position;
		public Map Map;
		public bool Destroyed, forbidden;

		public bool Spawned => Map != null;

		public IntVec3 TrueCenter() => Position;

		public bool IsForbidden(Faction faction) => forbidden && faction == Faction.OfPlayer;

		public float GetStatValue(string stat) => def.statBases.TryGetValue(stat, out float value) ? value : 0f;

		public virtual void SpawnSetup(Map map, bool respawningAfterLoad)
		{
			Map = map;
			map.things.Add(this);
		}

		public void Destroy(DestroyMode mode)
		{
			Map.things.Remove(this);
			Map = null;
			Destroyed = true;
		}

		public virtual void ExposeData()
		{
		}

		public virtual IEnumerable<Gizmo> GetGizmos() => new Gizmo[0];
	}

	public class ThingComp
	{
	}

	public class Building : Thing
	{
		public List<ThingComp> comps;

		public T GetComp<T>() => comps.OfType<T>().FirstOrDefault();
	}

	public class Pawn : Thing
	{
		public RaceProperties RaceProps => def.race;
	}

	public class Corpse : Thing
	{
		public Pawn InnerPawn;
	}

	public class Map
	{
		public List<Thing> things = new();
		public HashSet<IntVec3> storageCells = new();
		public Dictionary<Thing, Faction> reservedBy = new();

		// The map keeps its lister and reservations itself.
		public Map listerThings => this;
		public Map reservationManager => this;

		/// <summary>
		/// Gives every corpse whatever group is asked for, unlike the game, which lists the things
		/// of the requested group.
		/// </summary>
		public List<Thing> ThingsInGroup(ThingRequestGroup group) => things.FindAll(t => t is Corpse);

		public bool IsReservedByAnyoneOf(Thing thing, Faction faction) => reservedBy.TryGetValue(thing, out Faction f) && f == faction;
	}

	public static class StoreUtility
	{
		public static bool IsInAnyStorage(Thing thing) => thing.Map.storageCells.Contains(thing.Position);
	}

	public static class ThingMaker
	{
		public static Thing MakeThing(ThingDef def)
		{
			Thing thing = (Thing)Activator.CreateInstance(def.thingClass);
			thing.def = def;
			if (thing is Building building)
			{
				building.comps = def.comps.Select(c => (ThingComp)Activator.CreateInstance(c)).ToList();
			}
			return thing;
		}
	}

	public static class GenPlace
	{
		// Spawns on the cell, or the nearest free one along the row.
		public static void TryPlaceThing(Thing thing, IntVec3 cell, Map map, ThingPlaceMode mode)
		{
			// Returns no bool, unlike the game's TryPlaceThing, which reports whether placing
			// worked.
			while (map.things.Exists(t => t.Position.Equals(cell)))
			{
				cell.x++;
			}
			thing.Position = cell;
			thing.SpawnSetup(map, false);
		}
	}

	public class Gizmo
	{
		public string defaultLabel, defaultDesc, disabledReason;
		public Texture2D icon;
		public Action action;

		public void Disable(string reason) => disabledReason = reason;
	}

	public class Command_Action : Gizmo
	{
	}

	public static class ContentFinder<T>
	{
		/// <summary>
		/// Always gives null and ignores the path, unlike the game, which loads the asset at that
		/// path.
		/// </summary>
		public static T Get(string itemPath) => default;
	}

	public static class BaseContent
	{
		public static readonly Texture2D BadTex = new();
	}

	// Effects draw nothing here.
	public static class FleckMaker
	{
		public static void ConnectingLine(params object[] effect)
		{
		}

		public static void Static(params object[] effect)
		{
		}

		public static void ThrowDustPuff(params object[] effect)
		{
		}
	}

	public static class Messages
	{
		public static readonly List<string> Received = new();

		public static void Message(string text, Thing lookTarget, string type, bool historical)
		{
			Received.Add(type + ": " + text);
			Console.WriteLine("  " + Received.Last());
		}
	}

	public class TickManager
	{
		public int TicksGame;
	}

	public static class Find
	{
		public static readonly TickManager TickManager = new();
	}

	public static class ModsConfig
	{
		public static bool AnomalyActive;
	}

	public static class Rand
	{
		public static Random random = new();

		public static bool Chance(float chance) => random.NextDouble() < chance;
	}

	public struct IntRange
	{
		private readonly int min, max;

		public IntRange(int min, int max) => (this.min, this.max) = (min, max);

		public int RandomInRange => Rand.random.Next(min, max + 1);
	}

	public static class GenMath
	{
		public static int RoundRandom(float f) => (int)f + (Rand.Chance(f - (int)f) ? 1 : 0);
	}

	// Saves a thing's values to XML, or loads them from it.
	public static class Scribe_Values
	{
		private static XElement saved, node;

		public static XElement Expose(Thing thing, XElement from = null)
		{
			(saved, node) = (from, new XElement("thing"));
			thing.ExposeData();
			return node;
		}

		public static void Look(ref int value, string label, int defaultValue)
		{
			// Writes the value even when it equals the default, unlike the game, which skips that
			// unless forced; here one pass both loads and saves.
			value = saved == null ? value : (int?)saved.Element(label) ?? defaultValue;
			node.Add(new XElement(label, value));
		}
	}
}
