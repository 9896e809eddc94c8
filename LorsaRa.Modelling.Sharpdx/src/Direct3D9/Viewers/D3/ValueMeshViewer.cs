/*
 * Colors meshes by a per-vertex value channel, converting each value of type V to a Vector3 and
 * shading it against a minimum-to-maximum range. SetData uploads that range as vectors and also as
 * X1 scalars, along with the camera matrices. GetTechniqueName picks the effect technique from the
 * display type, whether multiple render targets are in use, and the log flag.
 */
using LorsaRa.Math.LinearAlgebra;
using LorsaRa.Modelling.Scene.Viewers;
using LorsaRa.Modelling.Sharpdx.Direct3D9.Views;
using System;
using SDX = SharpDX;

namespace LorsaRa.Modelling.Sharpdx.Direct3D9.Viewers.D3;

public abstract class ValueMeshViewer<V> : ColorWithoutLightingGeometryViewer
{
    private Vector3 _minValue;
    private Vector3 _maxValue;

    /// <summary>
    /// The channel name, converter, display type and log flag are fixed here and exposed only
    /// through private setters.
    /// </summary>
    public ValueMeshViewer(string effectPath, int sortOrder, string channelName, Func<V, Vector3> converter, DisplayType valueDisplayType, bool logDisplay,
        bool useWithTransparency, VertexDeclaration vertexDeclaration) : base(effectPath, sortOrder, useWithTransparency, vertexDeclaration)
    {
        LogDisplay = logDisplay;
        ValueDisplayType = valueDisplayType;
        Converter = converter;
        ChannelName = channelName;
    }

    public DisplayType ValueDisplayType { get; private set; }
    public bool LogDisplay { get; private set; }
    public Vector3 MinValue { get => _minValue; set => _minValue = value; }
    public Vector3 MaxValue { get => _maxValue; set => _maxValue = value; }
    public string ChannelName { get; private set; }
    public Func<V, Vector3> Converter { get; private set; }

    public override void SetData(SDX.Direct3D9.Device device, SDX.Direct3D9.Effect effect, SceneViewer<Vector3> sceneViewer, int pass)
    {
        base.SetData(device, effect, sceneViewer, pass);
        effect.SetValue(Helper.MinV3ValueHandle, MinValue.ToSharpDXVector());
        effect.SetValue(Helper.MaxV3ValueHandle, MaxValue.ToSharpDXVector());
        // The scalar range uses only the X1 component of each bound.
        effect.SetValue(Helper.MinValueHandle, Convert.ToSingle(MinValue.X1));
        effect.SetValue(Helper.MaxValueHandle, Convert.ToSingle(MaxValue.X1));
        effect.SetValue(Helper.ViewHandle, sceneViewer.SharpDXView);
        effect.SetValue(Helper.ProjectionHandle, sceneViewer.SharpDXProjection);
    }

    protected override string GetTechniqueName(SharpDXControl sharpDXControl)
    {
        // Any display type other than GrayScale and RGBIntensity falls back to the RGB technique.
        var res = ValueDisplayType switch
        {
            DisplayType.GrayScale => "V3GrayScale",
            DisplayType.RGBIntensity => "V3RGBIntensity",
            _ => "V3RGB"
        };
        if (sharpDXControl.UseMultipleRenderTargets)
            res += "Depth";

        // The prefix is added last; for example, GrayScale with multiple render targets and log
        // display gives "LogV3GrayScaleDepth".
        if (LogDisplay)
            res = "Log" + res;

        return res;
    }

    public enum DisplayType
    {
        RGB,
        GrayScale,
        RGBIntensity
    }
}
