// Stand-in for RoR2's items (the game): ItemDef/ItemTierDef and their catalogs, EquipmentDef/EquipmentCatalog, Inventory, ColorCatalog.
using System;
using System.Collections.Generic;
using System.Linq;
using RoR2.ExpansionManagement;
using UnityEngine;

namespace RoR2
{
    public enum ItemIndex { None = -1 }
    public enum EquipmentIndex { None = -1 }
    public enum ItemTier { Tier1, Tier2, Tier3, Lunar, Boss, NoTier, VoidTier1, VoidTier2, VoidTier3, VoidBoss, AssignedAtRuntime }
    public enum ItemTag { Any, Damage, Healing, Utility, OnKillEffect, EquipmentRelated, SprintRelated, AIBlacklist, BrotherBlacklist, WorldUnique, Scrap, CannotCopy, CannotSteal, CannotDuplicate, HoldoutZoneRelated, InteractableRelated }

    public class ItemTierDef : ScriptableObject
    {
        public enum PickupRules { Default, ConfirmFirst, ConfirmAll }

        [SerializeField] ItemTier _tier = ItemTier.AssignedAtRuntime;
        public ItemTier tier { get => _tier; set => _tier = value; }
        public ColorCatalog.ColorIndex colorIndex, darkColorIndex;
        public bool isDroppable = true, canScrap = true, canRestack = true, canRebirth = true;
        public PickupRules pickupRules;
        public Texture bgIconTexture;
        public GameObject highlightPrefab, dropletDisplayPrefab;
    }

    public class ItemDef : ScriptableObject
    {
        public ItemIndex itemIndex = ItemIndex.None;
        [SerializeField] ItemTierDef _itemTierDef;
        public ItemTier deprecatedTier = ItemTier.NoTier;
        public string nameToken, pickupToken, descriptionToken, loreToken;
        public bool canRemove = true, hidden;
        public ItemTag[] tags = new ItemTag[0];
        public ExpansionDef requiredExpansion;
        public Sprite pickupIconSprite;
        public GameObject pickupModelPrefab;

        // The tier: its tier def's when it has one, else the plain tier value.
        public ItemTier tier
        {
            get => _itemTierDef ? _itemTierDef.tier : deprecatedTier;
            set { deprecatedTier = value; _itemTierDef = ItemTierCatalog.GetItemTierDef(value); }
        }
        public bool ContainsTag(ItemTag tag) => tags != null && Array.IndexOf(tags, tag) >= 0;
    }

    public static class ItemTierCatalog
    {
        static ItemTierDef[] defs = new ItemTierDef[0];
        public static void SetItemTierDefs(ItemTierDef[] tiers) => defs = (tiers ?? new ItemTierDef[0]).Where(d => d).ToArray();
        public static ItemTierDef GetItemTierDef(ItemTier tier) => Array.Find(defs, d => d && d.tier == tier);
    }

    // The game's own items (RoR2Content.Items.all) keep the first indexes; the content packs' follow.
    public static class ItemCatalog
    {
        static ItemDef[] added = new ItemDef[0];
        static ItemDef[] defs = new ItemDef[0];

        public static void SetItemDefs(ItemDef[] items)
        {
            foreach (var d in added) if (d) d.itemIndex = ItemIndex.None;
            added = items ?? new ItemDef[0];
            Rebuild();
        }

        static void Rebuild()
        {
            var all = new List<ItemDef>(RoR2Content.Items.all);
            foreach (var d in added) if (d && !all.Contains(d)) all.Add(d);
            defs = all.ToArray();
            for (int i = 0; i < defs.Length; i++) defs[i].itemIndex = (ItemIndex)i;
            PickupCatalog.Rebuild();
        }

        // Rebuilt when a game item was remade (after an engine reset).
        static ItemDef[] Defs { get { if (RoR2Content.Items.all.Any(d => d.itemIndex == ItemIndex.None || (int)d.itemIndex >= defs.Length || defs[(int)d.itemIndex] != d)) Rebuild(); return defs; } }

        public static int itemCount => Defs.Length;
        public static IEnumerable<ItemDef> allItemDefs => Defs;
        public static ItemDef GetItemDef(ItemIndex index) => index >= 0 && (int)index < Defs.Length ? defs[(int)index] : null;

    }

    public class EquipmentDef : ScriptableObject
    {
        public EquipmentIndex equipmentIndex = EquipmentIndex.None;
        public string nameToken;
        public BuffDef passiveBuffDef;
        public Sprite pickupIconSprite;
        public GameObject pickupModelPrefab;
    }

    public static class EquipmentCatalog
    {
        static EquipmentDef[] defs = new EquipmentDef[0];
        public static int equipmentCount => defs.Length;
        public static IEnumerable<EquipmentDef> allEquipmentDefs => defs;

