/*
 * Checks the combo key and each local user's D-pad. For every press it sends one message to the
 * server for each local player whose body this machine controls and who plays a known character.
 * The keyboard shortcut is read once per frame for all local users, while the D-pad is checked on
 * each user's Rewired player. AimPoint turns the body's aim ray into the ground point the message
 * carries.
 */
using BepInEx.Configuration;
using R2API.Networking;
using R2API.Networking.Interfaces;
using Rewired;
using RoR2;
using UnityEngine;
using EventSystems = UnityEngine.EventSystems;

namespace DravaRio {
    // The combo is pressed with the configured key or down on the D-pad. The press and the point the player aims at
    // are sent to the server for each local player's body.
    internal static class AllavoInput {
        const float aimRange = 80f;
        const float nothingAhead = 15f; // with nothing hit along the aim: this far ahead of the feet
        const int dPadDownElement = 21;

        public static void Update() {
            if (!AllavoDirector.combosEnabled || !Run.instance || PauseManager.PauseScreenIsOpen()) return;
            // A keyboard press counts for every local user, since the key is read once and not per
            // player.
            bool keyed = KeyPressed(AllavoPlugin.comboKey.Value);
            foreach (LocalUser user in LocalUserManager.readOnlyLocalUsersList) {
                // While a UI element is selected for that user, the press is left to the UI.
                if (user == null || user.eventSystem && user.eventSystem.currentSelectedGameObject) continue;
                if (!keyed && !DPadDownPressed(user)) continue;
                CharacterBody body = user.cachedBody;
                // Bodies owned by another machine, or playing no listed character, send nothing.
                if (!body || !body.hasEffectiveAuthority || Allavo.CharacterOf(body) == null) continue;
                new PressMessage(AllavoNet.IdOf(body), AimPoint(body)).Send(NetworkDestination.Server);
            }
        }

        // The main key pressed this frame while all its modifiers are held.
        static bool KeyPressed(KeyboardShortcut key) {
            // Any modifier not held fails at once; with no modifiers, only the main key decides.
            foreach (KeyCode modifier in key.Modifiers) if (!Input.GetKey(modifier)) return false;
            return Input.GetKeyDown(key.MainKey);
        }

        static bool DPadDownPressed(LocalUser user) {
            Player input = user.inputPlayer;
            if (input == null) return false;
            foreach (Joystick joystick in input.controllers.Joysticks) {
                IGamepadTemplate gamepad = joystick.GetTemplate<IGamepadTemplate>();
                // justPressed is true only on the frame the button goes down, so holding it sends
                // one press; the first joystick with a press is enough.
                if (gamepad != null && gamepad.GetElement<IControllerTemplateButton>(dPadDownElement).justPressed)
                    return true;
            }
            return false;
        }

        // The nearest hit of the world or a body along the aim ray, the presser's own body aside; with no hit, a point
        // ahead of the feet along the level aim. Either way brought down to the ground.
        static Vector3 AimPoint(CharacterBody body) {
            Ray aim = body.inputBank ? body.inputBank.GetAimRay() : new Ray(body.corePosition, body.transform.forward);
            float range = aimRange;
            Vector3 point = Vector3.zero;
            bool hit = false;
            // RaycastAll returns hits in no set order, so the loop keeps the shortest distance
            // itself, with range shrinking to each closer hit.
            foreach (RaycastHit h in Physics.RaycastAll(aim, aimRange, RoR2.LayerIndex.world.mask | RoR2.LayerIndex.entityPrecise.mask, QueryTriggerInteraction.Ignore)) {
                var hurtBox = h.collider.GetComponent<HurtBox>();
                if (hurtBox && hurtBox.healthComponent && hurtBox.healthComponent.gameObject == body.gameObject) continue; // your own body blocks nothing
                if (h.distance >= range) continue;
                range = h.distance; point = h.point; hit = true;
            }
            if (!hit) point = body.footPosition + Allavo.Level(aim.direction, body.transform.forward) * nothingAhead;
            return Allavo.Ground(point, 2f, 40);
        }
    }
}
