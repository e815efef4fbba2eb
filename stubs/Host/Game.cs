// Stand-in for the game: the few types and members the plug-in reaches by name through
// reflection, and the run, chest and reward card screen that a person plays through the host.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using UnityEngine;

namespace Game
{
    public class Player : MonoBehaviour
    {
        public bool IsLocalPlayer;
        public float Experience;
        public int Gold;
        public readonly PlayerStats Stats = new();
        public readonly List<string> Items = new();
        public readonly List<Spell> Spells = new()
        {
            new ProjectileSpell { Name = "Fireball", Damage = 12f, Cooldown = 2f, Projectiles = 1f, ProjectileSpeed = 100f, MaxProjectiles = 4f },
            new AreaSpell { Name = "Frost Nova", Damage = 8f, Cooldown = 5f, Area = 100f, Duration = 2f, Knockback = 10f },
            new DiceSpell { Name = "Dice", Damage = 6f, Cooldown = 1f, CritChance = 10f, CritDamage = 150f, Bounces = 1f, Range = 100f },
        };

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Awake() { }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void AddExperience(float experience) => Experience += experience;
    }

    public class PlayerStats
    {
        public float MaxHealth = 100f, HealthRegen = 1f, Armor, MoveSpeed = 100f, Damage = 100f, Cooldown, Area = 100f, Projectiles = 1f,
            ProjectileSpeed = 100f, Duration = 100f, CritChance = 5f, CritDamage = 150f, Lifesteal;
        public float PickupRange = 100f, ExperienceGain = 100f, GoldGain = 100f, Luck, Revives, Rerolls = 1f, Banishes, Skips, Curse, DashCharges = 1f;
        public float Knockback, Pierce, Bounces, Range = 100f, Thorns, Dodge, Shield, BurnChance, FreezeChance, Execute;
    }

    public class Spell
    {
        public string Name;
        public float Damage, Cooldown;
    }

    public class ProjectileSpell : Spell { public float Projectiles, ProjectileSpeed, Pierce, MaxProjectiles; }
    public class AreaSpell : Spell { public float Area, Duration, Knockback; }
    public class DiceSpell : Spell { public float CritChance, CritDamage, Bounces, Range; }

    /// <summary>End-of-run gold, with the field names the game's compiled properties have.</summary>
    public class GoldReward
    {
        public int _BaseGold_k__BackingField, _BonusGoldFromFinalUpgrade_k__BackingField, _BonusGoldFromGoldGainStat_k__BackingField,
            _BonusGoldFromCurses_k__BackingField, _BonusGoldFromDifficulty_k__BackingField, _BonusGoldFromUnusedCharacter_k__BackingField;
    }

    public static class EndOfRun
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static GoldReward CalculateGold(Player player) => new()
        {
            _BaseGold_k__BackingField = 100 + (int)(player.Experience / 10f),
            _BonusGoldFromFinalUpgrade_k__BackingField = 20,
            _BonusGoldFromGoldGainStat_k__BackingField = (int)(player.Stats.GoldGain / 10f),
            _BonusGoldFromCurses_k__BackingField = (int)player.Stats.Curse,
            _BonusGoldFromDifficulty_k__BackingField = 25,
            _BonusGoldFromUnusedCharacter_k__BackingField = 15,
        };
    }

    public class RewardCard
    {
        public string Title;
        public bool IsScroll, Hidden;
    }

    public static class ItemCatalog
    {
        public static readonly List<RewardCard> Items = new[]
        {
            "Scroll of Fire", "Scroll of Frost", "Scroll of Haste", "Scroll of Warding", "Scroll of Plenty", "Scroll of Echoes",
        }.Select(t => new RewardCard { Title = t, IsScroll = true })
         .Concat(new[] { "Iron Ring", "Swift Boots", "Amulet", "Lucky Coin", "Health Potion", "Magnet" }.Select(t => new RewardCard { Title = t }))
         .ToList();
    }

    /// <summary>The native reward card screen: Current is the open one, null when closed.</summary>
    public class RewardScreen
    {
        public static RewardScreen Current;
        public readonly List<RewardCard> Cards;

        private RewardScreen(IEnumerable<RewardCard> cards) => Cards = cards.Select(c => new RewardCard { Title = c.Title, IsScroll = c.IsScroll }).ToList();

        private static IEnumerable<RewardCard> Draw(bool scrolls, int count) => ItemCatalog.Items.Where(i => i.IsScroll == scrolls).OrderBy(_ => Random.Shared.Next()).Take(count);

        /// <summary>The game's own 3-scroll reward.</summary>
        public static void OpenScrollReward() => Current = new RewardScreen(Draw(true, 3));

        /// <summary>The debug screen of every item.</summary>
        public static void OpenAllItems() => Current = new RewardScreen(ItemCatalog.Items);

        /// <summary>A chest's real reward: two scrolls and two other items.</summary>
        public static void OpenChest() => Current = new RewardScreen(Draw(true, 2).Concat(Draw(false, 2)).OrderBy(_ => Random.Shared.Next()));

        public List<RewardCard> Visible => Cards.Where(c => !c.Hidden).ToList();

        public void Close()
        {
            if (Current == this) Current = null;
        }

        /// <summary>Picks a visible card: the local player gets it and the screen closes.</summary>
        public void Pick(int index)
        {
            World.Local.Items.Add(Visible[index].Title);
            Close();
        }
    }

    /// <summary>The players of the current run.</summary>
    public static class World
    {
        public static readonly List<Player> Players = new();
        public static Player Local => Players.Find(p => p.IsLocalPlayer) ?? throw new InvalidOperationException("No run: type start");

        public static void StartSoloRun()
        {
            Players.Clear();
            RewardScreen.Current = null;
            Spawn(true);
        }

        public static void Join()
        {
            _ = Local;
            Spawn(false);
        }

        private static void Spawn(bool local)
        {
            var player = new Player { IsLocalPlayer = local };
            Players.Add(player);
            // Unity calls Awake itself when it creates a component, but this stub creates Player
            // with new and calls Awake directly here, after the player is already in Players.
            player.Awake();
        }

        public static GoldReward EndRun()
        {
            var reward = EndOfRun.CalculateGold(Local);
            Local.Gold += typeof(GoldReward).GetFields().Sum(f => (int)f.GetValue(reward));
            return reward;
        }
    }
}
