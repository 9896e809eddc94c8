/*
 * Pairs a display name with a page size and gives such pairs value equality, hashing and ordering.
 * Static helpers check sizes, fit margins onto a sheet, and map each PageMediaSizeName to a fixed
 * size and a name looked up in resources. All three constructors assign through the private
 * setters, so every instance has a non-empty name and a Width and Height that are each either
 * positive and finite or NaN. Equality and hashing look only at Size, rounded to EqualRoundDigits,
 * so an instance also equals a bare PageSize with the same rounded dimensions. Ordering goes by
 * Area, where a NaN dimension makes the area positive infinity, then by Width for such open-ended
 * sizes, then by Name.
 */
using System;
using System.Text;

namespace LorsaRa.Common.Reports
{
    /// <summary>
    /// Implements both the generic and non-generic IComparable, so typed and untyped sorts share
    /// one ordering. It implements IEquatable for both its own type and PageSize, so it can be
    /// matched against a plain size.
    /// </summary>
    public class PageSizeWithName : IComparable<PageSizeWithName>, IEquatable<PageSizeWithName>, IEquatable<PageSize>, IComparable
    {
        #region fields and propertys
        /// <summary>
        /// Backing field for Name; the setter guarantees it is never null or empty after
        /// construction.
        /// </summary>
        private string _name;
        /// <summary>
        /// Backing field for Size. Equals, GetHashCode, Area and CompareTo all read it directly
        /// rather than through the property.
        /// </summary>
        private PageSize _size;
        /// <summary>
        /// Number of decimal digits Width and Height are rounded to before two sizes are compared for equality.
        /// </summary>
        public static int EqualRoundDigits = 5;
        #endregion fields and propertys

        #region Construktors
        /// <summary>
        /// New Instance with Name and Size
        /// </summary>
        /// <param name="name">Media Name</param>
        /// <param name="size">Page Size in 1/96 Inch</param>
        public PageSizeWithName(string name, PageSize size)
        {
            // Name is assigned before Size, so an empty name raises ArgumentNullException even if
            // size is invalid too. A size that Validate rejects raises ArgumentOutOfRangeException
            // naming "Size.Width" or "Size.Height".
            Name = name;
            Size = size;
        }

        /// <summary>
        /// New Instance with Name and Size
        /// </summary>
        /// <param name="name">Media Name</param>
        /// <param name="width">Width in 1/96 Inch Units, can be double.NaN</param>
        /// <param name="height">Height in 1/96Inch Units, can be double.NaN</param>
        public PageSizeWithName(string name, double width, double height)
        {
            Name = name;
            // Either dimension may be double.NaN for an open-ended sheet; zero, negative or
            // infinite values make the Size setter throw.
            Size = new PageSize(width, height);
        }

        /// <summary>
        /// Creates a new Instance
        /// </summary>
        /// <param name="pageMediaSizeName">Enumeration of Papersizes</param>
        public PageSizeWithName(PageMediaSizeName pageMediaSizeName)
        {
            // GetName runs before GetSize. For a value with no case in GetSize, GetName still
            // returns a non-empty string (at worst the enum's ToString text), so the Name check
            // passes and GetSize then throws ArgumentOutOfRangeException.
            Name = GetName(pageMediaSizeName);
            Size = GetSize(pageMediaSizeName);
        }
        #endregion Construktors

        #region Propertys
        /// <summary>
        /// Media Name String
        /// </summary>
        public string Name
        {
            get { return _name; }
            private set
            {
                // Null and empty strings both raise ArgumentNullException with parameter name
                // "Name"; whitespace-only names are accepted.
                if (string.IsNullOrEmpty(value))
                {
                    throw new ArgumentNullException("Name");
                }
                _name = value;
            }
        }

        /// <summary>
        /// Sheet Size in Units of 1/96 Inch
        /// </summary>
        public PageSize Size
        {
            get { return _size; }
            private set
            {
                // Validation happens before assignment, so a rejected size never reaches _size and
                // the exception leaves the constructor.
                Validate(value, "Size");
                _size = value;
            }
        }

