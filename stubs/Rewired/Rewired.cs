// Stand-in for Rewired (the game's input library): players, actions, joysticks with a gamepad template; a host/test presses them for a frame.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Rewired
{
    public enum AxisRange { Full, Positive, Negative }

    public class InputAction
    {
        public InputAction(int id, string name) { this.id = id; this.name = name; }
        public int id { get; }
        public string name { get; }
    }

    // A press made now is seen as "down" during the next frame only (the frame Engine.Step runs next).
    class Presses
    {
        readonly Dictionary<object, int> at = new Dictionary<object, int>();
        public void Press(object key) => at[key] = Time.frameCount + 1;
        public bool Down(object key) => at.TryGetValue(key, out var f) && f == Time.frameCount;
    }

    public class Player
    {
        readonly Presses presses = new Presses();
        public Player(int id, string name) { this.id = id; this.name = name; controllers = new ControllerHelper(); }
        public int id { get; }
        public string name { get; }
        public ControllerHelper controllers { get; }

        // Host/test side: press an action (by id or name) for the next frame.
        public void PressAction(int actionId) => presses.Press(actionId);
        public void PressAction(string actionName) => PressAction(ReInput.mapping.Id(actionName));

        public bool GetButtonDown(int actionId) => presses.Down(actionId);
        // Unknown action names throw, as a misspelt name is an error.
        public bool GetButtonDown(string actionName) => GetButtonDown(ReInput.mapping.Id(actionName));

        public class ControllerHelper
        {
            readonly List<Joystick> joysticks = new List<Joystick>();
            public IList<Joystick> Joysticks => joysticks.AsReadOnly();
            public void AddController(Joystick joystick, bool removeFromOtherPlayers) { if (!joysticks.Contains(joystick)) joysticks.Add(joystick); }
            public void RemoveController(Joystick joystick) => joysticks.Remove(joystick);
        }
    }

    public abstract class Controller
    {
        public int id { get; protected set; }
        public string name { get; protected set; }
        public abstract T GetTemplate<T>() where T : class, IControllerTemplate;
    }

    public interface IControllerTemplate
    {
        T GetElement<T>(int elementId) where T : IControllerTemplateElement;
    }
    public interface IGamepadTemplate : IControllerTemplate { }
    public interface IControllerTemplateElement { }
    public interface IControllerTemplateButton : IControllerTemplateElement
    {
        bool justPressed { get; }
    }

    // A joystick with a gamepad template; a host/test presses a template element (e.g. a D-pad direction) for a frame.
    public class Joystick : Controller
    {
        readonly Pad pad;
        public Joystick(int id, string name, bool gamepad = true) { this.id = id; this.name = name; pad = gamepad ? new Pad() : null; }
        public void PressElement(int elementId) => pad?.presses.Press(elementId);
        public override T GetTemplate<T>() => pad as T;

        class Pad : IGamepadTemplate
        {
            public readonly Presses presses = new Presses();
            public T GetElement<T>(int elementId) where T : IControllerTemplateElement => (T)(object)new Button(this, elementId);
        }
        class Button : IControllerTemplateButton
        {
            readonly Pad pad;
            public Button(Pad pad, int id) { this.pad = pad; this.id = id; }
            public int id { get; }
            public bool justPressed => pad.presses.Down(id);
        }
    }

    public static class ReInput
    {
        static readonly List<Player> playerList = new List<Player>();
        static readonly List<Joystick> joystickList = new List<Joystick>();

        public static bool isReady => true;
        public static PlayerHelper players => new PlayerHelper();
        public static ControllerHelper controllers => new ControllerHelper();
        public static MappingHelper mapping { get; } = new MappingHelper();

        public class PlayerHelper
        {
            // Host/test side: a new player with the next id.
            public Player AddPlayer(string name) { var p = new Player(playerList.Count, name); playerList.Add(p); return p; }
        }

        public class ControllerHelper
        {
            // Host/test side: plug in a joystick.
            public Joystick AddJoystick(string name, bool gamepad = true) { var j = new Joystick(joystickList.Count, name, gamepad); joystickList.Add(j); return j; }
        }

        // The actions known to the input manager; the game side (or a host/test) adds them.
        public class MappingHelper
        {
            readonly List<InputAction> actions = new List<InputAction>();
            public InputAction GetAction(int actionId) => actions.Find(a => a.id == actionId);
            public InputAction GetAction(string name) => actions.Find(a => a.name == name);
            public InputAction AddAction(int id, string name) { var a = new InputAction(id, name); actions.RemoveAll(x => x.id == id); actions.Add(a); return a; }
            internal int Id(string name) => (GetAction(name) ?? throw new ArgumentException("No action named " + name)).id;
            internal void Clear() => actions.Clear();
        }
    }
}
