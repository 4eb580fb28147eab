/*
 * Fixed world positions and sizes of the valley's landmarks, point tests built on them, and
 * Describe, which packs them into a AllavoArena. The arena's callbacks reach the ripples, the duel
 * controller and the routes.
 */
using RoR2;
using UnityEngine;
using Path = System.IO.Path;

namespace DravaRio.FinalValley
{
  internal static class ValleyArena
  {
    // landmarks of the scene: the heads and hands in the rock, the pillar,
    // the waterfall and the river below
    internal static readonly Vector3 HashiramaHead = new Vector3(-54f, 68f, -205f);
    internal static readonly Vector3 MadaraHead = new Vector3(65f, 70f, -204f);
    internal static readonly Vector3 HashiramaHand = new Vector3(-33f, 37f, -209f);
    internal static readonly Vector3 MadaraHand = new Vector3(30f, 34f, -227f);
    internal static readonly Vector3 Pillar = new Vector3(0f, 0f, 2f);

    internal static readonly Vector3 WaterfallLip = new Vector3(0f, 22f, -207f);
    internal static readonly Vector3 RiverDownstream = new Vector3(0f, -126f, 70f);
    internal static readonly Vector3 RiverPool = new Vector3(0f, -126f, -150f);
    internal const float PillarRadius = 24f;
    internal const float WaterfallHalfWidth = 44f;
    /// <summary>
    /// OnRiver counts any point below RiverY plus its margin; with the default margin of 6, that is
    /// y below -120.
    /// </summary>
    internal const float RiverY = -126f;
    /// <summary>
    /// Describe also uses this as the upward ray length of the shelter test.
    /// </summary>
    internal const float PoolRadius = 80f;

    /// <summary>
    /// Both plateaus pass OnGrass (|x| 180 is above 150, y 14 is within -5 to 45), and so does the
    /// clearing at x -165.
    /// </summary>
    internal static readonly Vector3 PlateauHashirama = new Vector3(-180f, 14f, 0f);
    internal static readonly Vector3 PlateauMadara = new Vector3(180f, 14f, 0f);
    internal static readonly Vector3 ClearingHashirama = new Vector3(-165f, 14f, -165f);
    internal static readonly Vector3 PoolMiddle = new Vector3(0f, -127.5f, -125f);
    internal static readonly Vector3 PoolGiant = new Vector3(0f, -130f, -172f);
    internal static readonly Vector3 DuelSeal = new Vector3(0f, 0f, -14f);

    internal static readonly Vector3 Exit = new Vector3(0f, 0f, 12f);
    internal static readonly Vector3 RivalLanding = new Vector3(0f, 0f, 0f);

    // close to the river's surface
    internal static bool OnRiver(Vector3 at, float above = 6f) => at.y < RiverY + above;

    // on one of the plateaus
    internal static bool OnGrass(Vector3 at) => Mathf.Abs(at.x) > 150f && at.y > -5f && at.y < 45f;

    // something solid overhead within reach
    internal static bool Sheltered(Vector3 at, float reach = 80f)
        => Physics.Raycast(at + Vector3.up * 0.5f, Vector3.up, reach, LayerIndex.world.mask, QueryTriggerInteraction.Ignore);

    /// <summary>
    /// Each call builds new arrays and delegates. Tremble does nothing without ripples, and
    /// moveDuel does nothing while no duel controller instance exists.
    /// </summary>
    internal static AllavoArena Describe(ValleyRipples ripples) => new AllavoArena
    {
      center = Pillar,
      radius = 26f,

      heads = new[] { HashiramaHead, MadaraHead },
      hands = new[] { HashiramaHand, MadaraHand },
      lip = WaterfallLip,
      lipHalfWidth = WaterfallHalfWidth,
      riverY = RiverY,
      sheltered = at => Sheltered(at, PoolRadius),
      tremble = seconds => { if (ripples) ripples.Tremble(seconds); },

      plateaus = new[] { PlateauHashirama, PlateauMadara },
      grass = OnGrass,
      moveDuel = at => ValleyDuelController.instance?.MoveTo(at),
      throwTo = ValleyRoutes.Throw,
      clearings = new[] { ClearingHashirama },

      pool = PoolMiddle,
      poolRadius = PoolRadius,
      poolGiant = PoolGiant,
      poolFacing = Vector3.forward,
    };
  }
}
