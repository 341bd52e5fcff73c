/*
 * Removes qualifying corpses across the map when the player clicks a building command, and drops
 * part of each corpse's butchering yield where it lay. The gizmo getter disables the command
 * during the cooldown, without power, or when broken down. The click handler rechecks power and
 * breakdown, records the cooldown tick, and then hands off to the dissolve routine. That routine
 * filters every corpse on the map, and for each target still spawned it draws effects, spawns
 * products and destroys the corpse. The last-use tick is the only saved state, and the component
 * references are fetched again on each spawn.
 */
using System.Collections.Generic;
using RimWorld;
using UnityEngine;
using Verse;

namespace CorpseDissolverPylon
{
	public class Building_CorpseDissolverPylon : Building
	{
		private CompPowerTrader powerTrader;
		private CompBreakdownable breakdownable;

		/// <summary>
		/// The large negative default leaves a new building off cooldown, since TicksGame minus
		/// -99999 is at least 99999, well past 600.
		/// </summary>
		private int lastDissolveTick = -99999;

		/// <summary>
		/// The gizmo shows the remaining ticks as seconds at 60 per second, so 240 ticks left reads
		/// as "4.0".
		/// </summary>
		private const int CooldownTicks = 600;
		/// <summary>
		/// Scales meat, leather and every butcher product count, so a base of 100 meat yields 60.
		/// </summary>
		private const float ButcherEfficiency = 0.6f;
		private const float ShardDropChance = 0.15f;

		public override void SpawnSetup(Map map, bool respawningAfterLoad)
		{
			base.SpawnSetup(map, respawningAfterLoad);
			// Either component may be absent, and each use null-checks it, so a def without one
			// simply skips that check.
			powerTrader = GetComp<CompPowerTrader>();
			breakdownable = GetComp<CompBreakdownable>();
		}

		public override void ExposeData()
		{
			base.ExposeData();
			Scribe_Values.Look(ref lastDissolveTick, "lastDissolveTick", -99999);
		}

		public override IEnumerable<Gizmo> GetGizmos()
		{
			foreach (Gizmo gizmo in base.GetGizmos())
			{
				yield return gizmo;
			}

			Command_Action command = new Command_Action
			{
				defaultLabel = "FDP_ActivateDissolutionProtocol".Translate(),
				defaultDesc = "FDP_ActivateDissolutionProtocolDesc".Translate(),
				icon = ContentFinder<Texture2D>.Get("UI/Designators/Cancel") ?? BaseContent.BadTex,
				action = OnDissolveCommand
			};

			// Cooldown check
			int ticksSinceLast = Find.TickManager.TicksGame - lastDissolveTick;
			// Only one reason is shown, checked in this order: cooldown, then power, then
			// breakdown.
			if (ticksSinceLast < CooldownTicks)
			{
				command.Disable("FDP_Cooldown".Translate(((CooldownTicks - ticksSinceLast) / 60f).ToString("F1")));
			}
			else if (powerTrader != null && !powerTrader.PowerOn)
			{
				command.Disable("FDP_NoPower".Translate());
			}
			else if (breakdownable != null && breakdownable.BrokenDown)
			{
				command.Disable("FDP_BrokenDown".Translate());
			}

			yield return command;
		}

		private void OnDissolveCommand()
		{
			// Cooldown is not rechecked here; only the disabled gizmo enforces it.
			if (powerTrader != null && !powerTrader.PowerOn)
			{
				Messages.Message("FDP_NoPowerMessage".Translate(), this, MessageTypeDefOf.RejectInput, true);
				return;
			}

			if (breakdownable != null && breakdownable.BrokenDown)
			{
				Messages.Message("FDP_BrokenDownMessage".Translate(), this, MessageTypeDefOf.RejectInput, true);
				return;
			}

			// The tick is stamped before the scan, so the cooldown starts even when no corpse
			// qualifies.
			lastDissolveTick = Find.TickManager.TicksGame;
			DissolveCorpses();
		}

