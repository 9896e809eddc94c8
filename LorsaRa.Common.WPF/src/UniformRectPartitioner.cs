/*
 * Splits a region into a grid of template-sized cells that line up with the template's position
 * and cover the whole region. The properties hold the template, the cell order (row by row or
 * column by column) and whether each axis runs backwards, and each one raises a change
 * notification only when its value actually changes. DoPartition reads these properties and passes
 * them to the static Partition, which works out the grid and yields the cells lazily. Transform
 * rounds a size up to a whole number of template cells.
 */
namespace LorsaRa.Common.WPF
{
    using System;
    using System.Collections.Generic;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Markup;

    public class UniformRectPartitioner : RectPartitioner, ITransformer<Size>
    {
        #region Fields

        private Rect _template;
        private Orientation _orientation;
        private bool _reverseHorizontalOrder;
        private bool _reverseVerticalOrder;

        #endregion Fields

        #region Constructors

        public UniformRectPartitioner(Rect template)
        {
            this.Template = template;
        }

        public UniformRectPartitioner()
            : this(Rect.Empty)
        {
        }

        #endregion Constructors

        #region Properties

        [ConstructorArgument("template")]
        public Rect Template
        {
            get
            {
                return _template;
            }
            set
            {
                // Rect.Empty is accepted, and the parameterless constructor sets it, but any other
                // rectangle without area is rejected.
                if (!value.IsEmpty && !value.HasArea())
                    throw new ArgumentException("Rectangle is not empty and has no area.", "Template");

                if (_template != value)
                {
                    var oldValue = _template;
                    _template = value;
                    this.OnPropertyChanged("Template", value, oldValue);
                }
            }
        }

        public Orientation Orientation
        {
            get
            {
                return _orientation;
            }
            set
            {
                if (_orientation != value)
                {
                    var oldValue = _orientation;
                    _orientation = value;
                    this.OnPropertyChanged("Orientation", value, oldValue);
                }
            }
        }

        public bool ReverseHorizontalOrder
        {
            get
            {
                return _reverseHorizontalOrder;
            }
            set
            {
                if (_reverseHorizontalOrder != value)
                {
                    var oldValue = _reverseHorizontalOrder;
                    _reverseHorizontalOrder = value;
                    this.OnPropertyChanged("ReverseHorizontalOrder", value, oldValue);
                }
            }
        }

        public bool ReverseVerticalOrder
        {
            get
            {
                return _reverseVerticalOrder;
            }
            set
            {
                if (_reverseVerticalOrder != value)
                {
                    var oldValue = _reverseVerticalOrder;
                    _reverseVerticalOrder = value;
                    this.OnPropertyChanged("ReverseVerticalOrder", value, oldValue);
                }
            }
        }

        #endregion Properties

        #region Methods

        public static IEnumerable<Rect> Partition(Rect region, Rect template, Orientation orientation, bool reverseHorizontalOrder, bool reverseVerticalOrder)
        {
            // If either rectangle has no area, the sequence is empty.
            if (region.HasArea() && template.HasArea())
            {
                var origin = template.Location;
                var regionOffset = region.Location - origin;
                regionOffset.Transform(DoubleHelper.RoundToPrecision);

                // Snaps the template onto the grid cell that holds the region's top-left corner.
                // For example, a template at (0,0,10,10) and a region at (25,5) give the offset
                // (20,0), so the template moves to (20,0).
                var templateOffset = new Vector
                {
                    X = Math.Floor(regionOffset.X / template.Width) * template.Width,
                    Y = Math.Floor(regionOffset.Y / template.Height) * template.Height
                };
                // Rect is a value type, so moving this parameter does not change the caller's
                // rectangle.
                template.Offset(templateOffset);
                origin = template.Location;
                regionOffset = region.Location - origin;
                regionOffset.Transform(DoubleHelper.RoundToPrecision);

                // Counts the cells needed to reach the region's far edges from the snapped cell.
                // Continuing the example with a region size of 30x20, the remaining offset (5,5)
                // gives xCount = ceil(35/10) = 4 and yCount = ceil(25/10) = 3, so the grid spans x
                // 20..60 and y 0..30.
                var xCount = (int)Math.Ceiling((region.Width + regionOffset.X) / template.Width);
                var yCount = (int)Math.Ceiling((region.Height + regionOffset.Y) / template.Height);

                // When an axis is reversed, enumeration starts at the last column or row, and the
                // step vectors below are negated so it walks back toward the snapped origin.
                if (reverseHorizontalOrder)
                {
                    origin.X += (xCount - 1) * template.Width;
                }
                if (reverseVerticalOrder)
                {
                    origin.Y += (yCount - 1) * template.Height;
                }
                template.Location = origin;

                var offsetX = new Vector(template.Width, 0);
                var offsetY = new Vector(0, template.Height);
                if (reverseHorizontalOrder)
                {
                    offsetX.Negate();
                }
                if (reverseVerticalOrder)
                {
                    offsetY.Negate();
                }

                // Horizontal yields the cells row by row and Vertical yields them column by
                // column; any other value yields nothing.
                switch (orientation)
                {
                    case Orientation.Horizontal:
                        for (var r = 0; r < yCount; r++)
                        {
                            for (var c = 0; c < xCount; c++)
                            {
                                yield return template;
                                template.Offset(offsetX);
                            }
                            // Goes back to the starting column of this order before stepping to
                            // the next row; with reversed columns, that is the rightmost column.
                            template.X = origin.X;
                            template.Offset(offsetY);
                        }
                        break;

                    case Orientation.Vertical:
                        for (var c = 0; c < xCount; c++)
                        {
                            for (var r = 0; r < yCount; r++)
                            {
                                yield return template;
                                template.Offset(offsetY);
                            }
                            // Goes back to the starting row before stepping to the next column.
                            template.Y = origin.Y;
                            template.Offset(offsetX);
                        }
                        break;
                }
            }
        }

        /// <summary>
        /// Rounds each dimension up to a whole number of template cells; with a 10x10 template,
        /// 25x5 becomes 30x10.
        /// </summary>
        public Size Transform(Size size)
        {
            var tempSize = this.Template.Size;
            return new Size(
                Math.Ceiling(size.Width / tempSize.Width) * tempSize.Width,
                Math.Ceiling(size.Height / tempSize.Height) * tempSize.Height);
        }

        /// <summary>
        /// Because this is an iterator, the properties are read when enumeration starts, not when
        /// the method is called. A template without area, including Rect.Empty, yields the region
        /// itself as the only cell.
        /// </summary>
        protected override IEnumerable<Rect> DoPartition(Rect region)
        {
            if (!this.Template.HasArea())
            {
                yield return region;
            }
            else
            {
                foreach (var rect in UniformRectPartitioner.Partition(region, this.Template, this.Orientation, this.ReverseHorizontalOrder, this.ReverseVerticalOrder))
                {
                    yield return rect;
                }
            }
        }

        #endregion Methods
    }
}
