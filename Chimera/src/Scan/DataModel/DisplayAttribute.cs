/*
 * Attribute storing one name, fixed at construction; usable on any target by default.
 */
using System;

namespace Chimera.Scan.DataModel
{
    public class DisplayAttribute : Attribute
    {
        public string Name { get; private set; }

        public DisplayAttribute(string name)
        {
            Name = name;
        }
    }
}
