// Stand-in for RoR2's navigation (the game): NodeGraph (private nodes/links/gateNames), MapNode and its move probe, MapNodeGroup, NodeFlags, HullClassification, SerializableBitArray.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using UnityEngine;

namespace RoR2
{
    public enum HullClassification { Human, Golem, BeetleQueen, Count }

    public struct HullDef
    {
        public float radius, height;
        static readonly HullDef[] defs = { new HullDef { radius = 0.5f, height = 2f }, new HullDef { radius = 1.8f, height = 6f }, new HullDef { radius = 5f, height = 10f } };
        public static HullDef Find(HullClassification hull) => hull >= 0 && hull < HullClassification.Count ? defs[(int)hull] : defs[0];
    }

    // A fixed-length array of bits kept in bytes.
    [Serializable]
    public class SerializableBitArray
    {
        [SerializeField] byte[] bytes;
        public readonly int length;

        public SerializableBitArray(int length) { this.length = length; bytes = new byte[(length + 7) / 8]; }

        public bool this[int index]
        {
            get => index >= 0 && index < length && (bytes[index >> 3] & (1 << (index & 7))) != 0;
            set { if (index < 0 || index >= length) throw new IndexOutOfRangeException(); if (value) bytes[index >> 3] |= (byte)(1 << (index & 7)); else bytes[index >> 3] &= (byte)~(1 << (index & 7)); }
        }

        public byte[] GetBytes() => (byte[])bytes.Clone();
    }
}

namespace RoR2.Navigation
{
    [Flags]
    public enum NodeFlags : byte { None = 0, NoCeiling = 1, TeleporterOK = 2, NoCharacterSpawn = 4, NoChestSpawn = 8, NoShrineSpawn = 16 }

    public class MapNodeGroup : MonoBehaviour
    {
        public enum GraphType { Ground, Air, Rail }
    }

    // A navigation point in a scene; its links are to other MapNodes.
    public class MapNode : MonoBehaviour
    {
        public const float maxConnectionDistance = 15f;

        public struct Link
        {
            public MapNode nodeB;
            public float distanceScore, maxSlope, minJumpHeight;
            public int hullMask, jumpHullMask;
            public string gateName;
        }

        public List<Link> links = new List<Link>();
        public HullMask forbiddenHulls;
        public NodeFlags flags;
        public string gateName = "";

        static int World => LayerIndex.world.mask;

        public bool TestNoCeiling() => !Physics.Raycast(transform.position + Vector3.up, Vector3.up, 100f, World);

        // Level ground all around (a ring of 7.5 m) for a teleporter.
        public bool TestTeleporterOK()
        {
            var at = transform.position;
            for (int i = 0; i < 8; i++)
            {
                var p = at + Quaternion.Euler(0f, i * 45f, 0f) * Vector3.forward * 7.5f;
                if (!Physics.Raycast(p + Vector3.up * 4f, Vector3.down, out RaycastHit hit, 8f, World) || Mathf.Abs(hit.point.y - at.y) > 2.5f) return false;
            }
            return true;
        }

        // A capsule of a hull's size, used to test whether a body fits and can move between two points.
        public class MoveProbe
        {
            public CapsuleCollider testCharacterController;
            GameObject holder;
            const float gravity = 30f;

            public void Init()
            {
                holder = new GameObject("MoveProbe");
                holder.transform.position = new Vector3(0f, -100000f, 0f);
                // The probe in this stub is a CapsuleCollider that is never moved, whereas the
                // game's probe is a CharacterController that it moves to test paths.
                testCharacterController = holder.AddComponent<CapsuleCollider>();
                SetHull(HullClassification.Human);
            }

            public void SetHull(HullClassification hull)
            {
                var def = HullDef.Find(hull);
                testCharacterController.radius = def.radius;
                testCharacterController.height = def.height;
            }

            float Radius => testCharacterController.radius;
            float Height => testCharacterController.height;

            public Vector3 GetGroundPosition(Vector3 point)
            {
                return Physics.Raycast(point + Vector3.up * Height, Vector3.down, out RaycastHit hit, Height * 3f, World) ? hit.point : point;
            }

            // True when the capsule centred here touches nothing of the world.
            public bool CapsuleOverlapTest(Vector3 centre)
            {
                float half = Mathf.Max(0f, Height * 0.5f - Radius);
                return !Physics.CheckCapsule(centre + Vector3.down * half, centre + Vector3.up * half, Radius * 0.99f, World);
            }

