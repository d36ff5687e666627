/*
 * Small replacement of the outside library Ez.Data: the base of the game's data records
 * (scenarios, orders, generals, ...), each identified by a short id and a name.
 */
using System;

namespace Ez.Data
{
    [Serializable]
    public class Element
    {
        public short Id { get; set; }

        public string Name { get; set; }

        public override string ToString()
        {
            return Name;
        }
    }
}
