/*
 * Attribute that carries list display options for inspector fields. It sets whether elements can
 * be added, removed and dragged, which property names each element, a fixed name override, and an
 * icon path. Each shorter constructor passes its values on to the full one, setting the three
 * flags to true and any missing string to null.
 */
using UnityEngine;

namespace Malee
{
    public class ReorderableAttribute : PropertyAttribute
    {
        public bool add;
        public bool remove;
        public bool draggable;

        public string elementNameProperty;
        public string elementNameOverride;
        public string elementIconPath;

        public ReorderableAttribute()
            : this(null) { }

        public ReorderableAttribute(string elementNameProperty)
            : this(true, true, true, elementNameProperty, null, null) { }

        public ReorderableAttribute(string elementNameProperty, string elementIconPath)
            : this(true, true, true, elementNameProperty, null, elementIconPath) { }

        public ReorderableAttribute(string elementNameProperty, string elementNameOverride, string elementIconPath)
            : this(true, true, true, elementNameProperty, elementNameOverride, elementIconPath) { }

        /// <summary>
        /// A call with two strings after the three flags resolves to this overload, so the second
        /// string becomes the icon path, not a name override.
        /// </summary>
        public ReorderableAttribute(bool add, bool remove, bool draggable, string elementNameProperty = null, string elementIconPath = null)
            : this(add, remove, draggable, elementNameProperty, null, elementIconPath) { }

        public ReorderableAttribute(bool add, bool remove, bool draggable, string elementNameProperty = null, string elementNameOverride = null, string elementIconPath = null)
        {
            this.add = add;
            this.remove = remove;
            this.draggable = draggable;
            this.elementNameProperty = elementNameProperty;
            this.elementNameOverride = elementNameOverride;
            this.elementIconPath = elementIconPath;
        }
    }
}
