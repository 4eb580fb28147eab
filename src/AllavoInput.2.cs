/*
 * Each call polls the combo key once and each local user's controller. For every user who pressed,
 * whose body this machine has authority over and for which Allavo.CharacterOf returns something,
 * it sends a PressMessage to the server with the body's id and a grounded aim point. The aim point
 * is the nearest world or entity hit along the aim ray within 80 units, not counting the body's
 * own hurtboxes.
 */
using BepInEx.Configuration;
using EntityStates;
using R2API.Networking;
using R2API.Networking.Interfaces;
using RoR2;
using UnityEngine;

namespace DravaRio
{
    // The combo key, or down on a controller's D-pad, sends the point this
    // body is aiming at to the server, which decides what to do with it.
    internal static class AllavoInput
    {
        const float aimRange = 80f;
        const float nothingAhead = 15f;

        public static void Update()
        {
            if (!Run.instance || PauseManager.PauseScreenIsOpen())
                return;

            // Read once, so a single keypress fires for every local user on this screen.
            bool key = KeyPressed(AllavoPlugin.comboKey.Value);

            // Everyone sharing this screen, not just one of them.
            foreach (var user in LocalUserManager.readOnlyLocalUsersList)
            {
                // A user whose event system has something selected is left alone, so a press meant
                // for that element does not fire.
                if (user == null || (user.eventSystem && user.eventSystem.currentSelectedGameObject))
                    continue;

                if (!key && !DPadDownPressed(user))
                    continue;

                var body = user.cachedBody;
                if (!body || !body.hasEffectiveAuthority || Allavo.CharacterOf(body) == null)
                    continue;

                new PressMessage(AllavoNet.IdOf(body), AimPoint(body)).Send(NetworkDestination.Server);
            }
        }

        static bool KeyPressed(KeyboardShortcut key)
        {
            // Every modifier must be held and the main key must go down this frame. If a modifier
            // is set, pressing the main key alone returns false.
            foreach (var modifier in key.Modifiers)
                if (!Input.GetKey(modifier))
                    return false;
            return Input.GetKeyDown(key.MainKey);
        }

        static bool DPadDownPressed(LocalUser user)
        {
            var player = user.inputPlayer;
            if (player == null)
                return false;
            // A controller's own layout, as every other binding here reads it,
            // not the raw gamepad buttons.
            foreach (var joystick in player.controllers.Joysticks)
                if (joystick != null && joystick.GetTemplate<Rewired.IGamepadTemplate>() is var pad
                    && pad != null && pad.GetElement<Rewired.IControllerTemplateButton>(21).justPressed)
                    return true;
            return false;
        }

        static Vector3 AimPoint(CharacterBody body)
        {
            var ray = body.inputBank ? body.inputBank.GetAimRay()
                : new Ray(body.corePosition, body.transform.forward);

            float distance = aimRange;
            var point = Vector3.zero;
            bool hit = false;
            // The hits come back in no set order, so the loop keeps the nearest one itself.
            foreach (var e in Physics.RaycastAll(ray, aimRange,
                LayerIndex.world.mask | LayerIndex.entityPrecise.mask, QueryTriggerInteraction.Ignore))
            {
                var hurt = e.collider.GetComponent<HurtBox>();
                if (hurt && hurt.healthComponent
                    && hurt.healthComponent.gameObject == body.gameObject)
                    continue;
                if (e.distance >= distance)
                    continue;
                distance = e.distance;
                point = e.point;
                hit = true;
            }

            // With no hit, the point is 15 units ahead of the feet along the levelled aim
            // direction.
            if (!hit)
                point = body.footPosition
                    + Allavo.Level(ray.direction, body.transform.forward) * nothingAhead;

            return Allavo.Ground(point, 2f, 40f);
        }
    }
}