        public static void SetEquipmentDefs(EquipmentDef[] equipment)
        {
            foreach (var d in defs) if (d) d.equipmentIndex = EquipmentIndex.None;
            defs = (equipment ?? new EquipmentDef[0]).Where(d => d).ToArray();
            for (int i = 0; i < defs.Length; i++) defs[i].equipmentIndex = (EquipmentIndex)i;
            PickupCatalog.Rebuild();
        }

        public static EquipmentDef GetEquipmentDef(EquipmentIndex index) => index >= 0 && (int)index < defs.Length ? defs[(int)index] : null;
    }

    // Item stacks (permanent ones; no temporary items here) and the equipment held.
    public class Inventory : MonoBehaviour
    {
        readonly Dictionary<ItemIndex, int> stacks = new Dictionary<ItemIndex, int>();
        public EquipmentIndex currentEquipmentIndex = EquipmentIndex.None;
        public event Action onInventoryChanged;
        public static event Action<Inventory, ItemIndex, int> onServerItemGiven;

        public int GetItemCountPermanent(ItemIndex index) => stacks.TryGetValue(index, out int n) ? n : 0;
        public int GetItemCountPermanent(ItemDef item) => item ? GetItemCountPermanent(item.itemIndex) : 0;
        public int GetItemCount(ItemIndex index) => GetItemCountPermanent(index);

        public void GiveItemPermanent(ItemIndex index, int count = 1)
        {
            // This stub has no server check, whereas the game's method is server-only and returns
            // with a warning when it is called on a client.
            if (index == ItemIndex.None || !ItemCatalog.GetItemDef(index) || count <= 0) return;
            stacks[index] = GetItemCountPermanent(index) + count;
            onServerItemGiven?.Invoke(this, index, count);
            onInventoryChanged?.Invoke();
        }
        public void GiveItemPermanent(ItemDef item, int count = 1) { if (item) GiveItemPermanent(item.itemIndex, count); }

        public void RemoveItemPermanent(ItemIndex index, int count = 1)
        {
            int have = GetItemCountPermanent(index);
            if (have <= 0 || count <= 0) return;
            if (have <= count) stacks.Remove(index); else stacks[index] = have - count;
            onInventoryChanged?.Invoke();
        }
        public void RemoveItemPermanent(ItemDef item, int count = 1) { if (item) RemoveItemPermanent(item.itemIndex, count); }

        public void SetEquipmentIndex(EquipmentIndex index) { currentEquipmentIndex = index; onInventoryChanged?.Invoke(); }
    }

    public static class ColorCatalog
    {
        public enum ColorIndex
        {
            None, Tier1Item, Tier2Item, Tier3Item, LunarItem, Equipment, Interactable, Teleporter, Money, Blood, Unaffordable, Unlockable,
            LunarCoin, BossItem, Error, EasyDifficulty, NormalDifficulty, HardDifficulty, Tier1ItemDark, Tier2ItemDark, Tier3ItemDark,
            LunarItemDark, BossItemDark, WIP, Artifact, VoidItem, VoidItemDark, VoidCoin, Count
        }

        static readonly Color32[] colors =
        {
            new Color32(0, 0, 0, 0), new Color32(255, 255, 255, 255), new Color32(119, 255, 23, 255), new Color32(231, 84, 58, 255),
            new Color32(48, 127, 255, 255), new Color32(255, 128, 0, 255), new Color32(235, 232, 122, 255), new Color32(231, 84, 58, 255),
            new Color32(239, 235, 26, 255), new Color32(206, 0, 0, 255), new Color32(92, 92, 92, 255), new Color32(178, 178, 178, 255),
            new Color32(198, 173, 250, 255), new Color32(255, 235, 4, 255), new Color32(255, 0, 255, 255), new Color32(106, 170, 95, 255),
            new Color32(226, 183, 74, 255), new Color32(171, 43, 43, 255), new Color32(193, 193, 193, 255), new Color32(88, 149, 88, 255),
            new Color32(142, 49, 49, 255), new Color32(76, 108, 174, 255), new Color32(183, 163, 39, 255), new Color32(255, 0, 255, 255),
            new Color32(140, 114, 219, 255), new Color32(237, 127, 205, 255), new Color32(163, 84, 141, 255), new Color32(244, 173, 250, 255),
        };

        // Hookable (On.RoR2.ColorCatalog.GetColor); an index outside the table gives clear black.
        public static Color32 GetColor(ColorIndex colorIndex) => On.RoR2.ColorCatalog.CallGetColor(
            i => i >= 0 && (int)i < colors.Length ? colors[(int)i] : new Color32(0, 0, 0, 0), colorIndex);

        // "rrggbb" of GetColor's colour (hookable).
        public static string GetColorHexString(ColorIndex colorIndex) => On.RoR2.ColorCatalog.CallGetColorHexString(
            i => { var c = GetColor(i); return c.r.ToString("x2") + c.g.ToString("x2") + c.b.ToString("x2"); }, colorIndex);
    }
}
