// Stand-in for RoR2's ArtifactDef (the game): an artifact's definition, needed by RoR2Content.Artifacts.
using UnityEngine;

namespace RoR2
{
    public class ArtifactDef : ScriptableObject
    {
    }
}