            // Walkable: ground under every step of the way, each rise at most stepHeight, and room for the capsule.
            public bool GroundTest(Vector3 from, Vector3 to, float stepHeight)
            {
                float lift = Height * 0.5f + 0.01f;
                var start = from - Vector3.up * lift;
                var end = to - Vector3.up * lift;
                int steps = Mathf.Max(1, Mathf.CeilToInt(Vector3.Distance(new Vector3(start.x, 0, start.z), new Vector3(end.x, 0, end.z)) / Mathf.Max(0.25f, Radius)));
                float y = start.y;
                for (int i = 1; i <= steps; i++)
                {
                    var p = Vector3.Lerp(start, end, i / (float)steps);
                    p.y = y;
                    if (!Physics.Raycast(p + Vector3.up * stepHeight, Vector3.down, out RaycastHit hit, stepHeight * 2f, World)) return false;
                    if (hit.point.y - y > stepHeight) return false;
                    y = hit.point.y;
                    if (!CapsuleOverlapTest(hit.point + Vector3.up * lift)) return false;
                }
                return Mathf.Abs(y - end.y) <= stepHeight;
            }

            // The smallest jump (in metres) that clears the way, up to what jumpVelocity reaches; 0 when none does.
            public float JumpTest(Vector3 from, Vector3 to, float jumpVelocity)
            {
                float reach = jumpVelocity * jumpVelocity / (2f * gravity);
                for (float h = 0.5f; h <= reach + 0.001f; h += 0.5f)
                {
                    var top = Vector3.up * Mathf.Max(h, to.y - from.y + 0.5f);
                    if (top.y > reach) break;
                    if (!Physics.Linecast(from, from + top, World) && !Physics.Linecast(from + top, new Vector3(to.x, from.y + top.y, to.z), World)
                        && !Physics.Linecast(new Vector3(to.x, from.y + top.y, to.z), to, World)) return top.y;
                }
                return 0f;
            }

            // Flyable: the capsule's sphere sweeps from one point to the other without touching the world.
            public bool FlyTest(Vector3 from, Vector3 to, float speed)
            {
                var d = to - from;
                return d.magnitude < 0.001f || !Physics.SphereCast(from, Radius * 0.99f, d.normalized, out _, d.magnitude, World);
            }

            public void Destroy() { if (holder) UnityEngine.Object.Destroy(holder); holder = null; }
        }
    }

    // A baked graph of nodes and the links between them.
    public class NodeGraph : ScriptableObject
    {
        public struct NodeIndex : IEquatable<NodeIndex>
        {
            public int nodeIndex;
            public NodeIndex(int nodeIndex) => this.nodeIndex = nodeIndex;
            public static readonly NodeIndex invalid = new NodeIndex(-1);
            public bool Equals(NodeIndex o) => nodeIndex == o.nodeIndex;
            public override bool Equals(object o) => o is NodeIndex n && Equals(n);
            public override int GetHashCode() => nodeIndex;
        }

        public struct LinkListIndex { public int index; public uint size; }

        public struct Node
        {
            public Vector3 position;
            public LinkListIndex linkListIndex;
            public HullMask forbiddenHulls;
            public SerializableBitArray lineOfSightMask;
            public byte gateIndex;
            public global::RoR2.Navigation.NodeFlags flags;
        }

        public struct Link
        {
            public NodeIndex nodeIndexA, nodeIndexB;
            public float distanceScore, maxSlope, minJumpHeight;
            public int hullMask, jumpHullMask;
            public byte gateIndex;
        }

        // The flag values, also reachable as NodeGraph.NodeFlags.X (as some callers name them).
        public static class NodeFlags
        {
            public const global::RoR2.Navigation.NodeFlags NoCeiling = global::RoR2.Navigation.NodeFlags.NoCeiling;
            public const global::RoR2.Navigation.NodeFlags TeleporterOK = global::RoR2.Navigation.NodeFlags.TeleporterOK;
        }

        [SerializeField] Node[] nodes = new Node[0];
        [SerializeField] Link[] links = new Link[0];
        [SerializeField] List<string> gateNames = new List<string> { "" };
        bool[] openGates = { true };
        const float BlockSize = 15f;
        Dictionary<Vector3Int, List<int>> blockMap = new Dictionary<Vector3Int, List<int>>();

