/*
 * Debug-menu actions that set up small combat scenes on the current map and log how the mod's
 * critical-hit roll turns out. Most actions find or spawn an attacker and a defender. They then
 * either call CritResolver.Roll directly or start a real melee attack or projectile inside a
 * disposable scope from DebugTestActionsHelper, which is disposed when its using block exits.
 * DebugFlags.ForceNextCrit is set just before the roll or launch it is meant for. The ranged arena
 * test and VerifyRangedDamageApplied share the static _lastRangedDefender, so the verify action
 * only gives a result after the arena test has run and its projectile has had time to land.
 * Toggle-off tests switch one setting inside a scope and log OK when the forced roll still comes
 * back non-critical.
 */
using System.Collections.Generic;
using LudeonTK;
using RimWorld;
using Verse;
using Verse.AI;
using Zalvilor.CritHit.Core;

namespace Zalvilor.CritHit
{
    /// <summary>
    /// Every public method is registered as a debug-menu entry under the "Zalvilor.CritHit"
    /// category. Failures are reported through MyLog and the method returns; nothing is thrown.
    /// </summary>
    public static class DebugTestActions
    {
        /// <summary>
        /// Set only by TestArenaRangedCrit and read by VerifyRangedDamageApplied. It keeps the last
        /// defender between two separate menu clicks, because the projectile's hit is checked in a
        /// later action. It stays null until the arena test has reached its launch.
        /// </summary>
        private static Pawn _lastRangedDefender;

        [Reloadable]
        [DebugAction("Zalvilor.CritHit", "Test: simulate crit roll", actionType = DebugActionType.Action)]
        public static void TestSimulateCritRoll()
        {
            Map map = Find.CurrentMap;
            if (map == null)
            {
                MyLog.Warning("Test: no current map");
                return;
            }
            Pawn attacker = null;
            Pawn defender = null;
            // One pass picks both pawns. The first living player-faction pawn becomes the
            // attacker, and the first other living pawn becomes the defender, which may be another
            // colonist. For example, with [wolf, colonistA, colonistB] the wolf becomes the
            // defender, colonistA the attacker, and the loop breaks when it reaches colonistB.
            var pawns = map.mapPawns.AllPawnsSpawned;
            for (int i = 0; i < pawns.Count; i++)
            {
                Pawn p = pawns[i];
                if (p.Dead)
                    continue;
                if (attacker == null && p.Faction != null && p.Faction.IsPlayer)
                    attacker = p;
                else
                {
                    if (defender == null && p != attacker)
                        defender = p;
                    // The break sits only in the else branch, so when the attacker is the last
                    // pawn found, the loop runs one more iteration (or ends) before stopping.
                    if (attacker != null && defender != null)
                        break;
                }
            }
            if (attacker == null || defender == null)
            {
                MyLog.Warning("Test: not enough pawns on map (need >= 2; player faction + any other)");
                return;
            }
            DebugFlags.ForceNextCrit = true;
            // The fourth argument is the melee flag; RunToggleOffSim passes isMelee in the same
            // position, so true here means a melee roll.
            CritResolver.Result result = CritResolver.Roll(attacker, defender, null, true);
            MyLog.Message($"[TEST](simulate-crit-roll) return => forced: {result.IsCritical}, factor: {result.DamageFactor:F2}, finalChance: {result.FinalChance:P2}, attacker: {attacker.LabelShort}, defender: {defender.LabelShort}");
            // The crit effect is shown only when the roll says critical, so a non-critical result
            // is visible only in the log line above.
            if (result.IsCritical)
            {
                CritPresentation.Show(attacker, defender);
            }
        }

        [Reloadable]
        [DebugAction("Zalvilor.CritHit", "Test: spawn arena and melee crit attack", actionType = DebugActionType.Action)]
        public static void TestArenaMeleeCrit()
        {
            Map map = Find.CurrentMap;
            if (map == null)
            {
                MyLog.Warning("Test: no current map");
                return;
            }
            Pawn player = DebugTestActionsHelper.FindPlayerPawn(map);
            if (player == null)
            {
                MyLog.Warning("Test: no player pawn on map");
                return;
            }
            // Falls back to the mechanoid faction when no enemy faction is found. That can also be
            // null, which is why the check below follows.
            Faction enemyFaction = Find.FactionManager.RandomEnemyFaction(false, false, true) ?? Faction.OfMechanoids;
            if (enemyFaction == null)
            {
                MyLog.Warning("Test: no hostile faction");
                return;
            }
            // The defender is placed on a walkable cell within 3 cells of the player pawn, close
            // enough for the melee helper to reach it.
            Pawn defender = DebugTestActionsHelper.TrySpawnPawn("humanlike defender", new[] { "Tribesman", "Pirate", "Colonist" }, enemyFaction, map, CellFinder.RandomClosewalkCellNear(player.Position, map, 3));
            if (defender == null)
                return;
            // The damage boost lasts only for this block and is disposed when it exits, even if
            // the attack throws.
            using (DebugTestActionsHelper.WithBoostedDamageFactor(10f))
            {
                DebugTestActionsHelper.RunMeleeCritAttack("melee humanlike", player, defender);
            }
        }