        /// <summary>
        /// Area of the Sheet in square Units of 1/96 Inch, double.PositiveInfinity if Width or Height is double.NaN
        /// </summary>
        public double Area
        {
            get
            {
                // Multiplies the stored dimensions as they are. For ISOA4 from GetSize, about
                // 793.70 by 1122.52, this gives about 890,945 square units.
                double area = _size.Width * _size.Height;
                if (double.IsNaN(area))
                {
                    // Any NaN dimension makes the product NaN, and reporting it as positive
                    // infinity gives open-ended sheets such as the Roll entries a definite place
                    // in CompareTo: after every sheet with a finite area.
                    return double.PositiveInfinity;
                }
                return area;
            }
        }
        #endregion Propertys

        #region static functions
        /// <summary>
        /// Throws an Exception, if Width or Height <= 0 or IsInfinity(double)
        /// </summary>
        public static void Validate(PageSize size, string name)
        {
            // The parameter name is extended per axis, so Validate(size, "size") reports
            // "size.Width" or "size.Height" in the exception.
            ValidateSizeComponent(size.Width, name + ".Width");
            ValidateSizeComponent(size.Height, name + ".Height");
        }

        /// <summary>
        /// Throws an Exception if sizeComponent (Width or Height) <= 0 or IsInfinity(double)
        /// </summary>
        /// <param name="sizeComponent">Width or Height of a PageSize</param>
        public static void ValidateSizeComponent(double sizeComponent, string name)
        {
            // Zero, negatives and both infinities fail this test. NaN passes because every ordered
            // comparison with NaN is false and NaN is not infinite, which is how open-ended rolls
            // get through.
            if (sizeComponent <= 0 || double.IsInfinity(sizeComponent))
            {
                throw new ArgumentOutOfRangeException(name, sizeComponent, "Must be > 0 or double.NaN.");
            }
        }

        /// <summary>
        /// Ensures Margin >= 0 and fits onto a Page
        /// </summary>
        /// <param name="margin">Margin on all sides</param>
        /// <param name="size">Size of the Sheet</param>
        public static Margin EnsureMargin(Margin margin, PageSize size)
        {
            // Rejects a zero, negative or infinite page dimension before any margin is touched.
            Validate(size, "size");
            // margin1 to margin4 hold Left, Top, Right and Bottom in that order and start as
            // copies of the input. They are only overwritten where a limit below is exceeded.
            double margin1 = margin.Left;
            double margin2 = margin.Top;
            double margin3 = margin.Right;
            double margin4 = margin.Bottom;

            // If the Page has a definite Size, make sure the margins
            // aren't bigger than the page.
            if (!double.IsPositiveInfinity(size.Width))
            {
                // The usable limit is one unit less than the page width. Example: width 100, Left
                // 120 gives limit 99, so Left becomes 99. With a NaN width the limit is NaN, every
                // comparison against it is false, and Left and Right pass through unfitted.
                double width = size.Width - 1;
                if (margin.Left > width)
                {
                    margin1 = width;
                }
                // Right is fitted against the original Left, not the clamped margin1. Example:
                // width 100, Left 40, Right 70: 110 > 99, so Right becomes 59 and the pair sums to
                // 99. With Left 120, Right becomes -21 here and is raised to 0 below.
                if ((margin.Left + margin.Right) > width)
                {
                    margin3 = width - margin.Left;
                }
            }

            if (!double.IsPositiveInfinity(size.Height))
            {
                // Same fitting as for the width, applied to Top and Bottom with a limit of height
                // minus one; a NaN height skips it for the same reason.
                double height = size.Height - 1;
                if (margin.Top > height)
                {
                    margin2 = height;
                }
                if ((margin.Top + margin.Bottom) > height)
                {
                    margin4 = height - margin.Top;
                }
            }

            // Negative values are clamped to zero after the page fit. This also catches a Right or
            // Bottom made negative by the fit step above. The Top and Left checks read the original
            // margin, the Right and Bottom checks read the fitted value, so a negative Left still
            // counts as negative during the fit step.
            if (margin.Top < 0)
            {
                margin2 = 0;
            }
            if (margin.Left < 0)
            {
                margin1 = 0;
            }
            if (margin3 < 0)
            {
                margin3 = 0;
            }
            if (margin4 < 0)
            {
                margin4 = 0;
            }

            // The result is built from the fitted and clamped values in the same Left, Top, Right,
            // Bottom order they were read.
            return new Margin(margin1, margin2, margin3, margin4);
        }

        #endregion static functions

        #region overrides
        /// <summary>
        /// Returns only the name, for example the resource text for a media size or the enum's own
        /// name when no resource text exists.
        /// </summary>
        public override string ToString()
        {
            return Name;
        }

