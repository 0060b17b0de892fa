using UnityEngine;
using System.Collections.Generic;

namespace Fla {
    // Base class for a delegate class that will be used to get callbacks from an instance when an
    // animation is finished and when deciding if sound should loop
    public class SymbolInstanceDelegate : MonoBehaviour {
        // Callback called when an animation is finished
        public virtual void AnimationFinished() { }

        // callback that gets called when a symbol with a sound medadata tag in the swf is trying to decide if it should loop
        // if more than one sound is "on" at a certain time the system will prefer playing sounds that should
        // not loop first
        public virtual bool IsSoundLooping(List<InternalFrame> soundsToPlay) { return false; }
    }

}
