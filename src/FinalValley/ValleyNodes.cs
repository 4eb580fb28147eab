/*
 * Finds places to stand and to fly in the loaded level and turns them into two navigation graphs,
 * then saves them to a compressed file and reads them back at startup. The ground pass drops rays
 * down a grid over the region. The air pass samples a 3D grid. BuildGraph turns each list of
 * points into a NodeGraph: it tests links per hull, adds one-way geyser links, flags small islands
 * and fills a line-of-sight matrix. Bake must run while the level's colliders are loaded. Bake or
 * Load sets the shared ground and air fields. Write and Read must keep the same field order,
 * because the file holds no field names.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Reflection;
using System.Text;
using RoR2;
using RoR2.Navigation;
using UnityEngine;
using Debug = UnityEngine.Debug;
using Path = System.IO.Path;

namespace DravaRio.FinalValley
{
  /// <summary>
  /// Navigation for the level: baked on request (fv_bake) and saved next to the mod, then loaded
  /// at startup.
  /// </summary>
  internal static class ValleyNodes
  {
    /// <summary>
    /// Joined to ValleyMod.folder by FilePath, so the file lives next to the mod; Save overwrites
    /// it on every bake.
    /// </summary>
    public const string FileName = "FinalValley.nodes";

    /// <summary>
    /// Also the jump limit when linking ground nodes: a jump must need a height strictly between 0
    /// and this value.
    /// </summary>
    const float GroundStep      = 10f;  // metres between node candidates on open ground
    const float AirStep         = 20f;
    const float FlatGround      = 0.87f; // normal.y below this is a slope you cannot walk up
    /// <summary>
    /// Islands with fewer than this many nodes, counted over hull-0 links, lose their spawn and
    /// teleporter flags.
    /// </summary>
    const int   MinIsland       = 40;    // components with this few nodes are not part of the level
    /// <summary>
    /// An air spot counts only if a downward ray finds ground within this distance, and that ground
    /// is at least 5 m below.
    /// </summary>
    const float AirReach        = 75f;   // how far below a node the ground may be
    /// <summary>
    /// Node pairs farther apart than this are never ray-tested, so their sight bits stay false.
    /// </summary>
    const float SightReach      = 220f;
    const float TrunkClear      = 3f;
    /// <summary>
    /// Added to the probe capsule's radius when sweeping for trunks between two nodes.
    /// </summary>
    const float TrunkMargin     = 0.8f;

    /// <summary>
    /// Ground sampling covers 40 by 40 columns here: x runs from -195 to 195 and z from -268 to 122
    /// in steps of 10. Air uses 20 by 20 columns with 13 heights, from -115 to 125, so there are at
    /// most 5200 candidates.
    /// </summary>
    public static readonly Vector3 RegionMin = new Vector3(-195f, -140f, -268f);
    public static readonly Vector3 RegionMax = new Vector3(195f, 140f, 130f);

    /// <summary>
    /// Set by Bake or Load; both stay null when no file exists and no bake has run.
    /// </summary>
    internal static NodeGraph ground, air;
    internal static bool bakeOnLoad;

    /// <summary>
    /// These private members are reached by reflection because Write and Read copy the graph's raw
    /// arrays. If a name is missing, the field is null and the first use throws; when loading, Init
    /// catches that.
    /// </summary>
    static readonly FieldInfo nodesField          = typeof(NodeGraph).GetField("nodes",      BindingFlags.NonPublic | BindingFlags.Instance);
    static readonly FieldInfo linksField          = typeof(NodeGraph).GetField("links",      BindingFlags.NonPublic | BindingFlags.Instance);
    static readonly FieldInfo gatesField          = typeof(NodeGraph).GetField("gateNames",  BindingFlags.NonPublic | BindingFlags.Instance);
    static readonly FieldInfo bitsField           = typeof(SerializableBitArray).GetField("bytes", BindingFlags.NonPublic | BindingFlags.Instance);
    static readonly MethodInfo countChanged       = typeof(NodeGraph).GetMethod("OnNodeCountChanged", BindingFlags.NonPublic | BindingFlags.Instance);
    static readonly MethodInfo rebuildBlockMap    = typeof(NodeGraph).GetMethod("RebuildBlockMap",    BindingFlags.NonPublic | BindingFlags.Instance);

    static string FilePath => Path.Combine(ValleyMod.folder, FileName);

    /// <summary>
    /// Any failure while loading, such as a missing magic, a short file or a reflection error, is
    /// logged and does not stop the mod. Graphs assigned before the failure stay assigned.
    /// </summary>
    internal static void Init()
    {
      try { Load(); }
      catch (Exception e) { Log.Error("couldn't read " + FilePath + ": " + e); }
    }

    [ConCommand(commandName = "fv_bake", flags = ConVarFlags.None,
      helpText = "Final Valley: bake the stage's node graphs the next time it loads (then load it: set_scene zfinalvalley)")]
    static void CCBake(ConCommandArgs args)
    {
      // The command only sets the flag and bakes nothing here; the bake needs the level to be
      // loaded.
      bakeOnLoad = true;
      Debug.Log("[FinalValley] the node graphs bake the next time the Final Valley loads");
    }

    static int WorldMask => (int)LayerIndex.world.mask;

    /// <summary>Is this point inside the geometry; otherwise, how far up the ceiling is.</summary>
    static bool Inside(Vector3 point, out float ceiling)
    {
      ceiling = float.PositiveInfinity;

      bool front = Physics.Raycast(point, Vector3.up, out RaycastHit upward, 1000f, WorldMask, QueryTriggerInteraction.Ignore);
      // A back face above the point that comes before any front face means the point is enclosed.
      Physics.queriesHitBackfaces = true;
      bool back = Physics.Raycast(point, Vector3.up, out RaycastHit backward, 1000f, WorldMask, QueryTriggerInteraction.Ignore);
      // Resets to false rather than to the earlier value; Bake sets false before sampling and
      // restores the caller's setting when done.
      Physics.queriesHitBackfaces = false;
      if (back && (!front || backward.distance < upward.distance - 0.05f))
        return true;

      if (front)
        ceiling = upward.distance;

      return false;
    }

    static bool InRegion(Vector3 p) =>
      p.x >= RegionMin.x && p.x <= RegionMax.x && p.y >= RegionMin.y && p.y <= RegionMax.y && p.z >= RegionMin.z && p.z <= RegionMax.z;

    internal static bool IsWater(Collider collider)
    {
      // A collider on a root object has no parent, and Unity's bool conversion makes that false.
      var parent = collider.transform.parent;
      return parent && parent.name == "Water";
    }

    static bool IsTrunk(Collider collider) => collider.name == "TrunkColliders";

    /// <summary>Tree trunks block movement between nodes on either side of them.</summary>
    static bool NearTrunk(Vector3 at, float radius)
    {
      foreach (var collider in Physics.OverlapSphere(at, radius, WorldMask, QueryTriggerInteraction.Ignore))
        if (IsTrunk(collider)) return true;
      return false;
    }

    static bool TrunkBetween(Vector3 a, Vector3 b, float radius)
    {
      var delta = b - a;
      float distance = delta.magnitude;
      // Coincident points would give a zero direction after the division, so they are treated as
      // having no trunk between them.
      if (distance < 0.01f) return false;
      foreach (var hit in Physics.SphereCastAll(a, radius, delta / distance, distance, WorldMask, QueryTriggerInteraction.Ignore))
        if (IsTrunk(hit.collider)) return true;
      return false;
    }

    /// <summary>
    /// Fills three parallel lists, so index i in points, water and steep describes the same spot.
    /// Each column can give several spots, one per floor or ledge.
    /// </summary>
    static void CollectGround(List<Vector3> points, List<bool> water, List<bool> steep)
    {
      for (float x = RegionMin.x; x <= RegionMax.x; x += GroundStep)
        for (float z = RegionMin.z; z <= RegionMax.z; z += GroundStep)
        {
          // Starts 300 m above the region's top and reaches 1000 m down, to -560, well below
          // RegionMin.y.
          var hits = Physics.RaycastAll(new Vector3(x, RegionMax.y + 300f, z), Vector3.down, 1000f, WorldMask, QueryTriggerInteraction.Ignore);
          // RaycastAll hits come in no set order; sorting top to bottom makes below always the
          // last accepted spot above the current hit.
          Array.Sort(hits, (a, b) => a.distance.CompareTo(b.distance));
          float below = float.PositiveInfinity;
          foreach (var hit in hits)
          {
            var point = hit.point;
            // Normals between 0.7 and FlatGround still make nodes, but are marked steep.
            if (hit.normal.y < 0.7f) continue; // a wall or an underside
            // Skips hits less than 2.5 m under the last accepted spot, such as the underside pair
            // of a thin floor. below changes only when a spot is accepted.
            if (below - point.y < 2.5f) continue; // both sides of a thin collider
            if (!InRegion(point)) continue;
            // No nodes on the trunks themselves.
            if (IsTrunk(hit.collider)) continue;
            // Not inside the geometry, and with room to stand under the ceiling.
            if (Inside(point + Vector3.up * 0.1f, out float ceiling) || ceiling < 2.6f) continue;
            // Room for a character's body above the point.
            if (Physics.CheckCapsule(point + Vector3.up * 0.6f, point + Vector3.up * 1.6f, 0.45f, WorldMask, QueryTriggerInteraction.Ignore)) continue;
            // Keep clear of the trunks.
            if (NearTrunk(point + Vector3.up, TrunkClear)) continue;
            points.Add(point);
            water.Add(IsWater(hit.collider));
            steep.Add(hit.normal.y < FlatGround);
            below = point.y;
          }
        }
    }

    /// <summary>
    /// Starts 25 m above the region floor and keeps spots with 4 m of clear space around them and a
    /// ceiling at least 4 m up.
    /// </summary>
    static void CollectAir(List<Vector3> points)
    {
      for (float x = RegionMin.x; x <= RegionMax.x; x += AirStep)
        for (float z = RegionMin.z; z <= RegionMax.z; z += AirStep)
          for (float y = RegionMin.y + 25f; y <= RegionMax.y; y += AirStep)
          {
            var point = new Vector3(x, y, z);
            if (!InRegion(point) || Inside(point, out float ceiling) || ceiling < 4f) continue;
            if (Physics.CheckSphere(point, 4f, WorldMask, QueryTriggerInteraction.Ignore)) continue;
            if (!Physics.Raycast(point, Vector3.down, out RaycastHit down, AirReach, WorldMask, QueryTriggerInteraction.Ignore)) continue; // no ground below
            if (down.distance < 5f) continue;
            points.Add(point);
          }
    }

    /// <summary>
    /// Called once per hull for the same pair, so it merges into one link per direction. Distance
    /// and jump height keep their maximum and hull masks are ORed together. Only hulls that needed
    /// a jump go into jumpHullMask.
    /// </summary>
    static void AddLink(MapNode a, MapNode b, float distance, float jump, int hulls)
    {
      var index = a.links.FindIndex(l => l.nodeB == b);
      if (index < 0) { a.links.Add(new MapNode.Link { nodeB = b, gateName = b.gateName }); index = a.links.Count - 1; }
      var link = a.links[index];
      link.distanceScore = Mathf.Max(link.distanceScore, distance);
      link.minJumpHeight = Mathf.Max(link.minJumpHeight, jump);
      link.hullMask |= hulls;
      if (jump > 0) link.jumpHullMask |= hulls;
      // The indexer hands back a copy of the link struct, so the changed copy must be stored
      // again.
      a.links[index] = link;
    }

    static bool Clear(MapNode.MoveProbe probe, Vector3 centre)
    {
      // A CharacterController is a collider; switching it off keeps the probe's own body out of
      // its overlap test. Callers treat a true result as "the character fits here".
      probe.testCharacterController.enabled = false;
      bool result = probe.CapsuleOverlapTest(centre);
      probe.testCharacterController.enabled = true;
      return result;
    }

    /// <summary>Spatial hash: for each point, the others within reach.</summary>
    static List<int>[] Neighbours(List<Vector3> points, float reach)
    {
      // Cells are reach wide, so any point within reach lies in the same cell or one of the 26
      // around it. Checking those 27 cells finds every neighbour. Each pair appears in both
      // points' lists, so links are tested in both directions.
      var grid = new Dictionary<Vector3Int, List<int>>();
      Func<Vector3, Vector3Int> cell = p => new Vector3Int(Mathf.FloorToInt(p.x / reach), Mathf.FloorToInt(p.y / reach), Mathf.FloorToInt(p.z / reach));
      for (int i = 0; i < points.Count; i++)
      {
        var c = cell(points[i]);
        if (!grid.TryGetValue(c, out var list)) grid[c] = list = new List<int>();
        list.Add(i);
      }
      var result = new List<int>[points.Count];
      for (int i = 0; i < points.Count; i++)
      {
        result[i] = new List<int>();
        var c = cell(points[i]);
        for (int dx = -1; dx <= 1; dx++) for (int dy = -1; dy <= 1; dy++) for (int dz = -1; dz <= 1; dz++)
        {
          if (!grid.TryGetValue(new Vector3Int(c.x + dx, c.y + dy, c.z + dz), out var list)) continue;
          foreach (int j in list)
            if (j != i && (points[j] - points[i]).sqrMagnitude < reach * reach) result[i].Add(j);
        }
      }
      return result;
    }

    static NodeGraph BuildGraph(string name, List<Vector3> points, List<bool> water, List<bool> steep, MapNodeGroup.GraphType type, IList<ValleyStage.Geyser> geysers)
    {
      var stopwatch = Stopwatch.StartNew();
      // Each point gets a GameObject with a MapNode, because the flag and move tests work on real
      // MapNodes. The root is destroyed once the graph has its nodes.
      var root = new GameObject("FV_" + name);
      var nodes = new List<MapNode>(points.Count);
      foreach (var point in points)
      {
        var go = new GameObject("MapNode");
        go.transform.SetParent(root.transform, false);
        go.transform.position = point;
        nodes.Add(go.AddComponent<MapNode>());
      }
      // Makes the physics engine see the new transforms before any probe or raycast runs.
      Physics.SyncTransforms();

      // Ceiling and teleporter flags.
      int teleporters = 0;
      // water and steep are read only in the ground branch, which is why the air graph may pass
      // null for them.
      if (type == MapNodeGroup.GraphType.Ground)
        for (int i = 0; i < nodes.Count; i++)
        {
          var node = nodes[i];
          if (node.TestNoCeiling()) node.flags |= NodeFlags.NoCeiling;
          if (water[i] || steep[i])
          {
            // No chests or shrines on the river or on steep ground.
            node.flags |= NodeFlags.NoChestSpawn | NodeFlags.NoShrineSpawn;
          }
          else if (node.TestTeleporterOK()) { node.flags |= NodeFlags.TeleporterOK; teleporters++; }
        }

      // Air nodes sit on a 20 m grid, twice the ground spacing, so they search twice as far.
      float reach = type == MapNodeGroup.GraphType.Ground ? MapNode.maxConnectionDistance : MapNode.maxConnectionDistance * 2f;
      var close = Neighbours(points, reach);

      var probe = new MapNode.MoveProbe();
      probe.Init();
      int tests = 0;
      for (int i = 0; i < nodes.Count; i++)
      {
        var a = points[i];
        foreach (int j in close[i])
        {
          var b = points[j];
          float distance = Vector3.Distance(a, b);

          // Every pair is tested for every hull; a pair can end up linked for small hulls only.
          for (int hull = 0; hull < (int)HullClassification.Count; hull++)
          {
            probe.SetHull((HullClassification)hull);
            tests++;

            if (type == MapNodeGroup.GraphType.Ground)
            {
              // Test from the capsule's centre standing on the ground.
              var legUp = Vector3.up * (probe.testCharacterController.height * 0.5f + 0.01f);
              var from = probe.GetGroundPosition(a) + legUp;
              var to = probe.GetGroundPosition(b) + legUp;
              // The character must fit at either end.
              if (!Clear(probe, from) || !Clear(probe, to)) continue;
              if (TrunkBetween(from, to, probe.testCharacterController.radius + TrunkMargin)) continue;
              bool walk = probe.GroundTest(from, to, 6f);
              float jump = walk ? 0f : probe.JumpTest(from, to, 7.5f);
              // A jump of 0 means the jump test failed. Heights of 10 or more are also rejected,
              // so a pair that needs a 12 m jump gets no link.
              if (!walk && !(jump > 0f && jump < GroundStep)) continue;
              AddLink(nodes[i], nodes[j], distance, jump, 1 << hull);
            }
            else
            {
              if (!Clear(probe, a) || !Clear(probe, b)) continue;
              if (!probe.FlyTest(a, b, 6f)) continue;
              AddLink(nodes[i], nodes[j], distance, 0, 1 << hull);
            }
          }
        }
      }
      probe.Destroy();
      long linkTime = stopwatch.ElapsedMilliseconds;

      // Geysers are one-way links from their foot to their landing.
      int geyserTeleports = 0;
      if (geysers != null)
        foreach (var geyser in geysers)
        {
          // Returns -1 when no node lies within range; the foot must be within 8 m and the landing
          // within 12 m, otherwise that geyser is skipped with a warning.
          int from = Nearest(points, geyser.at, 8f);
          int to = Nearest(points, geyser.to, 12f);
          if (from < 0 || to < 0) { Debug.LogWarning($"[FinalValley] geyser at {geyser.at} has no node at {(from < 0 ? "its foot" : "its landing")}"); continue; }
          nodes[from].links.Add(new MapNode.Link { nodeB = nodes[to], distanceScore = Vector3.Distance(points[from], points[to]), hullMask = ~0, gateName = "" });
          geyserTeleports++;
        }

      // Islands: small groups of nodes that cannot walk anywhere else are not part of the level.
      int orphans = 0;
      if (type == MapNodeGroup.GraphType.Ground)
      {
        // Union-find over links usable by hull 0, with path compression in find. Links are joined
        // as if undirected, so a geyser joins its foot's and landing's groups. A group of 25 nodes
        // is under 40, so its nodes lose spawning and teleporter use, and the teleporter count
        // drops to match.
        var indexes = new Dictionary<MapNode, int>();
        for (int i = 0; i < nodes.Count; i++) indexes[nodes[i]] = i;
        var parent = new int[nodes.Count];
        for (int i = 0; i < parent.Length; i++) parent[i] = i;
        Func<int, int> find = null;
        find = i => parent[i] == i ? i : parent[i] = find(parent[i]);
        for (int i = 0; i < nodes.Count; i++)
          foreach (var link in nodes[i].links)
            if ((link.hullMask & 1) != 0) parent[find(i)] = find(indexes[link.nodeB]);
        var sizes = new Dictionary<int, int>();
        for (int i = 0; i < nodes.Count; i++) { int r = find(i); sizes.TryGetValue(r, out int s); sizes[r] = s + 1; }
        for (int i = 0; i < nodes.Count; i++)
          if (sizes[find(i)] < MinIsland)
          {
            nodes[i].flags |= NodeFlags.NoCharacterSpawn | NodeFlags.NoChestSpawn | NodeFlags.NoShrineSpawn;
            if ((nodes[i].flags & NodeFlags.TeleporterOK) != 0) teleporters--;
            nodes[i].flags &= ~NodeFlags.TeleporterOK;
            orphans++;
          }
      }

      // Sight-blocking matrix, rays from 1 m above each node.
      var sight = new List<SerializableBitArray>(nodes.Count);
      for (int i = 0; i < nodes.Count; i++) sight.Add(new SerializableBitArray(nodes.Count));
      int rays = 0;
      for (int i = 0; i < nodes.Count; i++)
      {
        sight[i][i] = true;
        for (int j = i + 1; j < nodes.Count; j++)
        {
          if ((points[j] - points[i]).sqrMagnitude > SightReach * SightReach) continue;
          rays++;
          if (!Physics.Linecast(points[i] + Vector3.up, points[j] + Vector3.up, WorldMask)) sight[i][j] = sight[j][i] = true;
        }
      }

      var graph = ScriptableObject.CreateInstance<NodeGraph>();
      graph.name = "FinalValley" + name;
      graph.SetNodes(nodes.AsReadOnly(), sight.AsReadOnly());
      // The graph is not part of the scene, so this flag keeps Unity from unloading it as an
      // unused asset.
      graph.hideFlags = HideFlags.DontUnloadUnusedAsset;

      int total = 0;
      foreach (var node in nodes) total += node.links.Count;
      UnityEngine.Object.DestroyImmediate(root);
      Debug.Log($"[FinalValley] {name}: {nodes.Count} nodes, {total} links ({geyserTeleports} geysers), {teleporters} teleporter spots, {orphans} on islands, {tests} link tests in {linkTime} ms, {rays} sight casts, {stopwatch.ElapsedMilliseconds} ms");
      return graph;
    }

    /// <summary>
    /// Linear search for the closest point strictly within range; ties keep the lower index and -1
    /// means none.
    /// </summary>
    static int Nearest(List<Vector3> points, Vector3 target, float within)
    {
      int best = -1;
      float bestd = within * within;
      for (int i = 0; i < points.Count; i++)
      {
        float d = (points[i] - target).sqrMagnitude;
        if (d < bestd) { bestd = d; best = i; }
      }
      return best;
    }

    internal static void Bake(IList<ValleyStage.Geyser> geysers)
    {
      var stopwatch = Stopwatch.StartNew();
      // Back-face hits stay off while baking so only Inside turns them on; the caller's setting
      // comes back even if the bake throws.
      bool hitBackfaces = Physics.queriesHitBackfaces;
      Physics.queriesHitBackfaces = false;
      Physics.SyncTransforms();
      try
      {
        var points = new List<Vector3>();
        var water = new List<bool>();
        var steep = new List<bool>();
        CollectGround(points, water, steep);
        var air = new List<Vector3>();
        CollectAir(air);
        Debug.Log($"[FinalValley] bake: {points.Count} ground spots ({water.FindAll(w => w).Count} on the river, {steep.FindAll(s => s).Count} steep), {air.Count} air spots in {stopwatch.ElapsedMilliseconds} ms");

        ground = BuildGraph("Ground", points, water, steep, MapNodeGroup.GraphType.Ground, geysers);
        ValleyNodes.air = BuildGraph("Air", air, null, null, MapNodeGroup.GraphType.Air, null);
        Save();
        Debug.Log($"[FinalValley] baked in {stopwatch.ElapsedMilliseconds} ms, saved {FilePath}");
      }
      finally
      {
        Physics.queriesHitBackfaces = hitBackfaces;
      }
    }

    static void Save()
    {
      // The using declarations dispose in reverse order, so the compressed data is flushed before
      // the file closes. The file holds the "FVN1" magic, then the ground graph, then the air
      // graph.
      using var stream = File.Create(FilePath);
      using var zip = new GZipStream(stream, CompressionLevel.Optimal);
      using var writer = new BinaryWriter(zip);
      writer.Write(Encoding.ASCII.GetBytes("FVN1"));
      Write(writer, ground);
      Write(writer, air);
    }

    static void Write(BinaryWriter writer, NodeGraph graph)
    {
      // Reads the graph's private arrays directly. Each node is stored as its position, link
      // range, hull, gate and flag values, then its sight mask as bit length, byte count and
      // bytes.
      var nodes = (NodeGraph.Node[])nodesField.GetValue(graph);
      var links = (NodeGraph.Link[])linksField.GetValue(graph);
      var gates = (List<string>)gatesField.GetValue(graph);
      writer.Write(nodes.Length);
      foreach (var node in nodes)
      {
        writer.Write(node.position.x); writer.Write(node.position.y); writer.Write(node.position.z);
        writer.Write(node.linkListIndex.index); writer.Write(node.linkListIndex.size);
        // Flags are stored as one byte and Read narrows them the same way, so only the low eight
        // flag bits survive.
        writer.Write((int)node.forbiddenHulls); writer.Write(node.gateIndex); writer.Write((byte)node.flags);
        var bits = node.lineOfSightMask.GetBytes();
        writer.Write(node.lineOfSightMask.length); writer.Write(bits.Length); writer.Write(bits);
      }
      writer.Write(links.Length);
      foreach (var link in links)
      {
        writer.Write(link.nodeIndexA.nodeIndex); writer.Write(link.nodeIndexB.nodeIndex);
        writer.Write(link.distanceScore); writer.Write(link.maxSlope); writer.Write(link.minJumpHeight);
        writer.Write(link.hullMask); writer.Write(link.jumpHullMask); writer.Write(link.gateIndex);
      }
      writer.Write(gates.Count);
      // BinaryWriter cannot write a null string, so missing gate names become empty strings.
      foreach (var gate in gates) writer.Write(gate ?? "");
    }

    static void Load()
    {
      // A missing file is not an error: the graphs stay null and the level has no navigation until
      // someone bakes.
      if (!File.Exists(FilePath)) { Log.Warning("no " + FileName + " yet: the Final Valley has no navigation (fv_bake)"); return; }
      using (var stream = File.OpenRead(FilePath))
      using (var zip = new GZipStream(stream, CompressionMode.Decompress))
      using (var reader = new BinaryReader(zip))
      {
        // Throws on a wrong header; Init catches it and logs the path.
        if (Encoding.ASCII.GetString(reader.ReadBytes(4)) != "FVN1") throw new Exception("not a node file");
        ground = Read(reader, "FinalValleyGround");
        ValleyNodes.air = Read(reader, "FinalValleyAir");
      }
      Log.Info("node graphs: ground " + ((NodeGraph.Node[])nodesField.GetValue(ground)).Length + ", air " + ((NodeGraph.Node[])nodesField.GetValue(air)).Length);
    }

    static NodeGraph Read(BinaryReader reader, string name)
    {
      // Reads fields in exactly the order Write wrote them; any mismatch shifts every later value.
      var nodes = new NodeGraph.Node[reader.ReadInt32()];
      for (int i = 0; i < nodes.Length; i++)
      {
        var node = new NodeGraph.Node
        {
          position = new Vector3(reader.ReadSingle(), reader.ReadSingle(), reader.ReadSingle()),
          linkListIndex = new NodeGraph.LinkListIndex { index = reader.ReadInt32(), size = reader.ReadUInt32() },
          forbiddenHulls = (HullMask)reader.ReadInt32(),
          gateIndex = reader.ReadByte(),
          flags = (NodeFlags)reader.ReadByte()
        };
        // Builds a mask of the saved bit length, then replaces its byte array with the saved
        // bytes.
        var mask = new SerializableBitArray(reader.ReadInt32());
        bitsField.SetValue(mask, reader.ReadBytes(reader.ReadInt32()));
        node.lineOfSightMask = mask;
        nodes[i] = node;
      }
      var links = new NodeGraph.Link[reader.ReadInt32()];
      for (int i = 0; i < links.Length; i++)
        links[i] = new NodeGraph.Link
        {
          nodeIndexA = new NodeGraph.NodeIndex(reader.ReadInt32()),
          nodeIndexB = new NodeGraph.NodeIndex(reader.ReadInt32()),
          distanceScore = reader.ReadSingle(), maxSlope = reader.ReadSingle(), minJumpHeight = reader.ReadSingle(),
          hullMask = reader.ReadInt32(), jumpHullMask = reader.ReadInt32(), gateIndex = reader.ReadByte()
        };
      var gates = new List<string>();
      // n is read once, before the loop, and gives the number of gate names that follow.
      for (int n = reader.ReadInt32(), i = 0; i < n; i++) gates.Add(reader.ReadString());

      var graph = ScriptableObject.CreateInstance<NodeGraph>();
      graph.name = name;
      // Sets the private arrays directly instead of calling SetNodes. After all three are in
      // place, the graph's two private rebuild methods are invoked in this order.
      nodesField.SetValue(graph, nodes);
      linksField.SetValue(graph, links);
      gatesField.SetValue(graph, gates);
      countChanged.Invoke(graph, null);
      rebuildBlockMap.Invoke(graph, null);
      graph.hideFlags = HideFlags.DontUnloadUnusedAsset;
      return graph;
    }
  }
}
