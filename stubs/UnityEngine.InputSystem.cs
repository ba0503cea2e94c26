// Stand-in for Unity's Input System (UnityEngine.InputSystem): no devices; PlayerInput is handed each action
// and sends it to its GameObject as the message On<Action>(InputValue), as its Send Messages behaviour does.
namespace UnityEngine.InputSystem
{
    public class PlayerInput : Behaviour
    {
        // The stand-in's own entry, not an Input System API: one action, delivered only while enabled
        public void Send(string action, object value)
        {
            if (enabled) gameObject.SendMessage("On" + action, new InputValue(value));
        }
    }

    public class InputValue
    {
        private readonly object value;
        internal InputValue(object value) { this.value = value; }
        public T Get<T>() => (T)value;
        public bool isPressed => value is float f && f >= 0.5f;
    }
}