        [Reloadable]
        [DebugAction("Zalvilor.CritHit", "Test: spawn arena and ranged crit attack", actionType = DebugActionType.Action)]
        public static void TestArenaRangedCrit()
        {
            Map map = Find.CurrentMap;
            if (map == null)
            {
                MyLog.Warning("Test: no current map");
                return;
            }
            Pawn player = DebugTestActionsHelper.FindPlayerPawn(map);
            if (player == null)
            {
                MyLog.Warning("Test: no player pawn on map");
                return;
            }
            Faction enemyFaction = Find.FactionManager.RandomEnemyFaction(false, false, true) ?? Faction.OfMechanoids;
            if (enemyFaction == null)
            {
                MyLog.Warning("Test: no hostile faction");
                return;
            }
            // Five cells along +x from the attacker, giving the projectile a short flight to the
            // defender.
            IntVec3 defenderCell = player.Position + new IntVec3(5, 0, 0);
            Pawn defender = DebugTestActionsHelper.TrySpawnPawn("humanlike defender", new[] { "Tribesman", "Pirate", "Colonist" }, enemyFaction, map, defenderCell);
            if (defender == null)
                return;
            // Tries three vanilla ranged weapons in order. GetNamed with false returns null for a
            // missing def instead of logging an error, so the chain moves on to the next name.
            ThingDef weaponDef = DefDatabase<ThingDef>.GetNamed("Bow_Short", false)
                ?? DefDatabase<ThingDef>.GetNamed("Bow_Recurve", false)
                ?? DefDatabase<ThingDef>.GetNamed("Gun_BoltActionRifle", false);
            if (weaponDef == null)
            {
                MyLog.Warning("Test: no ranged weapon def");
                return;
            }
            if (player.equipment == null)
            {
                MyLog.Warning("Test: attacker has no equipment tracker");
                return;
            }
            // Clears the attacker's current gear first so that the weapon made below becomes its
            // equipment. DestroyMode.Vanish removes the old items without leaving anything on the
            // map.
            player.equipment.DestroyAllEquipment(DestroyMode.Vanish);
            // Stuff is picked only for weapons made from a material; MakeThing receives null
            // otherwise.
            ThingDef stuff = weaponDef.MadeFromStuff ? GenStuff.RandomStuffFor(weaponDef) : null;
            ThingWithComps weapon = (ThingWithComps)ThingMaker.MakeThing(weaponDef, stuff);
            player.equipment.AddEquipment(weapon);
            // The projectile comes from the weapon's first verb. A def with no verbs gives null
            // and the test stops with a warning.
            VerbProperties verb = weaponDef.Verbs?.Count > 0 ? weaponDef.Verbs[0] : null;
            ThingDef projectileDef = verb?.defaultProjectile;
            if (projectileDef == null)
            {
                MyLog.Warning("Test: no defaultProjectile");
                return;
            }
            using (DebugTestActionsHelper.WithBoostedDamageFactor(10f))
            {
                // The flag is set before the launch, but the projectile hits on a later tick,
                // after this using block has already been disposed.
                DebugFlags.ForceNextCrit = true;
                // hpBefore only goes into the log line, to be compared by hand with hpAfter from
                // the verify action.
                float hpBefore = defender.health.summaryHealth.SummaryHealthPercent;
                Projectile projectile = (Projectile)GenSpawn.Spawn(projectileDef, player.Position, map);
                // The defender is both the used and the intended target. The weapon is passed as
                // the equipment so the hit is tied to the launcher's gun or bow.
                projectile.Launch(player, player.DrawPos, new LocalTargetInfo(defender), new LocalTargetInfo(defender), ProjectileHitFlags.IntendedTarget, false, weapon);
                // Stored only after a successful launch, so an early return above leaves the
                // previous defender in place.
                _lastRangedDefender = defender;
                MyLog.Message($"[TEST](ranged setup) called => attacker: {player.LabelShort}, weapon: {weaponDef.defName}, projectile: {projectileDef.defName}, hpBefore: {hpBefore:P2}");
            }
        }