        public int nodeCount => nodes.Length;

        // Builds the arrays from scene MapNodes (links grouped per node, gate names numbered).
        public void SetNodes(ReadOnlyCollection<MapNode> mapNodes, ReadOnlyCollection<SerializableBitArray> lineOfSightMasks)
        {
            var index = new Dictionary<MapNode, int>();
            for (int i = 0; i < mapNodes.Count; i++) index[mapNodes[i]] = i;
            gateNames = new List<string> { "" };
            byte Gate(string name)
            {
                if (string.IsNullOrEmpty(name)) return 0;
                int g = gateNames.IndexOf(name);
                if (g < 0) { gateNames.Add(name); g = gateNames.Count - 1; }
                return (byte)g;
            }
            nodes = new Node[mapNodes.Count];
            var linkList = new List<Link>();
            for (int i = 0; i < mapNodes.Count; i++)
            {
                var m = mapNodes[i];
                int first = linkList.Count;
                foreach (var l in m.links)
                {
                    if (!l.nodeB || !index.TryGetValue(l.nodeB, out int b)) continue;
                    linkList.Add(new Link { nodeIndexA = new NodeIndex(i), nodeIndexB = new NodeIndex(b), distanceScore = l.distanceScore, maxSlope = l.maxSlope,
                        minJumpHeight = l.minJumpHeight, hullMask = l.hullMask, jumpHullMask = l.jumpHullMask, gateIndex = Gate(l.gateName) });
                }
                nodes[i] = new Node
                {
                    position = m.transform.position,
                    linkListIndex = new LinkListIndex { index = first, size = (uint)(linkList.Count - first) },
                    forbiddenHulls = m.forbiddenHulls, gateIndex = Gate(m.gateName), flags = m.flags,
                    lineOfSightMask = lineOfSightMasks != null && i < lineOfSightMasks.Count ? lineOfSightMasks[i] : new SerializableBitArray(mapNodes.Count),
                };
            }
            links = linkList.ToArray();
            OnNodeCountChanged();
            RebuildBlockMap();
        }

        void OnNodeCountChanged()
        {
            if (gateNames == null || gateNames.Count == 0) gateNames = new List<string> { "" };
            var open = new bool[gateNames.Count];
            for (int i = 0; i < open.Length; i++) open[i] = i == 0 || (openGates != null && i < openGates.Length && openGates[i]);
            openGates = open;
        }

        void RebuildBlockMap()
        {
            blockMap = new Dictionary<Vector3Int, List<int>>();
            for (int i = 0; i < nodes.Length; i++)
            {
                var c = Cell(nodes[i].position);
                if (!blockMap.TryGetValue(c, out var list)) blockMap[c] = list = new List<int>();
                list.Add(i);
            }
        }

        static Vector3Int Cell(Vector3 p) => new Vector3Int(Mathf.FloorToInt(p.x / BlockSize), Mathf.FloorToInt(p.y / BlockSize), Mathf.FloorToInt(p.z / BlockSize));

        bool Valid(NodeIndex n) => n.nodeIndex >= 0 && n.nodeIndex < nodes.Length;
        bool Open(int i) => nodes[i].gateIndex < openGates.Length && openGates[nodes[i].gateIndex];

        public bool GetNodePosition(NodeIndex nodeIndex, out Vector3 position)
        {
            position = Valid(nodeIndex) ? nodes[nodeIndex.nodeIndex].position : Vector3.zero;
            return Valid(nodeIndex);
        }

        public global::RoR2.Navigation.NodeFlags GetNodeFlags(NodeIndex nodeIndex) => Valid(nodeIndex) ? nodes[nodeIndex.nodeIndex].flags : global::RoR2.Navigation.NodeFlags.None;

        // The nodes open to (and not forbidden for) any hull in the mask.
        public List<NodeIndex> GetActiveNodesForHullMask(HullMask hullMask)
        {
            var list = new List<NodeIndex>();
            for (int i = 0; i < nodes.Length; i++)
                if (Open(i) && ((int)hullMask & ~(int)nodes[i].forbiddenHulls) != 0) list.Add(new NodeIndex(i));
            return list;
        }

    }
}
