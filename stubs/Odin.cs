// Stand-in for Odin Inspector (Sirenix.OdinInspector): only ValueDropdownList<T>, which the game
// fills with (text, value) pairs for an editor dropdown.
using System.Collections.Generic;

namespace Sirenix.OdinInspector
{
    public struct ValueDropdownItem<T>
    {
        public string Text;
        public T Value;

        public ValueDropdownItem(string text, T value)
        {
            Text = text;
            Value = value;
        }

        public override string ToString() => Text;
    }

    public class ValueDropdownList<T> : List<ValueDropdownItem<T>>
    {
        public void Add(string text, T value) => Add(new ValueDropdownItem<T>(text, value));
    }
}
