// The game's part, shared by the example and the tests.
using System;
using System.Collections.Generic;
using System.Linq;
using RimWorld;
using Verse;

public class Host
{
	public readonly Map map = new();
	public readonly Building pylon;

	public Host()
	{
		// Climbs four folders up from the build output to the mod's root; the pylon's def, comps
		// and English texts must load from there before the pylon can be made.
		ModLoader.Load(AppContext.BaseDirectory + "../../../..");
		pylon = (Building)Spawn(ThingMaker.MakeThing(DefDatabase<ThingDef>.GetNamed("CorpseDissolverPylon")));
	}

	public Gizmo Command => pylon.GetGizmos().Last();

	public CompPowerTrader Power => pylon.GetComp<CompPowerTrader>();

	// Presses the command and gives the last message.
	public string Press()
	{
		Command.action();
		// Last throws when no message was ever sent, and gives an older message if this press sent
		// none.
		return Messages.Received.Last();
	}

	public Thing Spawn(Thing thing)
	{
		// Every thing aims at the origin, so each lands on the next free cell along x.
		GenPlace.TryPlaceThing(thing, new IntVec3(), map, ThingPlaceMode.Near);
		return thing;
	}

	public Thing Corpse(bool forbidden = true, bool entity = false) => Spawn(new Corpse { forbidden = forbidden, InnerPawn = new Pawn { def = new()
	{
		race = new() { meatDef = Def("Meat"), leatherDef = Def("Leather"), IsAnomalyEntity = entity },
		butcherProducts = new() { new() { thingDef = Def("Horn"), count = 55 } },
		statBases = { [StatDefOf.MeatAmount] = 70f, [StatDefOf.LeatherAmount] = 35f }
	} } });

	public static ThingDef Def(string name) => DefDatabase<ThingDef>.defs[name] = new() { defName = name };
}
