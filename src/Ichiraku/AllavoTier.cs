/*
 * Defines an item tier of its own plus that tier's scrap. Init must run first: it creates the tier
 * def with its own tier value and colour indices, and the scrap item placed in the tier by
 * reflection. It also installs hooks that add the scrap and the tier's items back into each run's
 * available items and answer the two colour indices. Assign puts further items in the tier and
 * records them in items. FillContent dereferences def and scrap, so it needs Init before it; it
 * builds recoloured icons and prefabs from game assets and registers the tier and scrap. Texts
 * supplies the scrap's strings in English or Spanish.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using BepInEx;
using R2API;
using DravaRio.FinalValley;
using RoR2;
using RoR2.ContentManagement;
using RoR2.UI;
using UnityEngine;
using UnityEngine.AddressableAssets;
using RoR2BepInExPack;
using Rewired;
using Path = System.IO.Path;

namespace DravaRio.Ichiraku
{
  public static class AllavoTier
  {
    /// <summary>
    /// Prefix of the language tokens; the scrap's four tokens and Texts use the same keys.
    /// </summary>
    internal const string Token = "QUANENIA_ALLAVO_TIER_";

    // the highest level a stack counts for
    public const int MaxLevel = 3;

    // the tier's palette
    private static readonly Color32 Orange = new Color32(255, 136, 36, 255);
    private static readonly Color32 Violet = new Color32(150, 92, 255, 255);

    // text colours, lighter than the palette
    private static readonly Color32 Text = new Color32(186, 128, 255, 255);
    private static readonly Color32 TextDark = new Color32(104, 62, 170, 255);
    /// <summary>
    /// Only the hooks in Init give these indices a colour; everything else goes to the original
    /// lookup.
    /// </summary>
    private const ColorCatalog.ColorIndex TextIndex = (ColorCatalog.ColorIndex)1400;
    private const ColorCatalog.ColorIndex DarkIndex = (ColorCatalog.ColorIndex)1401;

    /// <summary>
    /// The item's tier is written straight through this field, so an item points at def itself.
    /// </summary>
    private static readonly FieldInfo TierField
        = typeof(ItemDef).GetField("_itemTierDef", BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public);

    /// <summary>
    /// Null until Init; FillContent later adds its icon, highlight and droplet.
    /// </summary>
    public static ItemTierDef def;
    /// <summary>
    /// The only scrap item of the tier; the pot grants it and the run hook keeps it available.
    /// </summary>
    public static ItemDef scrap;

    // the items of this tier
    public static readonly List<ItemDef> items = new List<ItemDef>();

    internal static void Init()
    {
      // a tier value of its own, far above the vanilla tiers
      def = ScriptableObject.CreateInstance<ItemTierDef>();
      def.name = "AllavoTierDef";
      // With the null-conditional, the tier value is set only when the field is found; otherwise
      // the def keeps its default tier.
      typeof(ItemTierDef).GetField("_tier", BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public)
          ?.SetValue(def, (ItemTier)7042);

      // own colour slots, served by the hooks below
      def.colorIndex = TextIndex;
      def.darkColorIndex = DarkIndex;
      def.isDroppable = true;

      // The tier's own rules forbid scrapping, restacking and rebirth; the pot converts items
      // itself.
      def.canScrap = false;
      def.canRestack = false;
      def.canRebirth = false;
      def.pickupRules = ItemTierDef.PickupRules.Default;


      // the tier's own scrap
      scrap = ScriptableObject.CreateInstance<ItemDef>();
      scrap.name = "AllavoScrap";
      scrap.nameToken = Token + "SCRAP_NAME";
      scrap.pickupToken = Token + "SCRAP_PICKUP";
      scrap.descriptionToken = Token + "SCRAP_DESC";
      scrap.loreToken = Token + "SCRAP_LORE";
      scrap.canRemove = true;
      scrap.hidden = false;
      scrap.tags = new[] { ItemTag.Scrap, ItemTag.CannotCopy };
      scrap.requiredExpansion = AllavoExpansion.def;
      // The scrap is itself an item of this tier, so it shares the tier's colours and droplet.
      TierField.SetValue(scrap, def);

      // the run's available items are rebuilt from the rule book; the scrap
      // and the tier's items are added back unless the expansion is disabled
      On.RoR2.Run.OnRuleBookUpdated += (orig, self, book) =>
      {
        // The original runs first, because it rebuilds the available items and would drop anything
        // added before it.
        orig(self, book);

        // Items stay out only when the expansion def exists and is disabled; if the def is null,
        // they are always added.
        if (AllavoExpansion.def && !self.IsExpansionEnabled(AllavoExpansion.def)) return;

        self.availableItems.Add(scrap.itemIndex);
        foreach (var item in items) self.availableItems.Add(item.itemIndex);
      };

      // the tier colours
      On.RoR2.ColorCatalog.GetColor += (orig, index) =>
      {
        // Only the two indices are answered here; every other index keeps its original colour.
        if (index == DarkIndex) return TextDark;
        if (index == TextIndex) return Text;
        return orig(index);
      };

      On.RoR2.ColorCatalog.GetColorHexString += (orig, index) =>
      {
        // The hex strings come from the same colours, so rich-text names match GetColor.
        if (index == DarkIndex) return Util.RGBToHex(TextDark);
        if (index == TextIndex) return Util.RGBToHex(Text);
        return orig(index);
      };
    }

    // puts an item in the tier and its pool
    public static void Assign(ItemDef item)
    {
      if (!item) return;

      TierField.SetValue(item, def);
      // Assigning an item twice rewrites its tier but adds no second entry.
      if (!items.Contains(item)) items.Add(item);
    }

    // the stack of one item in an inventory
    public static int Level(Inventory inventory, ItemDef item)
    {
      // A null inventory or item counts as level 0.
      if (!inventory || !item) return 0;
      // Raw permanent stack, not clamped; pass it to Level(int) for the clamp.
      return inventory.GetItemCountPermanent(item);
    }

    // a stack clamped to the levels
    public static int Level(int stack)
    {
      // A stack of 5 gives 3 and a negative count gives 0.
      return Mathf.Clamp(stack, 0, MaxLevel);
    }

    internal static void FillContent(ContentPack pack)
    {
      // the boss mark background, in the Allavo gradient
      Texture boss = Load<Texture2D>(GameAssetPathsBetter.RoR2_Base_Common.texBossBGIcon_png);
      // The background is replaced only when the load succeeds; otherwise the def keeps none.
      if (boss) def.bgIconTexture = Gradient(boss, "texAllavoBGIcon");

      // Boss rim and orb, cloned and recoloured
      var bossRim = Load<ItemTierDef>(GameAssetPathsBetter.RoR2_Base_Common.BossTierDef_asset)?.highlightPrefab;
      if (bossRim)
      {
        // A non-networked clone, recoloured while the game's boss prefab stays untouched.
        def.highlightPrefab = PrefabAPI.InstantiateClone(bossRim, "HighlightAllavoItem", false);
        var rect = def.highlightPrefab.GetComponent<HighlightRect>();
        if (rect) rect.highlightColor = Text;
      }

      var bossOrb = Load<GameObject>(GameAssetPathsBetter.RoR2_Base_Common.BossOrb_prefab);
      if (bossOrb)
      {
        def.dropletDisplayPrefab = PrefabAPI.InstantiateClone(bossOrb, "AllavoOrb", false);
        Recolour(def.dropletDisplayPrefab);
      }

      // the scrap: icon and model
      var scrapIcon = Load<Texture2D>(GameAssetPathsBetter.RoR2_Base_Scrap.texScrapYellowIcon_png);
      var scrapModel = Load<GameObject>(GameAssetPathsBetter.RoR2_Base_Scrap.PickupScrap_prefab);

      if (scrapIcon)
      {
        // The gradient copy is readable and made into a full-size sprite with a centred pivot.
        Texture2D read = Gradient(scrapIcon, "texAllavoScrapIcon");
        scrap.pickupIconSprite = Sprite.Create(
            read, new Rect(0, 0, read.width, read.height), new Vector2(0.5f, 0.5f));
      }

      if (scrapModel)
      {
        scrap.pickupModelPrefab = PrefabAPI.InstantiateClone(scrapModel, "PickupAllavoScrap", false);
        Recolour(scrap.pickupModelPrefab);
      }

      // Only the tier and its scrap are registered here; items passed to Assign are not added to
      // this pack.
      pack.itemTierDefs.Add(new[] { def });
      pack.itemDefs.Add(new[] { scrap });
    }

    private static T Load<T>(string path) where T : UnityEngine.Object
    {
      // Blocks until loaded; a missing asset logs a warning and returns null, so every caller
      // checks it.
      T asset = Addressables.LoadAssetAsync<T>(path).WaitForCompletion();
      if (!asset) Log.Warning("the Allavo tier: no " + path);
      return asset;
    }

    // source brightness kept, colour taken from a diagonal gradient
    // between the Orange/Violet constants above
    private static Texture2D Gradient(Texture source, string name)
    {
      // The source is blitted into a temporary sRGB RenderTexture and read back, so its pixels are
      // reachable even when the source texture is not CPU-readable.
      var buffer = RenderTexture.GetTemporary(
          source.width, source.height, 0, RenderTextureFormat.ARGB32, RenderTextureReadWrite.sRGB);
      // The active RenderTexture is saved and restored after ReadPixels, so the caller's rendering
      // target is unchanged.
      RenderTexture previous = RenderTexture.active;
      Graphics.Blit(source, buffer);
      RenderTexture.active = buffer;

      var read = new Texture2D(source.width, source.height, TextureFormat.RGBA32, false)
      {
        name = name
      };
      read.ReadPixels(new Rect(0, 0, source.width, source.height), 0, 0);

      RenderTexture.active = previous;
      RenderTexture.ReleaseTemporary(buffer);

      Color[] pixels = read.GetPixels();
      for (int y = 0; y < read.height; y++)
      {
        for (int x = 0; x < read.width; x++)
        {
          int i = y * read.width + x;
          Color pixel = pixels[i];

          // Brightness is the largest channel: white keeps the full gradient colour, mid-grey
          // (0.5) halves it, black stays black.
          float brightness = Mathf.Max(pixel.r, Mathf.Max(pixel.g, pixel.b));
          // Row 0 is the bottom, so position runs from about 0 at the top-left to about 2 at the
          // bottom-right. In a 64 by 64 texture, pixel (32, 32) gives 0.5 + 0.5 = 1, halved to
          // 0.5: the midpoint of Orange and Violet.
          float position = x / (float)read.width + (1 - y / (float)read.height);
          Color colour = Color.Lerp(Orange, Violet, position * 0.5f);

          pixels[i] = new Color(colour.r * brightness, colour.g * brightness, colour.b * brightness, pixel.a);
        }
      }

      read.SetPixels(pixels);
      // Apply uploads the edited pixels to the GPU.
      read.Apply();
      return read;
    }

    // particles alternate violet and orange, trails run from violet to clear
    // orange, lights go violet
    private static void Recolour(GameObject prefab)
    {
      // The counter runs across the whole hierarchy, so the first, third and later odd-numbered
      // systems are violet and the even-numbered ones orange.
      int systems = 0;
      foreach (var particle in prefab.GetComponentsInChildren<ParticleSystem>(true))
      {
        Color colour = systems++ % 2 == 0 ? (Color)Violet : Orange;

        var main = particle.main;
        main.startColor = colour;

        var fade = particle.colorOverLifetime;
        // Only systems that already fade are changed; their fade runs from the colour to the same
        // colour at zero alpha.
        if (fade.enabled)
        {
          fade.color = new ParticleSystem.MinMaxGradient(
              colour, new Color(colour.r, colour.g, colour.b, 0));
        }
      }

      foreach (var trail in prefab.GetComponentsInChildren<TrailRenderer>(true))
      {
        trail.startColor = Violet;
        trail.endColor = new Color32(Orange.r, Orange.g, Orange.b, 0);
      }

      foreach (var light in prefab.GetComponentsInChildren<Light>(true))
      {
        light.color = Violet;
      }

      // per-renderer material copies: several renderers can share one instance
      foreach (var renderer in prefab.GetComponentsInChildren<Renderer>(true))
      {
        // sharedMaterials returns a copy of the array, so the edited array is assigned back after
        // the loop.
        Material[] materials = renderer.sharedMaterials;
        for (int i = 0; i < materials.Length; i++)
        {
          if (!materials[i]) continue;

          // A new material per slot leaves the game's own materials unchanged.
          var copy = new Material(materials[i]);
          foreach (string property in new[] { "_Color", "_TintColor", "_EmColor" })
          {
            // _Color takes the light text colour, tint and emission take violet, and a material
            // without the property keeps its own value.
            if (copy.HasProperty(property))
              copy.SetColor(property, property == "_Color" ? (Color)Text : Violet);
          }

          materials[i] = copy;
        }

        renderer.sharedMaterials = materials;
      }
    }

    /// <summary>
    /// The caller chooses the language; all four scrap tokens are set for both.
    /// </summary>
    internal static void Texts(Language language, bool spanish)
    {
      language.SetStringByToken(Token + "SCRAP_NAME",
          spanish ? "Chatarra Allavo" : "Allavo Scrap");

      language.SetStringByToken(Token + "SCRAP_PICKUP",
          spanish ? "Teuchi la acepta antes que tus objetos."
                  : "Teuchi takes it before your items.");

      language.SetStringByToken(Token + "SCRAP_DESC",
          spanish ? "Lo que queda de un objeto Allavo en la olla de <style=cIsUtility>Ichiraku</style>. "
                    + "<style=cIsUtility>Teuchi</style> la acepta como pago antes que cualquiera de tus objetos."
                  : "What a Allavo item leaves in <style=cIsUtility>Ichiraku</style>'s pot. "
                    + "<style=cIsUtility>Teuchi</style> takes it as payment before any of your items.");

      language.SetStringByToken(Token + "SCRAP_LORE",
          spanish ? "\"No se tira nada. Todo acaba dando sabor al caldo.\""
                  : "\"Nothing gets thrown away. It all ends up flavouring the broth.\"");
    }
  }
}
