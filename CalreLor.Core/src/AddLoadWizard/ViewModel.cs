/*
 * Builds the output symbol for an electrical load and holds the wizard's pole-count and label
 * choices. CreateOutputNode is static and takes a pole count, text and color as arguments, so it
 * never reads this view model's properties. It scales everything from the scheme grid step in
 * application settings. It draws one line per conductor, each with a triangle at its end and
 * spaced one grid step apart, then adds an optional label. Add and Cancel close the wizard with a
 * true or false result.
 */
using LorsaRa.Common;
using LorsaRa.Common.Colors;
using LorsaRa.Common.MVVM;
using LorsaRa.Math.LinearAlgebra;
using LorsaRa.Math.LinearAlgebra.Geometry.D2;
using LorsaRa.Modelling.Materials;
using LorsaRa.Modelling.Scene;
using LorsaRa.Modelling.Scene.Materials;
using LorsaRa.Modelling.Scene.Nodes.D2;

namespace CalreLor.Core.AddLoadWizard
{
    public enum PoleCount : byte
    {
        One,
        OneN,
        OneNPE,
        Two,
        Three,
        ThreeN,
        ThreePEN,
        ThreeNPE,
    }

    public class ViewModel : SimpleViewModelBase<object>
    {
        /// <summary>
        /// New view models start with Three, the plain three-line set.
        /// </summary>
        private PoleCount _polesCount = PoleCount.Three;
        private string _text;

        public PoleCount PolesCount
        {
            get { return _polesCount; }
            set { SetValue(nameof(PolesCount), _polesCount != value, value, ref _polesCount); }
        }

        public string Text
        {
            get { return _text; }
            set { SetValue(nameof(Text), _text != value, value, ref _text); }
        }

        public static GroupNode CreateOutputNode(PoleCount poleCount, string text, IColor textColor)
        {
            // Every size below scales from the grid step. With a step of 10, lines are 20 long and
            // triangles have a half-width of 10/6, about 1.67.
            double schemeGridStep = ApplicationSettings.Instance.GetValue<double>(Core.Helper.SchemeGridStepProperty);
            double lineSize = schemeGridStep * 2;
            GroupNode node = new GroupNode();

            double triangleSize = schemeGridStep / 6;

            // Conductors are drawn at x = 0, step, 2·step and so on. One gets 1 line, OneN and Two
            // get 2, OneNPE and Three get 3, ThreeN and ThreePEN get 4, and ThreeNPE gets 5. An N
            // conductor gets the dashed material, PE or PEN gets the dash-dot one, and plain
            // conductors pass a null material. Any other value skips every case and yields an
            // empty group.
            switch (poleCount)
            {
                case PoleCount.One:
                    AddLine(node, null, lineSize, 0, triangleSize);
                    break;
                case PoleCount.OneN:
                    AddLine(node, null, lineSize, 0, triangleSize);
                    AddLine(node, Core.Helper.CreateCurveDashedMaterial(textColor), lineSize, 0 + schemeGridStep, triangleSize);
                    break;
                case PoleCount.OneNPE:
                    AddLine(node, null, lineSize, 0, triangleSize);
                    AddLine(node, Core.Helper.CreateCurveDashedMaterial(textColor), lineSize, 0 + schemeGridStep, triangleSize);
                    AddLine(node, Core.Helper.CreateCurveDashedDotMaterial(textColor), lineSize, 0 + schemeGridStep * 2, triangleSize);
                    break;
                case PoleCount.Two:
                    AddLine(node, null, lineSize, 0, triangleSize);
                    AddLine(node, null, lineSize, 0 + schemeGridStep, triangleSize);
                    break;
                case PoleCount.Three:
                    AddLine(node, null, lineSize, 0, triangleSize);
                    AddLine(node, null, lineSize, 0 + schemeGridStep, triangleSize);
                    AddLine(node, null, lineSize, 0 + schemeGridStep * 2, triangleSize);
                    break;
                case PoleCount.ThreeN:
                    AddLine(node, null, lineSize, 0, triangleSize);
                    AddLine(node, null, lineSize, 0 + schemeGridStep, triangleSize);
                    AddLine(node, null, lineSize, 0 + schemeGridStep * 2, triangleSize);
                    AddLine(node, Core.Helper.CreateCurveDashedMaterial(textColor), lineSize, 0 + schemeGridStep * 3, triangleSize);
                    break;
                case PoleCount.ThreePEN:
                    AddLine(node, null, lineSize, 0, triangleSize);
                    AddLine(node, null, lineSize, 0 + schemeGridStep, triangleSize);
                    AddLine(node, null, lineSize, 0 + schemeGridStep * 2, triangleSize);
                    AddLine(node, Core.Helper.CreateCurveDashedDotMaterial(textColor), lineSize, 0 + schemeGridStep * 3, triangleSize);
                    break;
                case PoleCount.ThreeNPE:
                    AddLine(node, null, lineSize, 0, triangleSize);
                    AddLine(node, null, lineSize, 0 + schemeGridStep, triangleSize);
                    AddLine(node, null, lineSize, 0 + schemeGridStep * 2, triangleSize);
                    AddLine(node, Core.Helper.CreateCurveDashedMaterial(textColor), lineSize, 0 + schemeGridStep * 3, triangleSize);
                    AddLine(node, Core.Helper.CreateCurveDashedDotMaterial(textColor), lineSize, 0 + schemeGridStep * 4, triangleSize);
                    break;
            }

            if (!string.IsNullOrEmpty(text))
            {
                TextMaterial<Vector2> textMaterial = Core.Helper.CreateTextMaterial(10, "Arial", RelativePositions.TopLeft, FontStyles.Normal, FontWeights.Normal,
                    Alignment.Center, textColor);

                TextNode textNode = new TextNode(text, textMaterial);
                // The label goes at the group's left bounding edge and at y = -1.5 line lengths.
                // For a line length of 20 that is y = -30, past the triangle tips at about -23.33.
                // The bounding box is read before the label is added, so it covers only the lines
                // and triangles.
                textNode.Transform(MatrixD2.Translation(node.BoundingBox.Position.X1, -lineSize * 1.5));
                node.Children.Add(textNode);
            }

            return node;
        }

        /// <summary>
        /// Adds one conductor: a line from (xOffset, 0) to (xOffset, -lenght), plus a triangle
        /// whose base is centered on the line's end and whose apex lies a further 2·triangleSize
        /// along -y. The triangle always gets a null material. With step 10 at xOffset 10, the line
        /// ends at (10, -20), the base runs from 8.33 to 11.67 and the apex sits at (10, -23.33).
        /// </summary>
        private static void AddLine(GroupNode node, IMaterial<Vector2> material, double lenght, double xOffset, double triangleSize)
        {
            GeometryNode<Line> line1 = LorsaRa.Modelling.Scene.Nodes.Helper.Node2D(new Line(new Vector2(xOffset, 0), new Vector2(xOffset, -lenght)), material);
            node.Children.Add(line1);
            GeometryNode<Triangle> triangle = LorsaRa.Modelling.Scene.Nodes.Helper.Node2D(new Triangle(new Vector2(xOffset - triangleSize, -lenght),
                new Vector2(xOffset + triangleSize, -lenght),
                new Vector2(xOffset, -lenght - triangleSize * 2)), null);
            node.Children.Add(triangle);
        }

        protected override void InitCommands()
        {
            Commands.AddCancelCommand(OnCancel);
            Commands.AddAddCommand(OnAdd);
        }

        private void OnCancel()
        {
            NavigateBack(false);
        }

        private void OnAdd()
        {
            NavigateBack(true);
        }
    }
}