        [Reloadable]
        [DebugAction("Zalvilor.CritHit", "Test: verify ranged damage applied", actionType = DebugActionType.Action)]
        public static void VerifyRangedDamageApplied()
        {
            Pawn defender = _lastRangedDefender;
            if (defender == null)
            {
                MyLog.Message("[TEST](ranged damage applied) return => result: FAIL, reason: no defender reference (TestArenaRangedCrit not run)");
                return;
            }
            // A defender that died, was destroyed or is no longer spawned counts as hit, and its
            // health is treated as 0 rather than read.
            bool removed = defender.Dead || defender.Destroyed || !defender.Spawned;
            float hpAfter = removed ? 0f : defender.health.summaryHealth.SummaryHealthPercent;
            // Passes when health dropped below 95%. For example, a defender at 100% that falls to
            // 93% logs OK, while one left at 97% logs FAIL.
            bool passed = removed || hpAfter < 0.95f;
            MyLog.Message($"[TEST](ranged damage applied) return => result: {(passed ? "OK" : "FAIL")}, defender: {defender.LabelShort}, dead: {removed}, hpAfter: {hpAfter:P2}");
        }

        [Reloadable]
        [DebugAction("Zalvilor.CritHit", "Test: animal attacker melee crit", actionType = DebugActionType.Action)]
        public static void TestAnimalAttackerMeleeCrit()
        {
            // Each kind test passes a list of pawn kind names to the spawn helper, so the test can
            // run with whichever kinds are available.
            RunKindMeleeCrit("animal", new[] { "Wolf_Timber", "Wolf_Arctic", "Cougar", "Bear_Grizzly", "Boomalope" });
        }

        [Reloadable]
        [DebugAction("Zalvilor.CritHit", "Test: insectoid attacker melee crit", actionType = DebugActionType.Action)]
        public static void TestInsectoidAttackerMeleeCrit()
        {
            RunKindMeleeCrit("insectoid", new[] { "Megaspider", "Spelopede", "Megascarab" });
        }

        [Reloadable]
        [DebugAction("Zalvilor.CritHit", "Test: mech attacker melee crit", actionType = DebugActionType.Action)]
        public static void TestMechAttackerMeleeCrit()
        {
            RunKindMeleeCrit("mech", new[] { "Mech_Scyther", "Mech_Centipede", "Mech_Pikeman" });
        }

        [Reloadable]
        [DebugAction("Zalvilor.CritHit", "Test: entity attacker melee crit", actionType = DebugActionType.Action)]
        public static void TestEntityAttackerMeleeCrit()
        {
            // Entity kinds come from the Anomaly DLC, so without it the test logs SKIP instead of
            // failing at spawn time.
            if (!ModsConfig.AnomalyActive)
            {
                MyLog.Message("[TEST](entity attacker) return => result: SKIP, reason: Anomaly DLC inactive");
                return;
            }
            RunKindMeleeCrit("entity", new[] { "Trispike", "Toughspike", "Bulbfreak", "Dreadmeld", "Fingerspike" });
        }

        [Reloadable]
        [DebugAction("Zalvilor.CritHit", "Test: mech ranged attacker crit", actionType = DebugActionType.Action)]
        public static void TestMechRangedAttackerCrit()
        {
            RunKindRangedCrit("mech ranged", new[] { "Mech_Lancer", "Mech_Pikeman", "Mech_Centipede", "Mech_Termite", "Mech_Tunneler" });
        }

        [Reloadable]
        [DebugAction("Zalvilor.CritHit", "Test: insectoid ranged attacker crit", actionType = DebugActionType.Action)]
        public static void TestInsectoidRangedAttackerCrit()
        {
            // Only logs a SKIP result; no pawns are spawned and no roll is made.
            MyLog.Message("[TEST](insectoid ranged setup) return => result: SKIP, reason: vanilla insectoids have no ranged verb");
        }

