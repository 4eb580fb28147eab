// Stand-in for MonoMod's generated hook for RoR2.XmlUtility.FromXml (MMHOOK_RoR2).
using System.Collections.Generic;
using System.Xml.Linq;

namespace On.RoR2
{
    public static class XmlUtility
    {
        public delegate global::RoR2.UserProfile orig_FromXml(XDocument doc);
        public delegate global::RoR2.UserProfile hook_FromXml(orig_FromXml orig, XDocument doc);
        static readonly List<hook_FromXml> fromXml = new List<hook_FromXml>();
        public static event hook_FromXml FromXml { add => fromXml.Add(value); remove => fromXml.Remove(value); }

        /// <summary>
        /// Unlike MonoMod, which detours FromXml itself, hooks run only here.
        /// </summary>
        internal static global::RoR2.UserProfile Call(orig_FromXml body, XDocument doc)
        {
            orig_FromXml f = body;
            foreach (var hook in fromXml) { var inner = f; f = d => hook(inner, d); }
            return f(doc);
        }
    }
}
