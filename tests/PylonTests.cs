/*
 * Checks the pylon's command on the stubbed game: what disables it first, which corpses it takes
 * and what they yield, and that its cooldown lasts through a save and load. xUnit makes a new Host
 * for each test, with a fresh map and a powered pylon, but defs, messages, ticks and ModsConfig
 * are static and carry over between tests.
 */
using System.Linq;
using RimWorld;
using Verse;
using Xunit;

public class PylonTests : Host
{
	private readonly CompBreakdownable breakdown;

	public PylonTests()
	{
		breakdown = pylon.GetComp<CompBreakdownable>();
		Power.PowerOn = true;
	}

	[Fact]
	public void GizmoIsDisabledByCooldownThenPowerThenBreakdownAndRefusedPressesDissolveNothing()
	{
		Thing corpse = Corpse();
		breakdown.BrokenDown = true;
		Power.PowerOn = false;
		// Both faults are set, and the missing power is reported first.
		Assert.Equal(("Dissolve corpses", BaseContent.BadTex, "No power."), (Command.defaultLabel, Command.icon, Command.disabledReason));
		Assert.Equal("RejectInput: The pylon has no power.", Press());
		Power.PowerOn = true;
		Assert.Equal("Broken down.", Command.disabledReason);
		Assert.Equal("RejectInput: The pylon is broken down.", Press());
		breakdown.BrokenDown = false;
		Assert.True(corpse.Spawned);
		Assert.Null(Command.disabledReason);
		Press();
		Power.PowerOn = false;
		Find.TickManager.TicksGame += 360;
		// A press while ready starts a cooldown that shows even without power: 360 ticks in, 240
		// are left, which is 4.0 s at 60 ticks a second.
		Assert.Equal("Recharging: 4.0 s left.", Command.disabledReason);
		Find.TickManager.TicksGame += 240;
		Assert.Equal("No power.", Command.disabledReason);
	}

	[Fact]
	public void DissolvesForbiddenUnstoredUnreservedCorpsesForSixtyPercentAndBioferriteOnlyForEntities()
	{
		Thing target = Corpse(), allowed = Corpse(false), stored = Corpse(), reserved = Corpse(), entity = Corpse(entity: true);
		map.storageCells.Add(stored.Position);
		map.reservedBy[reserved] = Faction.OfPlayer;
		// Reserved by a faction other than the player's, so it is still dissolved.
		map.reservedBy[entity] = new();
		Def("Bioferrite");
		ModsConfig.AnomalyActive = true;
		Assert.Equal("PositiveEvent: Dissolved 2 corpses.", Press());
		Assert.True(target.Destroyed && entity.Destroyed && allowed.Spawned && stored.Spawned && reserved.Spawned);
		// Skip(4) passes the pylon and the three kept corpses; each dissolved corpse yields 60% of
		// 70 meat, 35 leather and 55 horns.
		Assert.Matches("^(Meat42 Leather21 Horn33 ){2}Bioferrite[2-5]$", string.Join(" ", map.things.Skip(4).Select(t => t.def.defName + t.stackCount)));
	}

	[Fact]
	public void NoValidCorpseStartsACooldownThatSurvivesSaveAndLoad()
	{
		Corpse(false);
		var fresh = Scribe_Values.Expose(pylon);
		Assert.Equal("RejectInput: No corpses to dissolve.", Press());
		Thing loaded = ThingMaker.MakeThing(pylon.def);
		Scribe_Values.Expose(loaded, Scribe_Values.Expose(pylon));
		// Puts the pylon back to its unpressed state, so only the loaded copy keeps the cooldown.
		Scribe_Values.Expose(pylon, fresh);
		Assert.Null(Command.disabledReason);
		Assert.StartsWith("Recharging", loaded.GetGizmos().Last().disabledReason);
	}
}