        [Reloadable]
        [DebugAction("Zalvilor.CritHit", "Test: entity ranged attacker crit", actionType = DebugActionType.Action)]
        public static void TestEntityRangedAttackerCrit()
        {
            if (!ModsConfig.AnomalyActive)
            {
                MyLog.Message("[TEST](entity ranged setup) return => result: SKIP, reason: Anomaly DLC inactive");
                return;
            }
            Map map = Find.CurrentMap;
            if (map == null)
            {
                MyLog.Warning("VERIFY entity ranged setup: FAIL (no current map)");
                return;
            }
            // The entity attacker targets a player-side defender, matching the kind melee tests.
            Pawn defender = DebugTestActionsHelper.AcquireOrSpawnPlayerDefender(map, "entity ranged setup");
            if (defender == null)
            {
                MyLog.Warning("VERIFY entity ranged setup: FAIL (could not acquire or spawn defender)");
                return;
            }
            Faction enemyFaction = Find.FactionManager.RandomEnemyFaction(false, false, true) ?? Faction.OfMechanoids;
            if (enemyFaction == null)
            {
                MyLog.Warning("VERIFY entity ranged setup: FAIL (no hostile faction)");
                return;
            }
            // Tries a cell 8 along +x. If it is off the map or not standable, it falls back to a
            // random walkable cell within 8 of the defender.
            IntVec3 spawnCell = defender.Position + new IntVec3(8, 0, 0);
            if (!spawnCell.InBounds(map) || !spawnCell.Standable(map))
            {
                spawnCell = CellFinder.RandomClosewalkCellNear(defender.Position, map, 8);
            }
            Pawn attacker = DebugTestActionsHelper.TrySpawnPawn("entity ranged attacker", new[] { "Gorehulk" }, enemyFaction, map, spawnCell);
            if (attacker == null)
            {
                MyLog.Warning("VERIFY entity ranged setup: FAIL (could not spawn Gorehulk)");
                return;
            }
            // The projectile comes from the Gorehulk ability rather than from a weapon, so there
            // is no equipment to pass to Launch below.
            AbilityDef ability = DefDatabase<AbilityDef>.GetNamed("SpineLaunch_Gorehulk", false);
            ThingDef projectileDef = ability?.verbProperties?.defaultProjectile;
            if (projectileDef == null)
            {
                MyLog.Warning("VERIFY entity ranged setup: SKIP (SpineLaunch_Gorehulk or its projectile not found)");
                return;
            }
            using (DebugTestActionsHelper.WithBoostedDamageFactor(10f))
            {
                DebugFlags.ForceNextCrit = true;
                float hpBefore = defender.health.summaryHealth.SummaryHealthPercent;
                Projectile projectile = (Projectile)GenSpawn.Spawn(projectileDef, attacker.Position, map);
                // No equipment argument is passed, unlike the weapon launch in
                // TestArenaRangedCrit. The defender is not stored in _lastRangedDefender, so
                // VerifyRangedDamageApplied does not check this launch.
                projectile.Launch(attacker, attacker.DrawPos, new LocalTargetInfo(defender), new LocalTargetInfo(defender), ProjectileHitFlags.IntendedTarget);
                MyLog.Message($"[TEST](entity ranged setup) called => attacker: {attacker.LabelShort}, ability: {ability.defName}, projectile: {projectileDef.defName}, hpBefore: {hpBefore:P2}");
            }
        }

        [Reloadable]
        [DebugAction("Zalvilor.CritHit", "Test: toggle off applyToMelee", actionType = DebugActionType.Action)]
        public static void TestToggleOffApplyToMelee()
        {
            // The lambda clears one setting. The second argument picks melee (true) or ranged
            // (false), and null candidates means a player pawn is the attacker.
            RunToggleOffSim("applyToMelee", true, null, s => s.applyToMelee = false);
        }

        [Reloadable]
        [DebugAction("Zalvilor.CritHit", "Test: toggle off applyToRanged", actionType = DebugActionType.Action)]
        public static void TestToggleOffApplyToRanged()
        {
            RunToggleOffSim("applyToRanged", false, null, s => s.applyToRanged = false);
        }

        [Reloadable]
        [DebugAction("Zalvilor.CritHit", "Test: toggle off allowAttackerAnimal", actionType = DebugActionType.Action)]
        public static void TestToggleOffAllowAttackerAnimal()
        {
            // Animal, mech, insectoid and entity toggles pass spawn candidates, so RunToggleOffSim
            // spawns a hostile attacker of that kind against a player defender.
            RunToggleOffSim("allowAttackerAnimal", true, new[] { "Wolf_Timber", "Wolf_Arctic", "Cougar", "Bear_Grizzly" }, s => s.allowAttackerAnimal = false);
        }

