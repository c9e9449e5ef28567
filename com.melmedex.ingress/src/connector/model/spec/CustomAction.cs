/*
 * An action that an item type's script offers: its name and the label shown for it. Two actions
 * are equal when both are.
 */
using System;

namespace com.melmedex.ingress.connector.model.spec
{
    public class CustomAction
    {
        public string Name { get; set; }

        public string Label { get; set; }

        public override bool Equals(object obj)
        {
            CustomAction other = obj as CustomAction;
            return other != null && String.Equals(Name, other.Name) && String.Equals(Label, other.Label);
        }

        public override int GetHashCode()
        {
            return (Name ?? "").GetHashCode() ^ (Label ?? "").GetHashCode();
        }
    }
}
