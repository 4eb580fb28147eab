// Stand-in for RoR2's teams (the game): TeamIndex, TeamMask, TeamComponent, TeamFilter.
using UnityEngine;

namespace RoR2
{
    public enum TeamIndex : sbyte { None = -1, Neutral = 0, Player, Monster, Lunar, Void }

    public struct TeamMask
    {
        public byte a;
        public static TeamMask all => new TeamMask { a = 0xFF };

        public bool HasTeam(TeamIndex team) => team >= 0 && (a & (1 << (int)team)) != 0;
        public void RemoveTeam(TeamIndex team) { if (team >= 0) a &= (byte)~(1 << (int)team); }

        // Every team but the given one.
        public static TeamMask GetEnemyTeams(TeamIndex team)
        {
            var mask = all;
            mask.RemoveTeam(team);
            return mask;
        }
    }

    public class TeamComponent : MonoBehaviour
    {
        public TeamIndex teamIndex = TeamIndex.None;
    }

    // Gives the team of a non-body object (a pickup, a projectile).
    public class TeamFilter : MonoBehaviour
    {
        public TeamIndex teamIndex = TeamIndex.None;
    }

    public enum AttackerFiltering { Default, AlwaysHit, NeverHitSelf, AlwaysHitSelf }
}