        [Reloadable]
        [DebugAction("Zalvilor.CritHit", "Test: toggle off allowAttackerMech", actionType = DebugActionType.Action)]
        public static void TestToggleOffAllowAttackerMech()
        {
            RunToggleOffSim("allowAttackerMech", true, new[] { "Mech_Scyther", "Mech_Centipede", "Mech_Pikeman" }, s => s.allowAttackerMech = false);
        }

        [Reloadable]
        [DebugAction("Zalvilor.CritHit", "Test: toggle off allowAttackerInsectoid", actionType = DebugActionType.Action)]
        public static void TestToggleOffAllowAttackerInsectoid()
        {
            RunToggleOffSim("allowAttackerInsectoid", true, new[] { "Megaspider", "Spelopede", "Megascarab" }, s => s.allowAttackerInsectoid = false);
        }

        [Reloadable]
        [DebugAction("Zalvilor.CritHit", "Test: toggle off allowAttackerEntity", actionType = DebugActionType.Action)]
        public static void TestToggleOffAllowAttackerEntity()
        {
            if (!ModsConfig.AnomalyActive)
            {
                MyLog.Message("[TEST](toggle off allowAttackerEntity) return => result: SKIP, reason: Anomaly DLC inactive");
                return;
            }
            RunToggleOffSim("allowAttackerEntity", true, new[] { "Trispike", "Toughspike", "Bulbfreak", "Dreadmeld", "Fingerspike" }, s => s.allowAttackerEntity = false);
        }

        /// <summary>
        /// Shared body of the kind melee tests. A player-side defender is found or spawned, then a
        /// hostile attacker of one of the listed kinds is placed within 3 cells and made to attack
        /// under a tenfold damage boost.
        /// </summary>
        private static void RunKindMeleeCrit(string kindLabel, string[] attackerKindCandidates)
        {
            Map map = Find.CurrentMap;
            if (map == null)
            {
                MyLog.Warning("Test: no current map");
                return;
            }
            Pawn defender = DebugTestActionsHelper.AcquireOrSpawnPlayerDefender(map, kindLabel + " attacker");
            if (defender == null)
            {
                MyLog.Warning($"VERIFY {kindLabel} attacker: FAIL (could not acquire or spawn defender)");
                return;
            }
            Faction enemyFaction = Find.FactionManager.RandomEnemyFaction(false, false, true) ?? Faction.OfMechanoids;
            if (enemyFaction == null)
            {
                MyLog.Warning($"VERIFY {kindLabel} attacker: FAIL (no hostile faction)");
                return;
            }
            Pawn attacker = DebugTestActionsHelper.TrySpawnPawn(kindLabel + " attacker", attackerKindCandidates, enemyFaction, map, CellFinder.RandomClosewalkCellNear(defender.Position, map, 3));
            if (attacker == null)
            {
                MyLog.Warning($"VERIFY {kindLabel} attacker: FAIL (could not spawn attacker)");
                return;
            }
            using (DebugTestActionsHelper.WithBoostedDamageFactor(10f))
            {
                DebugTestActionsHelper.RunMeleeCritAttack(kindLabel + " attacker", attacker, defender);
            }
        }

