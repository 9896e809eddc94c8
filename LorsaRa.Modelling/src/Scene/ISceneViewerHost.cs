/*
 * Describes the surface that hosts scene viewers. It reports readiness, size, aspect ratio and
 * DPI, holds the background colour and a redraw flag, and raises property-change notifications.
 */
using System.ComponentModel;
using LorsaRa.Common.Colors;
using LorsaRa.Math.LinearAlgebra;
using LorsaRa.Modelling.Scene.Viewers;

namespace LorsaRa.Modelling.Scene
{
    // -------------------------------------------------------

    public interface ISceneViewerHost : INotifyPropertyChanged
    {
        bool IsReady {get;}
        bool NeedsRedraw { get; set; }
        Size2 Size {get;}
        bool HasSize {get;}
        double AspectRatio {get;}
        ColorSRGB BackgroundColor {get; set;}

        double DPI { get; set; }

        void AddSceneViewer(ISceneViewer sceneViewer);
        void RemoveSceneViewer(ISceneViewer sceneViewer);
    }
}
