/*
 * Declares a three-value enum and an interface asking whether a station serves an activator.
 */
using RoR2;
using RoR2.Navigation;
using RoR2.Networking;
using UnityEngine;
using UnityEngine.AddressableAssets;

namespace DravaRio
{
    public enum TutorialRow
    {
        Tip,
        Form,
        Wall
    }
}

namespace DravaRio.Ichiraku
{
    internal interface IStation { bool Serves(Interactor activator); }
}
