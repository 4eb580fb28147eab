/*
 * Plays three looping water sounds and keeps each one near the camera. Start loads the sound bank,
 * then Add creates a child emitter for each stretch of water, posts its play event and keeps the
 * returned playing id. Each LateUpdate finds the first local camera, clamps it into each source's
 * box and places the emitter between the camera and that point. OnDestroy fades out the playing
 * ids, posts the stop events and unloads the bank.
 */
using System.Collections.Generic;
using RoR2;
using UnityEngine;
using Path = System.IO.Path;

namespace DravaRio.FinalValley
{
  // the falls and the river's beds sound across the place: each emitter
  // sits between the listener and the nearest point of its stretch of water
  internal class ValleyAmbience : MonoBehaviour
  {
    private const string Bank = "DLC4_Stages";

    /// <summary>
    /// Ensures the bank is unloaded only if Start loaded it.
    /// </summary>
    private bool bankLoaded;

    private class Source
    {
      public string play;
      public string stop;
      public Vector3 min;
      public Vector3 max;
      public GameObject emitter;
      /// <summary>
      /// Playing id from PostEvent; 0 means the event did not start and is skipped when stopping.
      /// </summary>
      public uint playing;
    }

    private readonly List<Source> sources = new List<Source>();

    private void Start()
    {
      // the stage bank carrying the water sounds, loaded once
      AkBankManager.LoadBank(Bank, false, false);
      bankLoaded = true;

      Add("Play_DLC4_Stages_WaterFall", "Stop_DLC4_Stages_Waterfall",
          new Vector3(-42f, -122f, -204f), new Vector3(40f, 18f, -200f));
      Add("Play_DLC4_Stages_Stream", "Stop_DLC4_Stages_Stream",
          new Vector3(-40f, 22f, -440f), new Vector3(38f, 22f, -212f));
      Add("Play_DLC4_Stages_Stream", "Stop_DLC4_Stages_Stream",
          new Vector3(-150f, -125f, -190f), new Vector3(150f, -125f, 130f));
    }

    private void Add(string play, string stop, Vector3 min, Vector3 max)
    {
      var source = new Source { play = play, stop = stop, min = min, max = max };
      source.emitter = new GameObject(play);
      source.emitter.transform.SetParent(transform, false);
      // Starts at the box centre until the first LateUpdate moves it.
      source.emitter.transform.position = (min + max) * 0.5f;

      source.playing = AkSoundEngine.PostEvent(play, source.emitter);
      if (source.playing == 0) Log.Warning("ambience " + play + " didn't start (bank DLC4_Stages)");

      sources.Add(source);
    }

    // the first local player's camera
    private static Vector3? Listener()
    {
      foreach (var rig in CameraRigController.readOnlyInstancesList)
      {
        // Rigs without a scene camera or a local viewer are skipped; with several local players,
        // the first one found wins.
        if (rig && rig.sceneCam && rig.localUserViewer != null) return rig.sceneCam.transform.position;
      }
      return null;
    }

    private void LateUpdate()
    {
      Vector3? listener = Listener();
      if (!listener.HasValue) return;

      Vector3 ear = listener.Value;
      // A reach of 0 keeps emitters at the listener and 1 puts them on their box. A listener at
      // (0, 22, -100) against the second box clamps to (0, 22, -212); with a reach of 0.5, the
      // emitter sits at (0, 22, -156).
      float reach = ValleyLook.AmbienceReach;

      // clamp the listener into each source's box, then lerp from the
      // listener towards that point by the reach
      foreach (Source source in sources)
      {
        Vector3 pinned = new Vector3(Mathf.Clamp(ear.x, source.min.x, source.max.x),
            Mathf.Clamp(ear.y, source.min.y, source.max.y),
            Mathf.Clamp(ear.z, source.min.z, source.max.z));

        source.emitter.transform.position = Vector3.Lerp(ear, pinned, reach);
      }
    }

    private void OnDestroy()
    {
      foreach (Source source in sources)
      {
        // A 500 ms linear fade instead of a hard cut.
        if (source.playing != 0) AkSoundEngine.StopPlayingID(source.playing, 500, AkCurveInterpolation.AkCurveInterpolation_Linear);
        if (source.emitter) AkSoundEngine.PostEvent(source.stop, source.emitter);
      }

      sources.Clear();
      // Runs only after a successful Start, and the flag is cleared so a second destroy does not
      // unload the bank again.
      if (bankLoaded) AkBankManager.UnloadBank(Bank);
      bankLoaded = false;
    }
  }
}
