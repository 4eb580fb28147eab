/*
 * a touch point at each route's start: it works out which route it belongs to, shows that route's
 * zone text, and sends the touching character off to the route's far end.
 */
using RoR2;
using UnityEngine;

namespace DravaRio.FinalValley
{
    /// <summary>
    /// one for each route, where it starts - interacted with, the player is
    /// carried to the route's other end.
    /// </summary>
    internal class ValleyKoiSpot : MonoBehaviour, IInteractable
    {
        bool found;
        ValleyRoutes.Route route;
        ValleyRoutes.Route Route
        {
            get
            {
                // chosen once, on first use, as the route whose start lies nearest; spots are
                // spawned at ValleyRoutes.Ground of the start, not the start itself, and on a tie
                // the earlier route wins.
                if (!found)
                {
                    found = true;
                    float best = float.PositiveInfinity;
                    foreach (ValleyRoutes.Route r in ValleyRoutes.routes)
                    {
                        float d = (r.at - transform.position).sqrMagnitude;
                        if (d < best) { best = d; route = r; }
                    }
                }
                return route;
            }
        }

        public string GetContextString(Interactor activator)
            => Language.GetString("QUANENIA_FINALVALLEY_KOI_" + Route.zone.ToString().ToUpperInvariant());

        /// <summary>
        /// disabled while the activator carries a ValleyRide component.
        /// </summary>
        public Interactability GetInteractability(Interactor activator)
            => activator && activator.GetComponent<ValleyRide>() ? Interactability.Disabled : Interactability.Available;

        public void OnInteractionBegin(Interactor activator)
        {
            CharacterBody body = activator ? activator.GetComponent<CharacterBody>() : null;
            if (body) ValleyRoutes.Launch(body, Route.to);
        }

        public bool ShouldIgnoreSpherecastForInteractibility(Interactor activator) => false;
        public bool ShouldShowOnScanner() => false;
        public bool ShouldProximityHighlight() => false;
        public int GetInteractablePriority(Interactor activator) => 0;
        public bool ShouldSpawnLesserInteractionRewards(Interactor activator) => false;
    }
}
