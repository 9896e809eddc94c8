/*
 * Trackball modes, and the input events a trackball may respond to.
 */
using System;

namespace LorsaRa.Modelling.Scene
{
    public enum TrackballModes: byte
    {
        Translation,
        Scaling,
        Rotation,
        None,
        ViewCenter,

        /// <summary>
        /// Aliases share values: Pan is 0, and Rotate, Orbit, RotateAroundCenter and
        /// RotateAroundSelf are all 2. They cannot be told apart at runtime.
        /// </summary>
        Pan = Translation,
        Rotate = Rotation,
        Orbit = Rotation,
        RotateAroundCenter = Rotation,
        RotateAroundSelf = Rotation
    }

    [Flags]
    public enum TrackballEventTypes: byte
    {
        MouseMove       = 1,    
        MouseWheel      = 2,
        ArrowKeys       = 4,
        PlusMinusKeys   = 8,
        PageUpDownKeys  = 16,
        /// <summary>
        /// KeyDown is 4|8|16 = 28, and All sets every bit of the byte.
        /// </summary>
        KeyDown         = ArrowKeys | PlusMinusKeys | PageUpDownKeys,
        All             = 255
    }
}