		private void DissolveCorpses()
		{
			List<Thing> corpses = Map.listerThings.ThingsInGroup(ThingRequestGroup.Corpse);
			// Targets are collected first so that destroying corpses doesn't alter the lister's
			// list while it is being iterated.
			List<Corpse> targets = new List<Corpse>();

			foreach (Thing thing in corpses)
			{
				if (thing is Corpse corpse && IsValidTarget(corpse))
				{
					targets.Add(corpse);
				}
			}

			if (targets.Count == 0)
			{
				Messages.Message("FDP_NoValidCorpses".Translate(), this, MessageTypeDefOf.RejectInput, true);
				return;
			}

			int dissolved = 0;

			foreach (Corpse corpse in targets)
			{
				// Skips any corpse already gone by the time the loop reaches it.
				if (!corpse.Spawned || corpse.Destroyed)
				{
					continue;
				}

				FleckMaker.ConnectingLine(this.TrueCenter(), corpse.TrueCenter(), FleckDefOf.LineEMP, Map, 0.8f);
				FleckMaker.Static(corpse.TrueCenter(), Map, FleckDefOf.ExplosionFlash, 0.4f);
				FleckMaker.ThrowDustPuff(corpse.TrueCenter(), Map, 0.8f);

				SpawnProducts(corpse);
				corpse.Destroy(DestroyMode.Vanish);
				dissolved++;
			}

			Messages.Message(
				"FDP_DissolutionComplete".Translate(dissolved),
				this,
				MessageTypeDefOf.PositiveEvent,
				true
			);
		}

		/// <summary>
		/// A corpse qualifies only if it is forbidden to the player, lies outside all storage, and
		/// is not reserved by the player's faction.
		/// </summary>
		private bool IsValidTarget(Corpse corpse)
		{
			if (!corpse.IsForbidden(Faction.OfPlayer)) return false;
			if (StoreUtility.IsInAnyStorage(corpse)) return false;
			if (Map.reservationManager.IsReservedByAnyoneOf(corpse, Faction.OfPlayer)) return false;
			return true;
		}

		private void SpawnProducts(Corpse corpse)
		{
			Pawn innerPawn = corpse.InnerPawn;
			if (innerPawn == null) return;

			// Meat
			if (innerPawn.RaceProps.meatDef != null)
			{
				// RoundRandom rounds up with a chance equal to the fraction, so 7 × 0.6 = 4.2
				// gives 5 one time in five, otherwise 4.
				int meatCount = GenMath.RoundRandom(innerPawn.GetStatValue(StatDefOf.MeatAmount) * ButcherEfficiency);
				if (meatCount > 0)
				{
					Thing meat = ThingMaker.MakeThing(innerPawn.RaceProps.meatDef);
					meat.stackCount = meatCount;
					GenPlace.TryPlaceThing(meat, corpse.Position, Map, ThingPlaceMode.Near);
				}
			}

			// Leather/Skin
			if (innerPawn.RaceProps.leatherDef != null)
			{
				int leatherCount = GenMath.RoundRandom(innerPawn.GetStatValue(StatDefOf.LeatherAmount) * ButcherEfficiency);
				if (leatherCount > 0)
				{
					Thing leather = ThingMaker.MakeThing(innerPawn.RaceProps.leatherDef);
					leather.stackCount = leatherCount;
					GenPlace.TryPlaceThing(leather, corpse.Position, Map, ThingPlaceMode.Near);
				}
			}

			// Other butcher products
			if (innerPawn.def.butcherProducts != null)
			{
				foreach (ThingDefCountClass product in innerPawn.def.butcherProducts)
				{
					// Uses the def's fixed product counts rather than a stat value.
					int count = GenMath.RoundRandom(product.count * ButcherEfficiency);
					if (count > 0)
					{
						Thing thing = ThingMaker.MakeThing(product.thingDef);
						thing.stackCount = count;
						GenPlace.TryPlaceThing(thing, corpse.Position, Map, ThingPlaceMode.Near);
					}
				}
			}

			// Anomaly Bioferrite (for entity corpses)
			if (innerPawn.RaceProps.IsAnomalyEntity && ModsConfig.AnomalyActive)
			{
				// IntRange is inclusive, giving 2 to 5.
				int bioferriteCount = BioferriteRange.RandomInRange;
				if (bioferriteCount > 0)
				{
					// The lookup doesn't throw when the def is absent, so the drop is silently
					// skipped if it is not loaded.
					ThingDef bioferriteDef = DefDatabase<ThingDef>.GetNamed("Bioferrite", false);
					if (bioferriteDef != null)
					{
						Thing bioferrite = ThingMaker.MakeThing(bioferriteDef);
						if (bioferrite != null)
						{
							bioferrite.stackCount = bioferriteCount;
							GenPlace.TryPlaceThing(bioferrite, corpse.Position, Map, ThingPlaceMode.Near);
						}
					}
				}

				// Chance for a shard
				if (Rand.Chance(ShardDropChance))
				{
					ThingDef shardDef = DefDatabase<ThingDef>.GetNamed("Shard", false);
					if (shardDef != null)
					{
						Thing shardThing = ThingMaker.MakeThing(shardDef);
						if (shardThing != null)
						{
							GenPlace.TryPlaceThing(shardThing, corpse.Position, Map, ThingPlaceMode.Near);
						}
					}
				}
			}
		}

		private static readonly IntRange BioferriteRange = new IntRange(2, 5);
	}
}
