// Stand-in for the game's HG support library (namespace HG): the searchable-attribute opt-in marker.
using System;

namespace HG.Reflection
{
    [AttributeUsage(AttributeTargets.All, AllowMultiple = true)]
    public class SearchableAttribute : Attribute
    {
        // Marks an assembly whose searchable attributes (e.g. [ConCommand]) the game scans.
        [AttributeUsage(AttributeTargets.Assembly)]
        public class OptInAttribute : Attribute { }
    }
}