        /// <summary>
        /// Builds an attacker and defender pair, applies toggleOff inside a settings override
        /// scope, and forces one roll. OK means the switched-off setting kept a forced crit from
        /// happening.
        /// </summary>
        private static void RunToggleOffSim(string toggleLabel, bool isMelee, string[] kindCandidates, System.Action<CritHitSettings> toggleOff)
        {
            Map map = Find.CurrentMap;
            if (map == null)
            {
                MyLog.Warning($"VERIFY toggle off {toggleLabel}: FAIL (no current map)");
                return;
            }
            Pawn attacker;
            Pawn defender;
            // With no candidates, the player pawn attacks. The defender is the first other living
            // spawned pawn of any faction, and one is spawned only when no such pawn exists.
            if (kindCandidates == null)
            {
                attacker = DebugTestActionsHelper.FindPlayerPawn(map);
                if (attacker == null)
                {
                    MyLog.Warning($"VERIFY toggle off {toggleLabel}: FAIL (no player pawn)");
                    return;
                }
                defender = null;
                IReadOnlyList<Pawn> pawns = map.mapPawns.AllPawnsSpawned;
                for (int i = 0; i < pawns.Count; i++)
                {
                    Pawn candidate = pawns[i];
                    if (candidate.Dead)
                        continue;
                    if (ReferenceEquals(candidate, attacker))
                        continue;
                    defender = candidate;
                    break;
                }
                if (defender == null)
                {
                    // Unlike the other branches, this faction is not null-checked before it is
                    // passed to the spawn helper.
                    Faction enemyFaction = Find.FactionManager.RandomEnemyFaction(false, false, true) ?? Faction.OfMechanoids;
                    defender = DebugTestActionsHelper.TrySpawnPawn("toggle-off defender", new[] { "Tribesman", "Pirate", "Colonist" }, enemyFaction, map, CellFinder.RandomClosewalkCellNear(attacker.Position, map, 4));
                    if (defender == null)
                    {
                        MyLog.Warning($"VERIFY toggle off {toggleLabel}: FAIL (no defender)");
                        return;
                    }
                }
            }
            else
            {
                // With candidates, the roles reverse: the player pawn defends and a hostile pawn
                // of the toggled kind attacks from within 4 cells.
                defender = DebugTestActionsHelper.FindPlayerPawn(map);
                if (defender == null)
                {
                    MyLog.Warning($"VERIFY toggle off {toggleLabel}: FAIL (no player pawn)");
                    return;
                }
                Faction enemyFaction = Find.FactionManager.RandomEnemyFaction(false, false, true) ?? Faction.OfMechanoids;
                attacker = DebugTestActionsHelper.TrySpawnPawn(toggleLabel + " attacker", kindCandidates, enemyFaction, map, CellFinder.RandomClosewalkCellNear(defender.Position, map, 4));
                if (attacker == null)
                {
                    MyLog.Warning($"VERIFY toggle off {toggleLabel}: FAIL (could not spawn attacker)");
                    return;
                }
            }
            // The setting change lives only inside this block, and the override object is disposed
            // when it exits.
            using (DebugTestActionsHelper.WithSettingOverride(toggleOff))
            {
                DebugFlags.ForceNextCrit = true;
                CritResolver.Result result = CritResolver.Roll(attacker, defender, null, isMelee);
                // Cleared right after the roll so the flag set here does not stay true after this
                // test, whatever Roll did with it.
                DebugFlags.ForceNextCrit = false;
                // The test passes on a non-critical result, because the forced crit is expected to
                // be blocked by the disabled setting.
                bool blocked = !result.IsCritical;
                MyLog.Message($"[TEST](toggle off {toggleLabel}) return => result: {(blocked ? "OK" : "FAIL")}, isMelee: {isMelee}, attacker: {attacker.LabelShort} ({attacker.def?.defName}), defender: {defender.LabelShort}, IsCritical: {result.IsCritical}, finalChance: {result.FinalChance:P2}");
            }
        }

        /// <summary>
        /// Same shape as RunKindMeleeCrit, but the attacker stands farther off
        /// and the actual launch is left to the helper.
        /// </summary>
        private static void RunKindRangedCrit(string kindLabel, string[] attackerKindCandidates)
        {
            Map map = Find.CurrentMap;
            if (map == null)
            {
                MyLog.Warning("VERIFY " + kindLabel + " setup: FAIL (no current map)");
                return;
            }
            Pawn defender = DebugTestActionsHelper.AcquireOrSpawnPlayerDefender(map, kindLabel + " setup");
            if (defender == null)
            {
                MyLog.Warning("VERIFY " + kindLabel + " setup: FAIL (could not acquire or spawn defender)");
                return;
            }
            Faction enemyFaction = Find.FactionManager.RandomEnemyFaction(false, false, true) ?? Faction.OfMechanoids;
            if (enemyFaction == null)
            {
                MyLog.Warning("VERIFY " + kindLabel + " setup: FAIL (no hostile faction)");
                return;
            }
            // Starts 6 cells along +x from the defender. If that cell is off the map or not
            // standable, it falls back to a random walkable cell within 7.
            IntVec3 spawnCell = defender.Position + new IntVec3(6, 0, 0);
            if (!spawnCell.InBounds(map) || !spawnCell.Standable(map))
            {
                spawnCell = CellFinder.RandomClosewalkCellNear(defender.Position, map, 7);
            }
            Pawn attacker = DebugTestActionsHelper.TrySpawnPawn(kindLabel + " attacker", attackerKindCandidates, enemyFaction, map, spawnCell);
            if (attacker == null)
            {
                MyLog.Warning("VERIFY " + kindLabel + " setup: FAIL (could not spawn attacker)");
                return;
            }
            // The boost scope closes as soon as the helper returns. Any hit that lands later in
            // the game's ticks happens after the scope has ended.
            using (DebugTestActionsHelper.WithBoostedDamageFactor(10f))
            {
                DebugTestActionsHelper.RunRangedCritLaunch(kindLabel, attacker, defender);
            }
        }
    }
}
