using UnityEngine;

namespace DravaRio
{
    // One animation a valley actor plays: its state, its length, where it holds, and how it blends in.
    public class ValleyClip
    {
        public string state;
        public bool fullBody;
        public float seconds, holdAt, blend;

        public ValleyClip(string state, float seconds = 0f, float holdAt = -1, bool fullBody = true, float blend = 0.08f)
        {
            this.state = state;
            this.fullBody = fullBody;
            this.seconds = seconds;
            this.holdAt = holdAt;
            this.blend = blend;
        }
    }
}
