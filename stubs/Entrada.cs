// Stand-in for Unity's Input System devices (keyboard, mouse, touchscreen), written from the
// callers in src/. The host and the tests drive them (Presionar, Soltar, Poner, Apoyar, Levantar); wasPressedThisFrame holds only in the frame that follows a press.
using System;
using System.Collections.Generic;

namespace UnityEngine.InputSystem
{
    /// <summary>
    /// Fewer members than Unity's Key enum, and with other numeric values, so a key given by number
    /// differs from Unity's.
    /// </summary>
    public enum Key
    {
        None, Space, Enter, Escape, Backspace, LeftArrow, RightArrow, UpArrow, DownArrow, PageDown, PageUp,
        A, D, E, F, H, L, M, N, P, S, V, W,
        Digit1, Digit2, Digit3, Digit4, Digit5, Numpad1, Numpad2, Numpad3, Numpad4, Numpad5,
    }

    public abstract class InputDevice
    {
        static readonly List<Action> finDeCuadro = new List<Action>();
        internal static void FinDeCuadro() { foreach (var f in finDeCuadro) f(); }
        internal static void AlFinDeCuadro(Action a) => finDeCuadro.Add(a);

        internal static void Reiniciar()
        {
            finDeCuadro.Clear();
            Keyboard.current = new Keyboard();
            Mouse.current = new Mouse();
            Touchscreen.current = new Touchscreen();
        }
    }

    public class ButtonControl
    {
        public bool isPressed { get; private set; }
        public bool wasPressedThisFrame { get; private set; }

        internal ButtonControl() => InputDevice.AlFinDeCuadro(() => wasPressedThisFrame = false);

        public void Presionar() { wasPressedThisFrame |= !isPressed; isPressed = true; }
        public void Soltar() => isPressed = false;
    }

    public class KeyControl : ButtonControl { }

    public class Vector2Control
    {
        Vector2 valor;
        public Vector2 ReadValue() => valor;
        public void Poner(Vector2 v) => valor = v;
    }

    public class Keyboard : InputDevice
    {
        readonly Dictionary<Key, KeyControl> teclas = new Dictionary<Key, KeyControl>();
        public static Keyboard current { get; internal set; } = new Keyboard();

        internal Keyboard()
        {
            foreach (Key k in Enum.GetValues(typeof(Key))) teclas[k] = new KeyControl();
        }

        public KeyControl this[Key key] => teclas[key];
        public KeyControl spaceKey => this[Key.Space];
        public KeyControl enterKey => this[Key.Enter];
        public KeyControl escapeKey => this[Key.Escape];
        public KeyControl backspaceKey => this[Key.Backspace];
        public KeyControl leftArrowKey => this[Key.LeftArrow];
        public KeyControl rightArrowKey => this[Key.RightArrow];
        public KeyControl upArrowKey => this[Key.UpArrow];
        public KeyControl downArrowKey => this[Key.DownArrow];
        public KeyControl pageDownKey => this[Key.PageDown];
        public KeyControl pageUpKey => this[Key.PageUp];
        public KeyControl aKey => this[Key.A];
        public KeyControl dKey => this[Key.D];
        public KeyControl eKey => this[Key.E];
        public KeyControl fKey => this[Key.F];
        public KeyControl hKey => this[Key.H];
        public KeyControl lKey => this[Key.L];
        public KeyControl mKey => this[Key.M];
        public KeyControl nKey => this[Key.N];
        public KeyControl pKey => this[Key.P];
        public KeyControl sKey => this[Key.S];
        public KeyControl vKey => this[Key.V];
        public KeyControl wKey => this[Key.W];
    }

    public class Mouse : InputDevice
    {
        public static Mouse current { get; internal set; } = new Mouse();
        public Vector2Control position { get; } = new Vector2Control();
        public Vector2Control scroll { get; } = new Vector2Control();
        public ButtonControl leftButton { get; } = new ButtonControl();
        public ButtonControl rightButton { get; } = new ButtonControl();

        internal Mouse() => AlFinDeCuadro(() => scroll.Poner(Vector2.zero));
    }

    public class TouchControl
    {
        public bool isInProgress { get; private set; }
        public Vector2Control position { get; } = new Vector2Control();

        public void Apoyar(Vector2 donde) { isInProgress = true; position.Poner(donde); }
        public void Levantar() => isInProgress = false;
    }

    public class Touchscreen : InputDevice
    {
        public static Touchscreen current { get; internal set; } = new Touchscreen();
        /// <summary>
        /// Only two touches, where Unity's Touchscreen has ten; primaryTouch here is always the
        /// first slot, while Unity's follows the first finger down.
        /// </summary>
        public TouchControl[] touches { get; } = { new TouchControl(), new TouchControl() };
        public TouchControl primaryTouch => touches[0];
    }
}
