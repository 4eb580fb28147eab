// Stand-in for RoR2BepInExPack's GameAssetPathsBetter (the game's addressable asset paths): a namespace with one static class per asset folder, one constant per asset.
// src writes GameAssetPathsBetter.X.Y through the alias src/DravaRio.csproj gives the namespace.
namespace RoR2BepInExPack.GameAssetPathsBetter
{
    /// <summary>
    /// Only a few folders and assets are listed here. The pack's namespace has a class for every
    /// asset folder of the game, so a path missing below will not compile against this stub even
    /// though it exists in the pack.
    /// </summary>
    public static class RoR2_Base_Bandit2
    {
        public const string Bandit2SmokeBomb_prefab = "RoR2/Base/Bandit2/Bandit2SmokeBomb.prefab";
    }
    public static class RoR2_Base_Beetle
    {
        public const string cscBeetle_asset = "RoR2/Base/Beetle/cscBeetle.asset";
        public const string cscBeetleQueen_asset = "RoR2/Base/Beetle/cscBeetleQueen.asset";
    }
    public static class RoR2_Base_Bison
    {
        public const string cscBison_asset = "RoR2/Base/Bison/cscBison.asset";
    }
    public static class RoR2_Base_blackbeach
    {
        public const string dccsBlackBeachMonsters_asset = "RoR2/Base/blackbeach/dccsBlackBeachMonsters.asset";
    }
    public static class RoR2_Base_Chest1
    {
        public const string iscChest1_asset = "RoR2/Base/Chest1/iscChest1.asset";
    }
    public static class RoR2_Base_Chest2
    {
        public const string iscChest2_asset = "RoR2/Base/Chest2/iscChest2.asset";
    }
    public static class RoR2_Base_Common
    {
        public const string BossOrb_prefab = "RoR2/Base/Common/BossOrb.prefab";
        public const string BossTierDef_asset = "RoR2/Base/Common/BossTierDef.asset";
        public const string Director_prefab = "RoR2/Base/Common/Director.prefab";
        public const string LogPickup_prefab = "RoR2/Base/Common/LogPickup.prefab";
        public const string texBossBGIcon_png = "RoR2/Base/Common/texBossBGIcon.png";
    }
    public static class RoR2_Base_Common_Props
    {
        public const string Geyser_prefab = "RoR2/Base/Common/Props/Geyser.prefab";
    }
    public static class RoR2_Base_Common_VFX
    {
        public const string matOpaqueDustLarge_mat = "RoR2/Base/Common/VFX/matOpaqueDustLarge.mat";
    }
    public static class RoR2_Base_dampcave
    {
        public const string dccsDampCaveMonsters_asset = "RoR2/Base/dampcave/dccsDampCaveMonsters.asset";
        public const string dpDampCaveMonsters_asset = "RoR2/Base/dampcave/dpDampCaveMonsters.asset";
    }
    public static class RoR2_Base_foggyswamp
    {
        public const string dccsFoggySwampMonsters_asset = "RoR2/Base/foggyswamp/dccsFoggySwampMonsters.asset";
    }
    public static class RoR2_Base_frozenwall
    {
        public const string dccsFrozenWallMonsters_asset = "RoR2/Base/frozenwall/dccsFrozenWallMonsters.asset";
        public const string dpFrozenWallMonsters_asset = "RoR2/Base/frozenwall/dpFrozenWallMonsters.asset";
    }
    public static class RoR2_Base_GoldChest
    {
        public const string iscGoldChest_asset = "RoR2/Base/GoldChest/iscGoldChest.asset";
    }
    public static class RoR2_Base_Golem
    {
        public const string cscGolem_asset = "RoR2/Base/Golem/cscGolem.asset";
    }
    public static class RoR2_Base_golemplains
    {
        public const string dccsGolemplainsMonsters_asset = "RoR2/Base/golemplains/dccsGolemplainsMonsters.asset";
        public const string dpGolemplainsInteractables_asset = "RoR2/Base/golemplains/dpGolemplainsInteractables.asset";
        public const string dpGolemplainsMonsters_asset = "RoR2/Base/golemplains/dpGolemplainsMonsters.asset";
    }
    public static class RoR2_Base_goolake
    {
        public const string dccsGooLakeMonsters_asset = "RoR2/Base/goolake/dccsGooLakeMonsters.asset";
    }
    public static class RoR2_Base_GreaterWisp
    {
        public const string cscGreaterWisp_asset = "RoR2/Base/GreaterWisp/cscGreaterWisp.asset";
    }
    public static class RoR2_Base_HermitCrab
    {
        public const string cscHermitCrab_asset = "RoR2/Base/HermitCrab/cscHermitCrab.asset";
    }
    public static class RoR2_Base_Jellyfish
    {
        public const string cscJellyfish_asset = "RoR2/Base/Jellyfish/cscJellyfish.asset";
    }
    public static class RoR2_Base_Lemurian
    {
        public const string cscLemurian_asset = "RoR2/Base/Lemurian/cscLemurian.asset";
    }
    public static class RoR2_Base_LemurianBruiser
    {
        public const string cscLemurianBruiser_asset = "RoR2/Base/LemurianBruiser/cscLemurianBruiser.asset";
    }
    public static class RoR2_Base_MiniMushroom
    {
        public const string cscMiniMushroom_asset = "RoR2/Base/MiniMushroom/cscMiniMushroom.asset";
    }
    public static class RoR2_Base_NewtStatue
    {
        public const string NewtStatue_prefab = "RoR2/Base/NewtStatue/NewtStatue.prefab";
    }
    public static class RoR2_Base_PortalGoldshores
    {
        public const string PortalGoldshores_prefab = "RoR2/Base/PortalGoldshores/PortalGoldshores.prefab";
        public const string iscGoldshoresPortal_asset = "RoR2/Base/PortalGoldshores/iscGoldshoresPortal.asset";
    }
    public static class RoR2_Base_PortalMS
    {
        public const string PortalMS_prefab = "RoR2/Base/PortalMS/PortalMS.prefab";
    }
    public static class RoR2_Base_PortalShop
    {
        public const string PortalShop_prefab = "RoR2/Base/PortalShop/PortalShop.prefab";
        public const string iscShopPortal_asset = "RoR2/Base/PortalShop/iscShopPortal.asset";
    }
    public static class RoR2_Base_rootjungle
    {
        public const string dccsRootJungleMonsters_asset = "RoR2/Base/rootjungle/dccsRootJungleMonsters.asset";
    }
    public static class RoR2_Base_Scrap
    {
        public const string PickupScrap_prefab = "RoR2/Base/Scrap/PickupScrap.prefab";
        public const string texScrapYellowIcon_png = "RoR2/Base/Scrap/texScrapYellowIcon.png";
    }
    public static class RoR2_Base_Scrapper
    {
        public const string ScrapperPickerPanel_prefab = "RoR2/Base/Scrapper/ScrapperPickerPanel.prefab";
    }
    public static class RoR2_Base_shipgraveyard
    {
        public const string dccsShipgraveyardMonsters_asset = "RoR2/Base/shipgraveyard/dccsShipgraveyardMonsters.asset";
    }
    public static class RoR2_Base_skymeadow
    {
        public const string dccsSkyMeadowMonsters_asset = "RoR2/Base/skymeadow/dccsSkyMeadowMonsters.asset";
    }
    public static class RoR2_Base_Titan
    {
        public const string cscTitanGolemPlains_asset = "RoR2/Base/Titan/cscTitanGolemPlains.asset";
    }
    public static class RoR2_Base_title_PostProcessing
    {
        public const string ppSceneGolemplains_asset = "RoR2/Base/title/PostProcessing/ppSceneGolemplains.asset";
    }
    public static class RoR2_Base_TripleShopLarge
    {
        public const string iscTripleShopLarge_asset = "RoR2/Base/TripleShopLarge/iscTripleShopLarge.asset";
    }
    public static class RoR2_Base_Vagrant
    {
        public const string cscVagrant_asset = "RoR2/Base/Vagrant/cscVagrant.asset";
    }
    public static class RoR2_Base_Wisp
    {
        public const string cscLesserWisp_asset = "RoR2/Base/Wisp/cscLesserWisp.asset";
    }
    public static class RoR2_Base_wispgraveyard
    {
        public const string dccsWispGraveyardMonsters_asset = "RoR2/Base/wispgraveyard/dccsWispGraveyardMonsters.asset";
        public const string dpWispGraveyardMonsters_asset = "RoR2/Base/wispgraveyard/dpWispGraveyardMonsters.asset";
    }
    public static class RoR2_DLC1_OptionPickup
    {
        public const string OptionPickerPanel_prefab = "RoR2/DLC1/OptionPickup/OptionPickerPanel.prefab";
    }
}
