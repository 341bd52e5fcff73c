// Does the game's part: loads the mod, spawns a pylon and corpses, presses the command.
using System;
using System.Linq;
using RimWorld;
using Verse;

Host host = new Host();
Host.Def("Bioferrite");
Host.Def("Shard");
ModsConfig.AnomalyActive = true;
// One corpse of each kind the command tells apart: forbidden, unforbidden, stored by its cell,
// reserved by the player, and an anomaly entity.
host.Corpse();
host.Corpse(false);
host.map.storageCells.Add(host.Corpse().Position);
host.map.reservedBy[host.Corpse()] = Faction.OfPlayer;
host.Corpse(entity: true);

void Show(string when) => Console.WriteLine($"{when}: '{host.Command.defaultLabel}' {host.Command.disabledReason ?? "ready"}");
Show("Power off");
host.Press();
host.Power.PowerOn = true;
Show("Power on");
host.Press();
Console.WriteLine("On the map: " + string.Join(", ", host.map.things.Select(t => $"{(t is Corpse ? "Corpse" : t.def.defName)} x{t.stackCount}")));
Find.TickManager.TicksGame += 240;
Show("240 ticks later");
Thing loaded = ThingMaker.MakeThing(host.pylon.def);
// The inner call saves the pylon to XML; the outer one loads that into a new pylon of the same
// def.
Scribe_Values.Expose(loaded, Scribe_Values.Expose(host.pylon));
Console.WriteLine("Saved and loaded: " + loaded.GetGizmos().Last().disabledReason);