        /// <summary>
        /// Dispatches on the runtime type so that both a named size and a bare PageSize can compare
        /// equal to this instance. Any other object, and null, yields false.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (obj is PageSizeWithName)
            {
                return Equals(obj as PageSizeWithName);
            }
            if (obj is PageSize)
            {
                return Equals((PageSize)obj);
            }
            return false;
        }

        public override int GetHashCode()
        {
            // Only Size feeds the hash, matching Equals, which ignores Name. Equal objects must
            // hash alike, so the hash uses the same rounding as Equals.
            double width = Math.Round(_size.Width, EqualRoundDigits);
            double height = Math.Round(_size.Height, EqualRoundDigits);
            // Combines the rounded dimensions by multiplying the width hash by 397 and XOR-ing in
            // the height hash, inside unchecked so the multiplication wraps instead of throwing.
            // Width and height therefore contribute differently, so a size and its rotated form
            // usually hash apart. Changing EqualRoundDigits changes these hashes for existing
            // instances.
            return unchecked(width.GetHashCode() * 397) ^ height.GetHashCode();
        }

        #endregion overrides

        #region interface implementaions

        #region IEquatable
        public bool Equals(PageSizeWithName other)
        {
            // Null gives false; otherwise only the sizes are compared and the names are ignored.
            // So ISOB4 and ISOB4Envelope from GetSize are equal, as are ISOC6 and
            // JapanYou2Envelope.
            return other != null && Equals(other._size);
        }

        public bool Equals(PageSize other)
        {
            // Both sides are rounded to EqualRoundDigits before comparing, so tiny floating-point
            // differences vanish. Example: A4's width 793.7007874015748 rounds to 793.70079 with
            // five digits, and any width that rounds the same way matches.
            double myWidth = Math.Round(_size.Width, EqualRoundDigits);
            double otherWidth = Math.Round(other.Width, EqualRoundDigits);
            double myHeight = Math.Round(_size.Height, EqualRoundDigits);
            double otherHeight = Math.Round(other.Height, EqualRoundDigits);
            // NaN never equals itself with ==, so two NaN dimensions are matched explicitly. This
            // lets two rolls of the same width, both with NaN height, compare equal.
            bool isEqual = (double.IsNaN(myWidth) && double.IsNaN(otherWidth)) || myWidth == otherWidth;
            isEqual = isEqual && ((double.IsNaN(myHeight) && double.IsNaN(otherHeight)) || myHeight == otherHeight);
            return isEqual;
        }
        #endregion IEquatable

        #region IComparable

