/*
 * Hooks the game's load of a profile from XML so that old body and survivor names are rewritten as
 * text to this mod's names, and the document is parsed again, before the game reads it. The hook
 * only affects profiles loaded after Init has run. If renaming throws, the document read from disk
 * is passed on unchanged.
 */
using HarmonyLib;
using KinematicCharacterController;
using RoR2;
using RoR2.Networking;
using RoR2.Projectile;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using System.Xml.Linq;
using UnityEngine;
using UnityEngine.Networking;
using static DravaRio.AllavoExpansion;

namespace DravaRio
{
    // -- profiles under the old names -------------------------------------------------------------------------------------------------------
    // The save remembers what a champion kept under its body's name: its loadout, its eclipse levels, the survivor picked last.
    // We renamed our bodies, so under our names the save would hold nothing.
    //
    // So on the way in we rename the old names to ours: only where the old name has no body of its own any more, and only where
    // our name is not in the save yet. A profile that fails to rename is loaded as it was.
    internal static class AllavoProfiles
    {
        internal static void Init()
        {
            On.RoR2.XmlUtility.FromXml += (orig, doc) =>
            {
                try { doc = Renamed(doc); }
                catch (System.Exception e) { DravaRio.Log.Error("profile with the old names: " + e?.ToString()); }
                // The doc variable is only replaced when Renamed returns, so after an exception
                // orig receives the document as it was read.
                return orig(doc);
            };
        }

        //the document with its old names renamed to ours, or untouched. Cheap for everyone else: a single pass over our bodies.
        static XDocument Renamed(XDocument doc)
        {
            // Nothing is renamed until the body catalog is filled, because the checks below ask it
            // whether a name still has a body.
            if (doc == null || doc.Root == null || RoR2.BodyCatalog.bodyCount == 0) return doc;

            string xml = null;
            var renamed = new List<string>();

            foreach (var own in Allavo.OwnBodies())
            {
                var mine = own.Key ? own.Key.name : null;
                var old = own.Value;
                if (mine == null || mine == old) continue;                                  //nothing of ours, or already the old one
                if (RoR2.BodyCatalog.FindBodyIndex(old) != BodyIndex.None) continue;        //the old one still has a body of its own

                // The document is turned into text at most once, by the first body that might need
                // it. Each later body edits the text left by the earlier ones.
                xml = xml ?? doc.ToString(SaveOptions.DisableFormatting);
                var s = xml;

                // The lookbehind skips a match that continues a longer name. With an old name
                // FooBody and ours BarBody, ">FooBody<" becomes ">BarBody<" while "MyFooBody"
                // stays. The whole replacement is skipped once our name appears anywhere in the
                // text.
                if (s.IndexOf(mine, System.StringComparison.Ordinal) < 0)
                    s = Regex.Replace(s, @"(?<![A-Za-z])" + old, mine);                     //the old body name, only while ours is not there yet

                //and the survivor's name, where it has no catalog entry of its own
                var survivor = old.Replace("Body", "");
                // Replace removes every "Body" in the name, so FooBody gives the survivor name
                // Foo, and keys starting Eclipse.Foo. move to Eclipse.Bar.
                var ours = mine.Replace("Body", "");
                if (RoR2.SurvivorCatalog.FindSurvivorDef(survivor) == null)
                {
                    if (s.IndexOf("Eclipse." + ours + ".", System.StringComparison.Ordinal) < 0)
                        s = s.Replace("Eclipse." + survivor + ".", "Eclipse." + ours + ".");  //only while ours has no eclipse levels yet
                    s = s.Replace("<survivorPreference>" + survivor + "</survivorPreference>", "<survivorPreference>" + ours + "</survivorPreference>");
                }

                // A body counts as renamed only if its text actually changed. With none, the
                // original document object is returned and nothing is parsed.
                if (s != xml) { xml = s; renamed.Add(old); }
            }

            if (renamed.Count == 0) return doc;
            DravaRio.Log.Info("profile: what was kept under " + string.Join(", ", renamed) + " passes to our new names");
            return XDocument.Parse(xml, LoadOptions.PreserveWhitespace);
        }
    }
}
