/*
 * Carries a finished animation to handlers of AnimationManager.AnimationDone, which is raised just
 * before the manager drops it.
 */
using System;

namespace LorsaRa.Modelling.Scene.Animations
{
    public class AnimationDoneArgs : EventArgs
    {
        private IAnimation _animation;

        public AnimationDoneArgs(IAnimation animation)
        {
            _animation = animation;
        }

        public IAnimation Animation
        {
            get { return _animation; }
        }
    }
}
