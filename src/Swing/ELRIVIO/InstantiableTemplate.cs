/*
 * Abstract asset base whose subclasses write their data into an attribute table.
 */
using UnityEngine;

namespace Swing.ELRIVIO
{
    public abstract class InstantiableTemplate : ScriptableObject
    {
        public abstract void FillAttributes(AttributeTable _table);
    }
}