        /// <summary>
        /// Orders by Area, then by Width when both areas are infinite, then by Name. CompareTo
        /// returns 0 only when the names also match, while Equals ignores names, so equal sizes
        /// with different names still get a fixed sort order.
        /// </summary>
        public int CompareTo(PageSizeWithName other)
        {
            // A null other leaves the result at 1, so null sorts before every instance.
            int result = 1;
            if (other != null)
            {
                // double.CompareTo treats two positive infinities as equal, so any two sheets with
                // a NaN dimension tie here and go to the steps below.
                result = Area.CompareTo(other.Area);
                if (result == 0)
                {
                    // Infinite areas tie regardless of size, so Width separates them. Example:
                    // Roll04Inch against Roll06Inch compares widths of about 384 and 576 and
                    // returns -1.
                    if (double.IsPositiveInfinity(Area))
                    {
                        if (!double.IsPositiveInfinity(_size.Width))
                        {
                            // double.CompareTo puts NaN below every number and reports two NaNs as
                            // equal, so a NaN width sorts first and two NaN widths fall through to
                            // Name.
                            result = _size.Width.CompareTo(other._size.Width);
                        }
                        else
                        {
                            result = _size.Height.CompareTo(other._size.Height);
                        }
                    }
                    if (result == 0)
                    {
                        // Last tie-break, using the current culture's string ordering. Example:
                        // ISOA4 and ISOA4Rotated have equal areas, so their names decide their
                        // order.
                        result = Name.CompareTo(other.Name);
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Non-generic entry point for untyped sorts; it forwards instances of this class to the
        /// typed overload.
        /// </summary>
        public int CompareTo(object obj)
        {
            if (obj is PageSizeWithName)
            {
                return CompareTo((PageSizeWithName)obj);
            }
            // Anything that is not a PageSizeWithName, including null and a bare PageSize, sorts
            // before this instance.
            return 1;
        }

        #endregion IComparable
        #endregion interface implementaions

        #region switch-Functions
        /// <summary>
        /// Looks up a fixed width and height for each supported media name, then scales both by one
        /// common factor before returning. Several names share the same dimensions and therefore
        /// produce sizes that Equals treats as equal.
        /// </summary>
        public static PageSize GetSize(PageMediaSizeName pageMediaSizeName)
        {
            PageSize size;
            switch (pageMediaSizeName)
            {
                case PageMediaSizeName.BusinessCard:
                    size = new PageSize(55000, 91000);
                    break;

                case PageMediaSizeName.CreditCard:
                    size = new PageSize(54000, 86000);
                    break;

                case PageMediaSizeName.ISOA0:
                    size = new PageSize(841000, 1189000);
                    break;

                case PageMediaSizeName.ISOA1:
                    size = new PageSize(594000, 841000);
                    break;

                case PageMediaSizeName.ISOA10:
                    size = new PageSize(26000, 37000);
                    break;

                case PageMediaSizeName.ISOA2:
                    size = new PageSize(420000, 594000);
                    break;

                case PageMediaSizeName.ISOA3:
                    size = new PageSize(297000, 420000);
                    break;

                case PageMediaSizeName.ISOA3Extra:
                    size = new PageSize(322000, 445000);
                    break;

                // Rotated entries swap the width and height of their base entry. Because Equals
                // compares axis by axis, a rotated size never equals its base, but both have the
                // same Area.
                case PageMediaSizeName.ISOA3Rotated:
                    size = new PageSize(420000, 297000);
                    break;

                case PageMediaSizeName.ISOA4:
                    size = new PageSize(210000, 297000);
                    break;

                case PageMediaSizeName.ISOA4Extra:
                    size = new PageSize(235500, 322300);
                    break;

                case PageMediaSizeName.ISOA4Rotated:
                    size = new PageSize(297000, 210000);
                    break;

                case PageMediaSizeName.ISOA5:
                    size = new PageSize(148000, 210000);
                    break;

                case PageMediaSizeName.ISOA5Extra:
                    size = new PageSize(174000, 235000);
                    break;

                case PageMediaSizeName.ISOA5Rotated:
                    size = new PageSize(210000, 148000);
                    break;

                case PageMediaSizeName.ISOA6:
                    size = new PageSize(105000, 148000);
                    break;

                case PageMediaSizeName.ISOA6Rotated:
                    size = new PageSize(148000, 105000);
                    break;

                case PageMediaSizeName.ISOA7:
                    size = new PageSize(74000, 105000);
                    break;

                case PageMediaSizeName.ISOA8:
                    size = new PageSize(52000, 74000);
                    break;

                case PageMediaSizeName.ISOA9:
                    size = new PageSize(37000, 52000);
                    break;

                case PageMediaSizeName.ISOB0:
                    size = new PageSize(1000000, 1414000);
                    break;

                case PageMediaSizeName.ISOB1:
                    size = new PageSize(707000, 1000000);
                    break;

                case PageMediaSizeName.ISOB10:
                    size = new PageSize(31000, 44000);
                    break;

                case PageMediaSizeName.ISOB2:
                    size = new PageSize(500000, 707000);
                    break;

                case PageMediaSizeName.ISOB3:
                    size = new PageSize(353000, 500000);
                    break;

                case PageMediaSizeName.ISOB4:
                    size = new PageSize(250000, 353000);
                    break;

                case PageMediaSizeName.ISOB4Envelope:
                    // Same dimensions as ISOB4, so both results are equal under Equals and differ
                    // only by name.
                    size = new PageSize(250000, 353000);
                    break;

                case PageMediaSizeName.ISOB5Envelope:
                    size = new PageSize(176000, 250000);
                    break;

                case PageMediaSizeName.ISOB5Extra:
                    size = new PageSize(201000, 276000);
                    break;

                case PageMediaSizeName.ISOB7:
                    size = new PageSize(88000, 125000);
                    break;

                case PageMediaSizeName.ISOB8:
                    size = new PageSize(62000, 88000);
                    break;

                case PageMediaSizeName.ISOB9:
                    size = new PageSize(44000, 62000);
                    break;

                case PageMediaSizeName.ISOC0:
                    size = new PageSize(917000, 1297000);
                    break;

                case PageMediaSizeName.ISOC1:
                    size = new PageSize(648000, 917000);
                    break;

                case PageMediaSizeName.ISOC10:
                    size = new PageSize(28000, 40000);
                    break;

                case PageMediaSizeName.ISOC2:
                    size = new PageSize(458000, 648000);
                    break;

                case PageMediaSizeName.ISOC3:
                    size = new PageSize(324000, 458000);
                    break;

                case PageMediaSizeName.ISOC3Envelope:
                    size = new PageSize(324000, 458000);
                    break;

                case PageMediaSizeName.ISOC4:
                    size = new PageSize(229000, 324000);
                    break;

                case PageMediaSizeName.ISOC4Envelope:
                    size = new PageSize(229000, 324000);
                    break;

                case PageMediaSizeName.ISOC5:
                    size = new PageSize(162000, 229000);
                    break;

                case PageMediaSizeName.ISOC5Envelope:
                    size = new PageSize(162000, 229000);
                    break;

                case PageMediaSizeName.ISOC6:
                    size = new PageSize(114000, 162000);
                    break;

                case PageMediaSizeName.ISOC6C5Envelope:
                    size = new PageSize(114000, 229000);
                    break;

                case PageMediaSizeName.ISOC6Envelope:
                    size = new PageSize(114000, 162000);
                    break;

                case PageMediaSizeName.ISOC7:
                    size = new PageSize(81000, 114000);
                    break;

                case PageMediaSizeName.ISOC8:
                    size = new PageSize(57000, 81000);
                    break;

                case PageMediaSizeName.ISOC9:
                    size = new PageSize(40000, 57000);
                    break;

                case PageMediaSizeName.ISODLEnvelope:
                    size = new PageSize(110000, 220000);
                    break;

                case PageMediaSizeName.ISODLEnvelopeRotated:
                    size = new PageSize(220000, 110000);
                    break;

                case PageMediaSizeName.ISOSRA3:
                    size = new PageSize(320000, 450000);
                    break;

                case PageMediaSizeName.JISB0:
                    size = new PageSize(1030000, 1456000);
                    break;

                case PageMediaSizeName.JISB1:
                    size = new PageSize(728000, 1030000);
                    break;

                case PageMediaSizeName.JISB10:
                    size = new PageSize(32000, 45000);
                    break;

                case PageMediaSizeName.JISB2:
                    size = new PageSize(515000, 728000);
                    break;

                case PageMediaSizeName.JISB3:
                    size = new PageSize(364000, 515000);
                    break;

                case PageMediaSizeName.JISB4:
                    size = new PageSize(257000, 364000);
                    break;

                case PageMediaSizeName.JISB4Rotated:
                    size = new PageSize(364000, 257000);
                    break;

                case PageMediaSizeName.JISB5:
                    size = new PageSize(182000, 257000);
                    break;

                case PageMediaSizeName.JISB5Rotated:
                    size = new PageSize(257000, 182000);
                    break;

                case PageMediaSizeName.JISB6:
                    size = new PageSize(128000, 182000);
                    break;

                case PageMediaSizeName.JISB6Rotated:
                    size = new PageSize(182000, 128000);
                    break;

                case PageMediaSizeName.JISB7:
                    size = new PageSize(91000, 128000);
                    break;

                case PageMediaSizeName.JISB8:
                    size = new PageSize(64000, 91000);
                    break;

                case PageMediaSizeName.JISB9:
                    size = new PageSize(45000, 64000);
                    break;

                case PageMediaSizeName.Japan2LPhoto:
                    size = new PageSize(127000, 178000);
                    break;

                case PageMediaSizeName.JapanChou3Envelope:
                    size = new PageSize(120000, 235000);
                    break;

                case PageMediaSizeName.JapanChou3EnvelopeRotated:
                    size = new PageSize(235000, 120000);
                    break;

                case PageMediaSizeName.JapanChou4Envelope:
                    size = new PageSize(90000, 205000);
                    break;

                case PageMediaSizeName.JapanChou4EnvelopeRotated:
                    size = new PageSize(205000, 90000);
                    break;

                case PageMediaSizeName.JapanDoubleHagakiPostcard:
                    size = new PageSize(200000, 148000);
                    break;

                case PageMediaSizeName.JapanDoubleHagakiPostcardRotated:
                    size = new PageSize(148000, 200000);
                    break;

                case PageMediaSizeName.JapanHagakiPostcard:
                    size = new PageSize(100000, 148000);
                    break;

                case PageMediaSizeName.JapanHagakiPostcardRotated:
                    size = new PageSize(148000, 100000);
                    break;

                case PageMediaSizeName.JapanKaku2Envelope:
                    size = new PageSize(240000, 332000);
                    break;

                case PageMediaSizeName.JapanKaku2EnvelopeRotated:
                    size = new PageSize(332000, 240000);
                    break;

                case PageMediaSizeName.JapanKaku3Envelope:
                    size = new PageSize(216000, 277000);
                    break;

                case PageMediaSizeName.JapanKaku3EnvelopeRotated:
                    size = new PageSize(277000, 216000);
                    break;

                case PageMediaSizeName.JapanLPhoto:
                    size = new PageSize(89000, 127000);
                    break;

                case PageMediaSizeName.JapanQuadrupleHagakiPostcard:
                    size = new PageSize(200000, 296000);
                    break;

                case PageMediaSizeName.JapanYou1Envelope:
                    size = new PageSize(120000, 176000);
                    break;

                case PageMediaSizeName.JapanYou2Envelope:
                    size = new PageSize(114000, 162000);
                    break;

                case PageMediaSizeName.JapanYou3Envelope:
                    size = new PageSize(98000, 148000);
                    break;

                case PageMediaSizeName.JapanYou4Envelope:
                    size = new PageSize(105000, 235000);
                    break;

                case PageMediaSizeName.JapanYou4EnvelopeRotated:
                    size = new PageSize(235000, 105000);
                    break;

                case PageMediaSizeName.JapanYou6Envelope:
                    size = new PageSize(98000, 190000);
                    break;

                case PageMediaSizeName.JapanYou6EnvelopeRotated:
                    size = new PageSize(190000, 98000);
                    break;

                case PageMediaSizeName.NorthAmerica10x11:
                    size = new PageSize(254000, 279400);
                    break;

                case PageMediaSizeName.NorthAmerica10x12:
                    size = new PageSize(254000, 304800);
                    break;

                case PageMediaSizeName.NorthAmerica10x14:
                    size = new PageSize(254000, 355600);
                    break;

                case PageMediaSizeName.NorthAmerica11x17:
                    size = new PageSize(279400, 431800);
                    break;

                case PageMediaSizeName.NorthAmerica14x17:
                    size = new PageSize(355600, 431800);
                    break;

                case PageMediaSizeName.NorthAmerica4x6:
                    size = new PageSize(101600, 152400);
                    break;

                case PageMediaSizeName.NorthAmerica4x8:
                    size = new PageSize(101600, 203200);
                    break;

                case PageMediaSizeName.NorthAmerica5x7:
                    size = new PageSize(127000, 177800);
                    break;

                case PageMediaSizeName.NorthAmerica8x10:
                    size = new PageSize(203200, 254000);
                    break;

                case PageMediaSizeName.NorthAmerica9x11:
                    size = new PageSize(228600, 279400);
                    break;

                case PageMediaSizeName.NorthAmericaArchitectureASheet:
                    size = new PageSize(228600, 304800);
                    break;

                case PageMediaSizeName.NorthAmericaArchitectureBSheet:
                    size = new PageSize(304800, 457200);
                    break;

                case PageMediaSizeName.NorthAmericaArchitectureCSheet:
                    size = new PageSize(457200, 609600);
                    break;

                case PageMediaSizeName.NorthAmericaArchitectureDSheet:
                    size = new PageSize(609600, 914400);
                    break;

                case PageMediaSizeName.NorthAmericaArchitectureESheet:
                    size = new PageSize(914400, 1219200);
                    break;

                case PageMediaSizeName.NorthAmericaCSheet:
                    size = new PageSize(431800, 558800);
                    break;

                case PageMediaSizeName.NorthAmericaDSheet:
                    size = new PageSize(558800, 863600);
                    break;

                case PageMediaSizeName.NorthAmericaESheet:
                    size = new PageSize(863600, 1117600);
                    break;

                case PageMediaSizeName.NorthAmericaExecutive:
                    size = new PageSize(184150, 266700);
                    break;

                case PageMediaSizeName.NorthAmericaGermanLegalFanfold:
                    size = new PageSize(215900, 330200);
                    break;

                case PageMediaSizeName.NorthAmericaGermanStandardFanfold:
                    size = new PageSize(215900, 304800);
                    break;

                case PageMediaSizeName.NorthAmericaLegal:
                    size = new PageSize(215900, 355600);
                    break;

                case PageMediaSizeName.NorthAmericaLegalExtra:
                    size = new PageSize(241300, 381000);
                    break;

                case PageMediaSizeName.NorthAmericaLetter:
                    size = new PageSize(215900, 279400);
                    break;

                case PageMediaSizeName.NorthAmericaLetterExtra:
                    size = new PageSize(241300, 304800);
                    break;

                case PageMediaSizeName.NorthAmericaLetterPlus:
                    size = new PageSize(215900, 322326);
                    break;

                case PageMediaSizeName.NorthAmericaLetterRotated:
                    size = new PageSize(279400, 215900);
                    break;

                case PageMediaSizeName.NorthAmericaMonarchEnvelope:
                    size = new PageSize(98425, 190500);
                    break;

                case PageMediaSizeName.NorthAmericaNote:
                    size = new PageSize(177800, 279400);
                    break;

                case PageMediaSizeName.NorthAmericaNumber10Envelope:
                    size = new PageSize(104775, 241300);
                    break;

                case PageMediaSizeName.NorthAmericaNumber10EnvelopeRotated:
                    size = new PageSize(241300, 104775);
                    break;

                case PageMediaSizeName.NorthAmericaNumber11Envelope:
                    size = new PageSize(114300, 263525);
                    break;

                case PageMediaSizeName.NorthAmericaNumber12Envelope:
                    size = new PageSize(120650, 279400);
                    break;

                case PageMediaSizeName.NorthAmericaNumber14Envelope:
                    size = new PageSize(127000, 292100);
                    break;

                case PageMediaSizeName.NorthAmericaNumber9Envelope:
                    size = new PageSize(98425, 225425);
                    break;

                case PageMediaSizeName.NorthAmericaPersonalEnvelope:
                    size = new PageSize(92075, 165100);
                    break;

                case PageMediaSizeName.NorthAmericaQuarto:
                    size = new PageSize(215000, 275000);
                    break;

                case PageMediaSizeName.NorthAmericaStatement:
                    size = new PageSize(139700, 215900);
                    break;

                case PageMediaSizeName.NorthAmericaSuperA:
                    size = new PageSize(227000, 356000);
                    break;

                case PageMediaSizeName.NorthAmericaSuperB:
                    size = new PageSize(305000, 487000);
                    break;

                case PageMediaSizeName.NorthAmericaTabloid:
                    size = new PageSize(279400, 431800);
                    break;

                case PageMediaSizeName.NorthAmericaTabloidExtra:
                    size = new PageSize(296926, 457200);
                    break;

                case PageMediaSizeName.OtherMetricA3Plus:
                    size = new PageSize(329000, 483000);
                    break;

                case PageMediaSizeName.OtherMetricA4Plus:
                    size = new PageSize(210000, 330000);
                    break;

                case PageMediaSizeName.OtherMetricFolio:
                    size = new PageSize(215900, 330200);
                    break;

                case PageMediaSizeName.OtherMetricInviteEnvelope:
                    size = new PageSize(220000, 220000);
                    break;

                case PageMediaSizeName.OtherMetricItalianEnvelope:
                    size = new PageSize(110000, 230000);
                    break;

                case PageMediaSizeName.PRC10Envelope:
                    size = new PageSize(324000, 458000);
                    break;

                case PageMediaSizeName.PRC10EnvelopeRotated:
                    size = new PageSize(458000, 324000);
                    break;

                case PageMediaSizeName.PRC16K:
                    size = new PageSize(146000, 215000);
                    break;

                case PageMediaSizeName.PRC16KRotated:
                    size = new PageSize(215000, 146000);
                    break;

                case PageMediaSizeName.PRC1Envelope:
                    size = new PageSize(102000, 165000);
                    break;

                case PageMediaSizeName.PRC1EnvelopeRotated:
                    size = new PageSize(165000, 102000);
                    break;

                case PageMediaSizeName.PRC2Envelope:
                    size = new PageSize(102000, 176000);
                    break;

                case PageMediaSizeName.PRC2EnvelopeRotated:
                    size = new PageSize(176000, 102000);
                    break;

                case PageMediaSizeName.PRC32K:
                    size = new PageSize(97000, 151000);
                    break;

                case PageMediaSizeName.PRC32KBig:
                    size = new PageSize(97000, 151000);
                    break;

                case PageMediaSizeName.PRC32KRotated:
                    size = new PageSize(151000, 97000);
                    break;

                case PageMediaSizeName.PRC3Envelope:
                    size = new PageSize(125000, 176000);
                    break;

                case PageMediaSizeName.PRC3EnvelopeRotated:
                    size = new PageSize(176000, 125000);
                    break;

                case PageMediaSizeName.PRC4Envelope:
                    size = new PageSize(110000, 208000);
                    break;

                case PageMediaSizeName.PRC4EnvelopeRotated:
                    size = new PageSize(208000, 110000);
                    break;

                case PageMediaSizeName.PRC5Envelope:
                    size = new PageSize(110000, 220000);
                    break;

                case PageMediaSizeName.PRC5EnvelopeRotated:
                    size = new PageSize(220000, 110000);
                    break;

                case PageMediaSizeName.PRC6Envelope:
                    size = new PageSize(120000, 230000);
                    break;

                case PageMediaSizeName.PRC6EnvelopeRotated:
                    size = new PageSize(230000, 120000);
                    break;

                case PageMediaSizeName.PRC7Envelope:
                    size = new PageSize(160000, 230000);
                    break;

                case PageMediaSizeName.PRC7EnvelopeRotated:
                    size = new PageSize(230000, 160000);
                    break;

                case PageMediaSizeName.PRC8Envelope:
                    size = new PageSize(120000, 309000);
                    break;

                case PageMediaSizeName.PRC8EnvelopeRotated:
                    size = new PageSize(309000, 120000);
                    break;

                case PageMediaSizeName.PRC9Envelope:
                    size = new PageSize(229000, 324000);
                    break;

                case PageMediaSizeName.PRC9EnvelopeRotated:
                    size = new PageSize(324000, 229000);
                    break;

                case PageMediaSizeName.Roll04Inch:
                    // Roll entries give a width but a NaN height; NaN passes Validate, survives
                    // the scaling below, and makes Area positive infinity.
                    size = new PageSize(101600, double.NaN);
                    break;

                case PageMediaSizeName.Roll06Inch:
                    size = new PageSize(152400, double.NaN);
                    break;

                case PageMediaSizeName.Roll08Inch:
                    size = new PageSize(203200, double.NaN);
                    break;

                case PageMediaSizeName.Roll12Inch:
                    size = new PageSize(304800, double.NaN);
                    break;

                case PageMediaSizeName.Roll15Inch:
                    size = new PageSize(381000, double.NaN);
                    break;

                case PageMediaSizeName.Roll18Inch:
                    size = new PageSize(457200, double.NaN);
                    break;

                case PageMediaSizeName.Roll22Inch:
                    size = new PageSize(558800, double.NaN);
                    break;

                case PageMediaSizeName.Roll24Inch:
                    size = new PageSize(609600, double.NaN);
                    break;

                case PageMediaSizeName.Roll30Inch:
                    size = new PageSize(762000, double.NaN);
                    break;

                case PageMediaSizeName.Roll36Inch:
                    size = new PageSize(914400, double.NaN);
                    break;

                case PageMediaSizeName.Roll54Inch:
                    size = new PageSize(1371600, double.NaN);
                    break;

                default:
                    // Reached for any enum value without a case, including numbers cast to
                    // PageMediaSizeName; the value itself is attached to the exception.
                    throw new ArgumentOutOfRangeException("pageMediaSizeName", pageMediaSizeName, "Value is invalid.");
            }

            // Every table value goes through this one factor, so the returned sizes differ in
            // scale from the raw table. Example: ISOA4's 210000 by 297000 becomes about 793.70 by
            // 1122.52.
            double num = 0.003779527559055118;
            // NaN times the factor stays NaN, so roll heights remain open-ended after scaling.
            return new PageSize(size.Width * num, size.Height * num);
        }

        public static string GetName(PageMediaSizeName pageMediaSizeName)
        {
            // The resource key is the prefix plus the enum's ToString text; for ISOA4 the key is
            // "PageSize_MediaName_ISOA4". ResourceManager.GetString returns null when no such
            // entry exists.
            string name = Properties.Resources.ResourceManager.GetString("PageSize_MediaName_" + pageMediaSizeName.ToString());
            if (string.IsNullOrEmpty(name))
            {
                // A missing or empty resource falls back to the enum text, so the result is never
                // empty and always passes the Name setter.
                name = pageMediaSizeName.ToString();
            }
            return name;
        }

        #endregion switch-Functions
    }
}
