/*
 * Turns pointer movement into 2D view transforms: each gesture builds a MatrixD2, stores it in
 * Transform and then calls CallProcessTransform. SetPreviousPosition caches the start point in two
 * forms, one in normalized trackball space and one on the working plane. Rotate and Translate then
 * measure against those cached points, while Scale uses only the vertical pointer motion.
 */
namespace LorsaRa.Modelling.Scene.D2
{
    using System;
    using LorsaRa.Common;
    using LorsaRa.Math;
    using LorsaRa.Math.LinearAlgebra;
    using LorsaRa.Modelling.Scene.Viewers;


    public class Trackball : Trackball<Vector2>
    {
        private Vector2 _previousPositionPlane;
        private Vector2 _previousPositionTrackball;

        public Trackball()
            : base()
        {
            this.Center = Vector2.Zero;
        }

        public Trackball(Vector2 center)
            : base()
        {
            this.Center = center;
        }


        public MatrixD2 Transform { get; protected set; }

        protected override void SetPreviousPosition(Vector2 value)
        {
            base.SetPreviousPosition(value);
            // Both cached projections read the current render window, so they must be refreshed
            // whenever the reference position changes.
            this._previousPositionTrackball = this.ProjectToTrackball(value);
            this._previousPositionPlane = this.ProjectToWorkingPlane(value);
        }

        protected override void Rotate(Vector2 currentPosition)
        {
            Vector2 currentPositionOnTrackball = this.ProjectToTrackball(currentPosition);
            // Both vectors are measured from the window centre, so the angle is the pointer's
            // sweep around that centre.
            double angle = LorsaRa.Math.LinearAlgebra.Helper.Angle(this._previousPositionTrackball, currentPositionOnTrackball);
            this.PreviousPosition = currentPosition;
            this.DoRotation(angle);
        }

        protected override void Scale(Vector2 currentPosition)
        {
            // Vertical movement maps exponentially: +100 pixels gives about 2.718, 0 gives 1, and
            // −100 gives about 0.368, so the factor is always positive.
            double scale = Math.Exp((currentPosition.X2 - this.PreviousPosition.X2) / 100);
            this.DoScale(scale);
        }

        protected override void Translate(Vector2 currentPosition)
        {
            Vector2 translation = this.ProjectToWorkingPlane(currentPosition) - this._previousPositionPlane;
            this.Transform = MatrixD2.Translation(translation);
            this.CallProcessTransform();
        }

        protected override void DoScale(double scale)
        {
            // Scaling pivots on Center after it is mapped through the camera view.
            Vector2 screenLocation = this.Observable.CurrentRenderWindow.SceneViewer.Camera.View.TransformPoint(this.Center);
            this.Transform = MatrixD2.Scaling(new Vector2(scale), screenLocation);
            this.CallProcessTransform();
        }

        protected override void DoRotation(double angle)
        {
            this.Transform = MatrixD2.Rotation(angle, this.Center);
            this.CallProcessTransform();
        }

        private Vector2 ProjectToTrackball(Vector2 point)
        {
            Size2 size = this.Observable.CurrentRenderWindow.Host.Size;
            double width = size.Width;
            double height = size.Height;
            // For an 800×600 window, pixel (400,300) maps to (0,0) and pixel (0,0) maps to (-1,1);
            // the y axis is flipped.
            double x = point.X1 / (width / 2);
            double y = point.X2 / (height / 2);
            double d = x - 1.0;
            y = 1.0 - y;
            return new Vector2(d, y);
        }

        private Vector2 ProjectToWorkingPlane(Vector2 point)
        {
            ISceneViewer<Vector2> viewer = this.Observable.CurrentRenderWindow.SceneViewer;
            // Chains the inverse viewport, the inverse projection and the pixel-to-meter transform
            // to map a pixel onto the working plane.
            return 
                viewer.HomogeneousToViewport.Inverse.Append(
                viewer.Projection.Inverse).Append(
                viewer.PixelToMeter).TransformPoint(point);
        }
    }
}
