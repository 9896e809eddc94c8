/*
 * Builds and maintains a 2D drawing frame: outer and inner rectangles, numbered columns and
 * lettered rows along the edges, and a title block whose cells show supplier, project, supplier
 * logo, customer, delivery address, order number, enclosure position and id taken from a Project.
 * RegenerateContent clears all children and rebuilds the polyline mesh and every text and logo
 * node, while the narrower Regenerate* methods replace only the children carrying one tag
 * constant. ReceiveWeakEvent gets the notifications that RegisterProjectChanges and
 * RegisterCurrentSwitchgearItemChanges subscribe to and routes each property name to the matching
 * rebuild. Every layout distance is a multiple of LineHeight, and EnsureYOffset moves title-block
 * rows from the bottom strip to the top one when PlaceHeaderAtTop is set. Serialize stores only
 * the scalar settings and the project, not the children, and OnActivated rebuilds them for reader
 * versions 48 and up.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Windows;
using LorsaRa.Common;
using LorsaRa.Common.Collections;
using LorsaRa.Common.Colors;
using LorsaRa.Common.Events;
using LorsaRa.Common.XML;
using LorsaRa.Data;
using LorsaRa.Math;
using LorsaRa.Math.LinearAlgebra;
using LorsaRa.Math.LinearAlgebra.Geometry;
using LorsaRa.Math.LinearAlgebra.Geometry.D2;
using LorsaRa.Modelling.Materials;
using LorsaRa.Modelling.Scene;
using LorsaRa.Modelling.Scene.Materials;
using LorsaRa.Modelling.Scene.Nodes;
using LorsaRa.Modelling.Scene.Nodes.D2;
using CalreLor.Core.Project;

namespace CalreLor.Core
{
  /// <summary>
  /// A group node whose children are all generated: one mesh node for the lines, text nodes for
  /// labels, and an optional rectangle node for the logo. Title-block children carry one of the tag
  /// constants below so they can be found, replaced or removed without touching the rest.
  /// </summary>
  public class PageBorderNode : GroupNode<Vector2>, IWeakEventListener, IDeserializable
  {
    #region Activator Class

    /// <summary>
    /// Deserialization goes in two steps: CreateObject builds a bare node that only has its text
    /// materials, then FillProperties copies in the stored fields. Project listeners, text limits
    /// and content are set up later, in OnActivated.
    /// </summary>
    public class Activator : SceneNode<Vector2>.Activator
    {
      public override object CreateObject(IDeserializationData data)
      {
        // TextColor is read here rather than in FillProperties because the private constructor
        // needs it to build the three text materials; White is used when the value is absent.
        return new PageBorderNode(data.GetPropertyValue<IColor>(nameof(TextColor), Colors.White));
      }

      public override void FillProperties(IDeserializationData data, object item)
      {
        // The keys read below must match the names written by Serialize; writing to the fields
        // directly bypasses SetValue, so no property-change handling runs while loading.
        base.FillProperties(data, item);
        ((PageBorderNode)item)._width = data.GetPropertyValue<double>("_width");
        ((PageBorderNode)item)._height = data.GetPropertyValue<double>("_height");
        ((PageBorderNode)item)._project = data.GetPropertyValue<Project.Project>("_project");
        ((PageBorderNode)item)._position = data.GetPropertyValue<int>(nameof(Position));
        ((PageBorderNode)item)._placeHeaderAtTop = data.GetPropertyValue<bool>(nameof(PlaceHeaderAtTop));
        ((PageBorderNode)item)._size = data.GetPropertyValue<PageBorderSize>(nameof(Size));

      }
    }

    #endregion
    /// <summary>
    /// Tags for title-block children. Each Regenerate* method removes children by one of these tags
    /// before adding new ones. Grid labels and the mesh node have no tag and are only removed by
    /// the Clear in RegenerateContent.
    /// </summary>
    public const string DeliveryAdressTextNodeTag = "DeliveryAdressTextNodeTag";
    public const string ProjectTextNodeTag = "ProjectTextNode";
    public const string ProjectIdTextNodeTag = "ProjectIdTextNodeTag";
    public const string SupplierTextNodeTag = "SupplierTextNode";
    public const string InvestorTextNodeTag = "InvestorTextNode";
    public const string SupplierLogoNodeTag = "SupplierLogoNodeTag";
    public const string EnclosureTextNodeTag = "EnclosureTextNodeTag";
    public const string OrderNumberTextNodeTag = "OrderNumberTextNodeTag";

    /// <summary>
    /// Overwritten by every constructor. Report-only nodes keep this value even though their
    /// materials are built black.
    /// </summary>
    private IColor _textColor = Colors.White;

    /// <summary>
    /// Re-entrancy guard for ReceiveWeakEvent. While it is true, notifications raised by the
    /// rebuild itself are accepted and ignored.
    /// </summary>
    private bool _skipChange = false;
    /// <summary>
    /// Page dimensions in the same units as LineHeight. They are set from Size by
    /// GetPageBorderWidth and GetPageBorderHeight or passed in directly.
    /// </summary>
    double _width;
    double _height;
    Project.Project _project;
    /// <summary>
    /// Main material for title-block texts. _textMaterial2 is the 10-point centred Arial used for
    /// the column and row labels. _textMaterial3 is the small material used only for the id text.
    /// </summary>
    TextMaterial<Vector2> _textMaterial;
    TextMaterial<Vector2> _textMaterial2;
    TextMaterial<Vector2> _textMaterial3;
    int _position;
    bool _placeHeaderAtTop;
    PageBorderSize _size;
    /// <summary>
    /// Cached reflection handle to the base class's private children field. Serialize looks it up
    /// once and shares it across instances.
    /// </summary>
    static FieldInfo _childrenField;

    /// <summary>
    /// Maximum character counts set by ComputeTextLimits. Long applies to supplier, customer and
    /// project texts, short to delivery-address texts.
    /// </summary>
    int _longTextLimit;
    int _shortTextLimit;

    /// <summary>
    /// Used only by the Activator. It leaves _project null and the size fields zero and does not
    /// build content, so OnActivated must run before the node is usable.
    /// </summary>
    PageBorderNode(IColor textColor)
    {
      _textColor = textColor;
      _textMaterial = Core.Helper.CreatePageBorderTextMaterial(_textColor);
      _textMaterial2 = Core.Helper.CreateTextMaterial(10, "Arial", LorsaRa.Common.RelativePositions.MiddleCenter, LorsaRa.Modelling.Materials.FontStyles.Normal, LorsaRa.Modelling.Materials.FontWeights.Normal, Alignment.Center, _textColor);
      _textMaterial3 = Core.Helper.CreatePageBorderSmallTextMaterial(_textColor);
    }

    /// <summary>
    /// Main constructor. A report-only node gets black text materials regardless of textColor and
    /// never subscribes to project changes, so its content stays as built here.
    /// </summary>
    public PageBorderNode(Project.Project project, int position, bool reportOnly, bool placeHeaderAtTop, double width, double height, IColor textColor)
    {
      ValidationHelper.ValidateNonNullArgument(project, nameof(project));

      _project = project;
      _width = width;
      _height = height;
      _placeHeaderAtTop = placeHeaderAtTop;
      // Must follow the _width and _height assignments because ComputeTextLimits compares them;
      // RegenerateContent below relies on the limits.
      ComputeTextLimits();
      _position = position;
      _textColor = textColor;

      if (!reportOnly)
      {
        _textMaterial = Core.Helper.CreatePageBorderTextMaterial(_textColor);
        _textMaterial2 = Core.Helper.CreateTextMaterial(10, "Arial", LorsaRa.Common.RelativePositions.MiddleCenter, LorsaRa.Modelling.Materials.FontStyles.Normal, LorsaRa.Modelling.Materials.FontWeights.Normal, Alignment.Center, _textColor);
        _textMaterial3 = Core.Helper.CreatePageBorderSmallTextMaterial(_textColor);
      }
      else
      {
        _textMaterial = Core.Helper.CreatePageBorderTextMaterial(Colors.Black);
        _textMaterial2 = Core.Helper.CreateTextMaterial(10, "Arial", LorsaRa.Common.RelativePositions.MiddleCenter, LorsaRa.Modelling.Materials.FontStyles.Normal, LorsaRa.Modelling.Materials.FontWeights.Normal, Alignment.Center, Colors.Black);
        _textMaterial3 = Core.Helper.CreatePageBorderSmallTextMaterial(Colors.Black);
      }

      // Content is built before listeners are registered, so the first layout does not depend on
      // any notification arriving.
      RegenerateContent();

      if (!reportOnly)
      {
        RegisterProjectChanges();
      }
    }

    /// <summary>
    /// Size-based overload. Width and height are resolved from size before chaining, and an
    /// unsupported size throws there. _size itself is set only after the chained constructor has
    /// already built the content.
    /// </summary>
    public PageBorderNode(Project.Project project, PageBorderSize size, IColor textColor, int position = 1, bool reportOnly = false, bool placeHeaderAtTop = false)
      : this(project, position, reportOnly, placeHeaderAtTop, GetPageBorderWidth(size), GetPageBorderHeight(size), textColor)
    {
      _size = size;
    }

    public Project.Project Project => _project;
    public double Width => _width;
    public double Height => _height;
    /// <summary>
    /// The inner frame spans LineHeight to width − LineHeight horizontally and 4·LineHeight to
    /// height − LineHeight vertically (or the mirror when the header is at the top). That gives
    /// these sizes; for A4, 0.294 − 0.01 = 0.284 by 0.21 − 0.025 = 0.185.
    /// </summary>
    public Vector2 InnerBoxSize
    {
      get
      {
        var width = _width - (LineHeight * 2);
        var height = _height - (LineHeight * 5);

        return new Vector2(width, height);
      }
    }
    /// <summary>
    /// The inner frame's vertical middle is (4·LH + h − LH)/2 = h/2 + 1.5·LH, so
    /// BoundingBox.Position is shifted up by 1.5·LineHeight. With the header at the top the frame
    /// is mirrored, so the shift is downwards. A node without a bounding box returns zero.
    /// </summary>
    public Vector2 InnerBoxCenter
    {
      get
      {
        var bb = BoundingBox;
        if(bb == null)
        {
          return Vector2.Zero;
        }
        if(PlaceHeaderAtTop)
        {
          return bb.Position + new Vector2(0, -(LineHeight * 1.5));
        }
        return bb.Position + new Vector2(0, LineHeight * 1.5);
      }
    }

    /// <summary>
    /// DoOnPropertyChanged handles the Position name by rewriting the enclosure text
    /// "Position/total" in the title block.
    /// </summary>
    public int Position
    {
      get => _position;
      set
      {
        SetValue(nameof(Position), _position != value, value, ref _position);
      }
    }

    /// <summary>
    /// Base layout unit: the outer margin is one LineHeight, the title block is three, and the
    /// column-number strip on the header side is the fourth.
    /// </summary>
    public static double LineHeight => 0.005;

    public bool PlaceHeaderAtTop
    {
      get => _placeHeaderAtTop;
      set
      {
        SetValue(nameof(PlaceHeaderAtTop), _placeHeaderAtTop != value, value, ref _placeHeaderAtTop);
      }
    }

    /// <summary>
    /// DoOnPropertyChanged handles the Size name by recomputing _width and _height from the new
    /// size and rebuilding all content.
    /// </summary>
    public PageBorderSize Size
    {
      get => _size;
      set
      {
        SetValue(nameof(Size), _size != value, value, ref _size);
      }
    }

    public IColor TextColor
    {
      get => _textColor;
      set
      {
        SetValue(nameof(TextColor), _textColor != value, value, ref _textColor);
      }
    }

    /// <summary>
    /// Dispatches every subscribed notification and always returns true so the weak event managers
    /// treat it as handled. Collection changes come only from the current item's Cabinets list;
    /// every other event is handled by property name.
    /// </summary>
    public bool ReceiveWeakEvent(Type managerType, object sender, EventArgs e)
    {
      if (_skipChange)
      {
        return true;
      }
      _skipChange = true;

      if (managerType == typeof(System.Collections.Specialized.CollectionChangedEventManager))
      {
        // After the Cabinets collection changes, the current item's Cabinet is subscribed again so
        // its OrderNumber and ProductionDate changes keep reaching this node.
        var item = GetSwitchgearItem();
        if (item != null)
        {
          System.ComponentModel.PropertyChangedEventManager.AddListener(item.Cabinet, this, "OrderNumber");
          System.ComponentModel.PropertyChangedEventManager.AddListener(item.Cabinet, this, "ProductionDate");
        }
      }
      else
      {
        var propertyName = LorsaRa.Common.Events.Helper.PropertyName(e);
        if (propertyName != null)
        {
          // Rebuilds happen inside the project's action-stack suppression scope so that replacing
          // children does not go through the stack as normal edits.
          using (Project.ActionStack.Suppress())
          {
            // The "Current" listener is only added while EnclosureItems is empty. Once an item
            // becomes current it is dropped, the item's own listeners are added and everything is
            // rebuilt. The name then also reaches the final else branch below.
            if(propertyName == "Current" && sender == _project.EnclosureItems)
            {
              System.ComponentModel.PropertyChangedEventManager.RemoveListener(_project.EnclosureItems, this, "Current");
              RegisterCurrentSwitchgearItemChanges(); 
              RegenerateContent();
            }
            // "Supplier.Logo" must be tested before the "Supplier." prefix branch, otherwise a
            // logo change would only refresh the supplier texts.
            if (propertyName == "Supplier.Logo")
            {
              RegenerateSupplierLogoNode();
            }
            else if (propertyName == "Supplier")
            {
              // A new supplier affects three cells: RegenerateProjectTextNodes shows nothing while
              // the supplier is not a Company.
              RegenerateSupplierTextNodes();
              RegenerateSupplierLogoNode();
              RegenerateProjectTextNodes(GetSwitchgearItem());
            }
            else if (propertyName.StartsWith("Supplier."))
            {
              RegenerateSupplierTextNodes();
            }
            else if (propertyName == "Customer" || propertyName.StartsWith("Customer."))
            {
              RegenerateCustomerTextNodes();
            }
            else if (propertyName.StartsWith("DeliveryAddres"))
            {
              RegenerateDeliveryAddressTextNodes();
            }
            else if (propertyName == "Id" || propertyName == "OrderNumber")
            {
              RegenerateProjectIdTextNode(GetSwitchgearItem(), false);
            }
            else
            {
              // Any other property, such as Name, Description, Date or ProductionDate, falls back
              // to refreshing the project texts only.
              RegenerateProjectTextNodes(GetSwitchgearItem());
            }
          }
        }
      }

      _skipChange = false;
      return true;
    }

    /// <summary>
    /// Writes the node without its generated children and adds the fields that the Activator reads
    /// back. Children are not needed in the stream because RegenerateContent can rebuild them from
    /// these values.
    /// </summary>
    public override void Serialize(ISerializationData data)
    {
      // The live children list is captured before the swap so the same instance can be put back
      // after base.Serialize.
      var restoreChildren = Children;
      if (_childrenField == null)
      {
        _childrenField = typeof(SceneNode<Vector2>).GetField("_children", BindingFlags.NonPublic | BindingFlags.Instance);
      }
      if (_childrenField != null)
      {
        // HACK: Avoid serializing the children. We replace the _children field with an empty list before serialization and set it back afterwards
        _childrenField.SetValue(this, new ParentChildrenList<ISceneNode<Vector2>>(this));
        // base.Serialize sees an empty ParentChildrenList; the live list is restored right after.
        // If the field cannot be found, children are serialized normally.
        base.Serialize(data);
        _childrenField.SetValue(this, restoreChildren);
      }
      else
      {
        base.Serialize(data);
      }
      // Key names must stay in step with Activator.FillProperties and, for TextColor, with
      // CreateObject.
      data.AddValueType(_width, nameof(_width));
      data.AddValueType(_height, nameof(_height));
      data.AddReferenceType(_project, nameof(_project));
      data.Add(Position, nameof(Position));
      data.Add(PlaceHeaderAtTop, nameof(PlaceHeaderAtTop));
      data.Add(Size, nameof(Size));
      data.Add(TextColor, nameof(TextColor));
    }

    /// <summary>
    /// Completes deserialization: computes the text limits the Activator skipped and subscribes to
    /// the restored project. Content is rebuilt, with change notifications suppressed, only for
    /// reader versions 48 and above.
    /// </summary>
    public override void OnActivated(IReader reader)
    {
      base.OnActivated(reader);
      ComputeTextLimits();
      RegisterProjectChanges();
      if (reader.Version >= 48)
      {
        using (SuppressChangeNotifications())
        {
          RegenerateContent();
        }
      }
    }

    /// <summary>
    /// Returns the first child whose tag equals tag by value. It returns null when nothing matches
    /// or when that child is not a TextNode&lt;Vector2&gt;, for example the logo rectangle tagged
    /// SupplierLogoNodeTag.
    /// </summary>
    public TextNode<Vector2> FindChildNode(string tag)
    {
      for (int i = 0; i < Children.Count; i++)
      {
        if (object.Equals(Children[i].Tag, tag))
        {
          return Children[i] as TextNode<Vector2>;
        }
      }
      return null;
    }

    /// <summary>
    /// Maps a global x coordinate to the 1-based column number printed along the top and bottom. A
    /// null node or one without a bounding box gives 0 instead of a clamped value.
    /// </summary>
    public static int ColumnIndex(PageBorderNode pageBorderNode, Vector2 position)
    {
      var boundingBox = pageBorderNode?.GlobalBoundingBox;
      if (boundingBox == null)
      {
        return 0;
      }

      var columnWidth = 0.24;
      // Dividing by 0.24 and multiplying by 10 equals dividing by 0.024, the label spacing in
      // RegenerateBorderTextNodes. Convert.ToInt32 rounds to nearest, so 0.05 from the left edge
      // gives 2.083 → 2.
      var columnIdx = Convert.ToInt32((position.X1 - boundingBox.MinCorner.X1) / columnWidth * 10);

      // These match the label counts: with labels every 0.024 from 0.024 while below the inner
      // width, A4 (0.284) gets 11 and A3 (0.41) gets 17. Any size other than A4 uses 17.
      int maxColumn = pageBorderNode.Size == PageBorderSize.A4 ? 11 : 17;
      if (columnIdx < 1)
      {
        return 1;
      }
      else if (columnIdx > maxColumn)
      {
        return maxColumn;
      }
      else
        return columnIdx;
    }

    /// <summary>
    /// Maps a y coordinate to a row letter counted downward from one LineHeight below the
    /// geometry's top edge. A null node or missing box gives 'A'.
    /// </summary>
    public static char RowIndex(PageBorderNode pageBorderNode, Vector2 position)
    {
      var boundingBox = pageBorderNode?.GetBoundingBoxOfGeometryNodes(false, true);
      if (boundingBox == null)
      {
        return 'A';
      }
      var rowHeight = 0.005 * 5;
      // Example: a point 0.06 below that reference line gives 0.06 / 0.025 = 2.4, which rounds to
      // 2 and returns 'B'.
      var rowIdx = Convert.ToInt32(((boundingBox.MaxCorner.X2 - LineHeight) - position.X2) / rowHeight);
      // Clamp bounds equal the number of side letters RegenerateBorderTextNodes prints: 7 for A4,
      // 11 for A3 and any other size.
      int maxRows = pageBorderNode.Size == PageBorderSize.A4 ? 7 : 11;
      if (rowIdx < 1)
      {
        rowIdx = 1;
      }
      else if (rowIdx > maxRows)
      {
        rowIdx = maxRows;
      }

      return GetRowChar(rowIdx);
    }

    public static double GetPageBorderHeightFromSettings()
    {
      PageBorderSize pageBorderSize = ApplicationSettings.Instance.GetValue<PageBorderSize>(Helper.PageBorderSizeProperty);
      return GetPageBorderHeight(pageBorderSize);
    }

    /// <summary>
    /// Only A4 and A3 are mapped; any other value throws NotSupportedException, which also aborts
    /// the size-based constructor.
    /// </summary>
    public static double GetPageBorderHeight(PageBorderSize pageBorderSize)
    {
      switch (pageBorderSize)
      {
        case PageBorderSize.A4:
          return 0.21;
        case PageBorderSize.A3:
          return 0.294;

        default:
          throw new NotSupportedException($"Page border size {pageBorderSize} is not supported");
      }
    }

    public static double GetPageBorderWidthFromSettings()
    {
      PageBorderSize pageBorderSize = ApplicationSettings.Instance.GetValue<PageBorderSize>(Helper.PageBorderSizeProperty);
      return GetPageBorderWidth(pageBorderSize);
    }

    /// <summary>
    /// Width and height pairs are landscape for both sizes, so ComputeTextLimits always picks the
    /// longer limits for these.
    /// </summary>
    public static double GetPageBorderWidth(PageBorderSize pageBorderSize)
    {
      switch (pageBorderSize)
      {
        case PageBorderSize.A4:
          return 0.294;
        case PageBorderSize.A3:
          return 0.42;

        default:
          throw new NotSupportedException($"Page border size {pageBorderSize} is not supported");
      }
    }

    /// <summary>
    /// Appends the frame lines to mesh as polylines. The outer rectangle comes first, then the
    /// inner frame, then an optional separator, then six title-block cells laid left to right at
    /// 20%, 20%, 15%, 20%, 15% of the inner width, with the last cell taking the remainder. Every
    /// cell is three LineHeights tall and sits at yAdjust.
    /// </summary>
    public static void CreateBorderGeometry(double width, double height, bool placeHeaderAtTop, PolylineMesh mesh)
    {
      ValidationHelper.ValidateNonNullArgument(mesh, nameof(mesh));
      
      List<Vector2> coords = new List<Vector2>();

      coords.Add(new Vector2(0, 0));
      coords.Add(new Vector2(width, 0));
      coords.Add(new Vector2(width, height));
      coords.Add(new Vector2(0, height));
      // Repeating the first point closes each rectangle, because polylines are open.
      coords.Add(coords[0]);

      mesh.Add(coords);

      coords.Clear();

      // The inner frame leaves 4·LineHeight on the header side (three for the title block plus one
      // for the column numbers) and one LineHeight on the other three sides.
      if (placeHeaderAtTop)
      {
        coords.Add(new Vector2(LineHeight, LineHeight));
        coords.Add(new Vector2(width - LineHeight, LineHeight));
        coords.Add(new Vector2(width - LineHeight, height - (LineHeight * 4)));
        coords.Add(new Vector2(LineHeight, height - (LineHeight * 4)));
        coords.Add(coords[0]);

        mesh.Add(coords);
        coords.Clear();
      }
      else
      {
        coords.Add(new Vector2(LineHeight, LineHeight * 4));
        coords.Add(new Vector2(width - LineHeight, LineHeight * 4));
        coords.Add(new Vector2(width - LineHeight, height - LineHeight));
        coords.Add(new Vector2(LineHeight, height - LineHeight));
        coords.Add(coords[0]);

        mesh.Add(coords);
        coords.Clear();
      }

      double startX = 0;
      double yAdjust = 0;
      double width2 = width - LineHeight * 2;
      if (placeHeaderAtTop)
      {
        // yAdjust moves the whole title block from the bottom strip (0 to 3·LH) to the top strip
        // (height − 3·LH to height).
        yAdjust = height - LineHeight * 3;
      }
      // At the bottom, the outer rectangle already forms the block's lower edge; at the top, this
      // full-width line at yAdjust separates the block from the column-number strip.
      if (placeHeaderAtTop)
      {
        coords.Clear();
        coords.Add(new Vector2(startX, yAdjust));
        coords.Add(new Vector2(startX + width, yAdjust));
        mesh.Add(coords);
        coords.Clear();
      }

      // Supplier
      double groupWidth = width2 * 0.2;
      // The supplier cell is an open three-point polyline (top edge and right edge); its left
      // side, and its bottom when the header is at the bottom, come from the outer rectangle.
      coords.Add(new Vector2(startX, LineHeight * 3 + yAdjust));
      coords.Add(new Vector2(startX + groupWidth, LineHeight * 3 + yAdjust));
      coords.Add(new Vector2(startX + groupWidth, 0 + yAdjust));
      mesh.Add(coords);
      coords.Clear();

      // Dividers at LH and 2·LH split the cell into three rows, whose texts are centred at 0.5,
      // 1.5 and 2.5·LineHeight.
      coords.Add(new Vector2(startX, LineHeight + yAdjust));
      coords.Add(new Vector2(startX + groupWidth, LineHeight + yAdjust));
      mesh.Add(coords);
      coords.Clear();

      coords.Add(new Vector2(startX, LineHeight * 2 + yAdjust));
      coords.Add(new Vector2(startX + groupWidth, LineHeight * 2 + yAdjust));
      mesh.Add(coords);
      coords.Clear();

      startX += groupWidth;

      // Project
      groupWidth = width2 * 0.2;
      coords.Add(new Vector2(startX, 0 + yAdjust));
      coords.Add(new Vector2(startX, LineHeight * 3 + yAdjust));
      coords.Add(new Vector2(startX + groupWidth, LineHeight * 3 + yAdjust));
      coords.Add(new Vector2(startX + groupWidth, 0 + yAdjust));
      coords.Add(coords[0]);
      mesh.Add(coords);
      coords.Clear();

      startX += groupWidth;

      // Supplier logo
      groupWidth = width2 * 0.15;
      coords.Add(new Vector2(startX, 0 + yAdjust));
      coords.Add(new Vector2(startX, LineHeight * 3 + yAdjust));
      coords.Add(new Vector2(startX + groupWidth, LineHeight * 3 + yAdjust));
      coords.Add(new Vector2(startX + groupWidth, 0 + yAdjust));
      coords.Add(coords[0]);
      mesh.Add(coords);
      coords.Clear();

      startX += groupWidth;

      // Customer
      groupWidth = width2 * 0.2;
      coords.Add(new Vector2(startX, 0 + yAdjust));
      coords.Add(new Vector2(startX, LineHeight * 3 + yAdjust));
      coords.Add(new Vector2(startX + groupWidth, LineHeight * 3 + yAdjust));
      coords.Add(new Vector2(startX + groupWidth, 0 + yAdjust));
      coords.Add(coords[0]);
      mesh.Add(coords);
      coords.Clear();

      coords.Add(new Vector2(startX, LineHeight + yAdjust));
      coords.Add(new Vector2(startX + groupWidth, LineHeight + yAdjust));
      mesh.Add(coords);
      coords.Clear();

      coords.Add(new Vector2(startX, LineHeight * 2 + yAdjust));
      coords.Add(new Vector2(startX + groupWidth, LineHeight * 2 + yAdjust));
      mesh.Add(coords);
      coords.Clear();

      startX += groupWidth;

      // Delivery address
      groupWidth = width2 * 0.15;
      coords.Add(new Vector2(startX, 0 + yAdjust));
      coords.Add(new Vector2(startX, LineHeight * 3 + yAdjust));
      coords.Add(new Vector2(startX + groupWidth, LineHeight * 3 + yAdjust));
      coords.Add(new Vector2(startX + groupWidth, 0 + yAdjust));
      coords.Add(coords[0]);
      mesh.Add(coords);
      coords.Clear();

      coords.Add(new Vector2(startX, LineHeight + yAdjust));
      coords.Add(new Vector2(startX + groupWidth, LineHeight + yAdjust));
      mesh.Add(coords);
      coords.Clear();

      coords.Add(new Vector2(startX, LineHeight * 2 + yAdjust));
      coords.Add(new Vector2(startX + groupWidth, LineHeight * 2 + yAdjust));
      mesh.Add(coords);
      coords.Clear();

      startX += groupWidth;

      // Order number, enclosure position and id
      groupWidth = width2 + LineHeight * 2 - startX;
      coords.Add(new Vector2(startX, 0 + yAdjust));
      coords.Add(new Vector2(startX, LineHeight * 3 + yAdjust));
      coords.Add(new Vector2(startX + groupWidth, LineHeight * 3 + yAdjust));
      coords.Add(new Vector2(startX + groupWidth, 0 + yAdjust));
      coords.Add(coords[0]);
      mesh.Add(coords);
      coords.Clear();

      coords.Add(new Vector2(startX, LineHeight + yAdjust));
      coords.Add(new Vector2(startX + groupWidth, LineHeight + yAdjust));
      mesh.Add(coords);
      coords.Clear();

      coords.Add(new Vector2(startX, LineHeight * 2 + yAdjust));
      coords.Add(new Vector2(startX + groupWidth, LineHeight * 2 + yAdjust));
      mesh.Add(coords);
      coords.Clear();

      startX += groupWidth;
    }

    /// <summary>
    /// Converts a 1-based index to a letter by stepping from 'A': 1 → 'A', 3 → 'C'. Zero or
    /// negative indexes also return 'A'.
    /// </summary>
    public static char GetRowChar(int index)
    {
      char ch = 'A';

      for (int i = 0; i < index - 1; i++)
      {
        ch++;
      }

      return ch;
    }

    /// <summary>
    /// Gives the clone its own copies of the three text materials before rebuilding its children
    /// from them. This method does not subscribe the clone to project changes.
    /// </summary>
    protected override object DoClone(object context)
    {
      var clone = base.DoClone(context) as PageBorderNode;
      clone._textMaterial = LorsaRa.Common.Helper.CloneOrDefault(_textMaterial);
      clone._textMaterial2 = LorsaRa.Common.Helper.CloneOrDefault(_textMaterial2);
      clone._textMaterial3 = LorsaRa.Common.Helper.CloneOrDefault(_textMaterial3);
      clone.RegenerateContent();
      return clone;
    }

    /// <summary>
    /// Reacts to this node's own property changes after the base class has processed them. Each
    /// branch refreshes only what the property affects; Position and Parent touch just the
    /// order/enclosure/id cell.
    /// </summary>
    protected override void DoOnPropertyChanged(string propertyName, object newValue = null, object oldValue = null)
    {
      base.DoOnPropertyChanged(propertyName, newValue, oldValue);
      if (propertyName == nameof(PlaceHeaderAtTop))
      {
        RegenerateContent();
      }
      else if (propertyName == nameof(TextColor))
      {
        // Materials are rebuilt from _textColor even for nodes created as report-only, which
        // started with black materials.
        _textMaterial = Core.Helper.CreatePageBorderTextMaterial(_textColor);
        _textMaterial2 = Core.Helper.CreateTextMaterial(10, "Arial", LorsaRa.Common.RelativePositions.MiddleCenter, LorsaRa.Modelling.Materials.FontStyles.Normal, LorsaRa.Modelling.Materials.FontWeights.Normal, Alignment.Center, _textColor);
        _textMaterial3 = Core.Helper.CreatePageBorderSmallTextMaterial(_textColor);
        RegenerateContent();
      }
      else if (propertyName == "Parent")
      {
        // A newly parented border with a Position not above every sibling's is moved to one past
        // the highest. For siblings 1, 2, 3 and own position 2 it becomes 4; a position of 5 is
        // kept. _position is written directly, so no Position change is raised.
        if (Parent != null && Parent.Children != null)
        {
          int maxPosition = 0;
          foreach (var child in Parent.Children)
          {
            var pageBorderNode = child as PageBorderNode;
            if (pageBorderNode != null && pageBorderNode != this && pageBorderNode.Position > maxPosition)
            {
              maxPosition = pageBorderNode.Position;
            }
          }
          if (maxPosition >= Position)
          {
            _position = maxPosition + 1;
          }
        }
        // Passes the previous parent when there is one, so the sibling rebuild and the total count
        // use the old parent's children; otherwise RegenerateProjectIdTextNode falls back to the
        // current Parent.
        RegenerateProjectIdTextNode(GetSwitchgearItem(), true, oldValue as ISceneNode<Vector2>);
      }
      else if (propertyName == nameof(Position))
      {
        RegenerateProjectIdTextNode(GetSwitchgearItem(), false);
      }
      else if (propertyName == nameof(Size))
      {
        _width = GetPageBorderWidth(Size);
        _height = GetPageBorderHeight(Size);
        RegenerateContent();
      }
    }

    /// <summary>
    /// Full rebuild. Change notifications are suppressed while children are cleared and re-added,
    /// and a single reset is raised at the end. Since Clear runs first, each tag-based remove below
    /// finds nothing and every group is freshly added.
    /// </summary>
    private void RegenerateContent()
    {
      using (Children.SuppressChangeNotifications())
      {
        Children.Clear();
        PolylineMesh mesh;
        if (_project != null)
        {
          // With a project the mesh comes from Project.GetPageBorderMesh; otherwise it is built
          // locally by CreateBorderGeometry into a new empty mesh.
          mesh = _project.GetPageBorderMesh(_width, _height, _placeHeaderAtTop);
        }
        else
        {
          mesh = new PolylineMesh(new List<Vector2>(32), new List<IndexPolyline>(17));
          CreateBorderGeometry(_width, _height, _placeHeaderAtTop, mesh);
        }

        var switchgearItem = GetSwitchgearItem();
        RegenerateBorderTextNodes();

        RegenerateSupplierTextNodes();

        RegenerateCustomerTextNodes();

        RegenerateProjectTextNodes(switchgearItem);

        RegenerateDeliveryAddressTextNodes();

        RegenerateSupplierLogoNode();

        RegenerateProjectIdTextNode(switchgearItem, false);

        // The mesh node is added after all text and logo nodes.
        Children.Add(mesh.Node2D());
      }
      Children.OnItemsReset();
    }

    /// <summary>
    /// Prints column numbers every 0.024 in the column-number strips above and below the inner
    /// frame, and row letters every 0.024 downward along both sides. These spacings are the ones
    /// ColumnIndex and RowIndex convert back. The labels have no tag.
    /// </summary>
    private void RegenerateBorderTextNodes()
    {
      var xOffset = 0.024;

      // Top and bottom header
      double xPos = xOffset;
      int idx = 1;
      var width = _width - LineHeight * 2;
      var height = _height - LineHeight * 5;
      var yFieldTop = height + (LineHeight * 4.5);
      var yFieldBottom = LineHeight * 3.5;

      // With the header at the top, the numbers move to 3.5·LH below the top edge (inside the 4th
      // strip) and to 0.5·LH above the bottom edge.
      if(_placeHeaderAtTop)
      {
        yFieldTop = _height - (LineHeight * 3.5);
        yFieldBottom = LineHeight * 0.5;
      }
      while (xPos < width)
      {
        AddTextNode(idx.ToString(), _textMaterial2, new Vector2(xPos, yFieldTop), null);
        AddTextNode(idx.ToString(), _textMaterial2, new Vector2(xPos, yFieldBottom), null);

        idx++;
        xPos += xOffset;
      }

      // Side headers
      xOffset = -0.024;
      xPos = LineHeight / 2;
      // The first letter sits one step (0.024) below the column-number strip: at _height − 0.5·LH
      // − 0.024 with the header at the bottom, and at _height − 3.5·LH − 0.024 with it at the top.
      double yPos = height + (LineHeight * 4.5) + xOffset;
      if(_placeHeaderAtTop)
      {
        yPos = _height - ((LineHeight * 3.5) - xOffset);
      }
      var fromY = LineHeight * 4;
      char ch = 'A';

      while (yPos > fromY)
      {
        AddTextNode(ch.ToString(), _textMaterial2, new Vector2(xPos, yPos), null);
        // The right-hand letters are placed at width + 1.5·LH, which is half a LineHeight in from
        // the right outer edge, matching LH/2 on the left.
        AddTextNode(ch.ToString(), _textMaterial2, new Vector2(width + (LineHeight * 1.5), yPos), null);

        ch++;
        yPos += xOffset;
      }
    }

    /// <summary>
    /// Fills the supplier cell's top two rows with the company name and the contact's given name,
    /// left-aligned a quarter LineHeight from the edge. A missing or non-Company supplier yields
    /// null texts, which AddTextNode skips.
    /// </summary>
    private void RegenerateSupplierTextNodes()
    {
      // Remove old texts
      Children.Remove(n => object.Equals(n.Tag, SupplierTextNodeTag));

      var borderLineHeight = LineHeight;
      var lineHeight = LineHeight;
      var supplier = _project.Supplier as Company;
      var textXOffset = borderLineHeight / 4;
      var textYOffset = lineHeight * 2.5;
      EnsureYOffset(ref textYOffset);
      AddTextNode(supplier?.Name?.Current, _longTextLimit, _textMaterial, new Vector2(textXOffset, textYOffset), SupplierTextNodeTag);

      textYOffset = lineHeight * 1.5;
      EnsureYOffset(ref textYOffset);
      AddTextNode(supplier?.ContactPerson?.GivenName, _longTextLimit, _textMaterial, new Vector2(textXOffset, textYOffset), SupplierTextNodeTag);
    }

    /// <summary>
    /// Fills the customer cell at 55% of the inner width. When the customer is missing or not a
    /// Company, the old texts are still removed and the cell stays empty.
    /// </summary>
    private void RegenerateCustomerTextNodes()
    {
      // Remove old texts
      Children.Remove(n => object.Equals(n.Tag, InvestorTextNodeTag));

      var customer = (_project.Customer as Company);
      if (customer.IsNull())
      {
        return;
      }

      var width = _width - LineHeight * 2;
      var lineHeight = LineHeight;
      var textXOffset = width * 0.55 + (LineHeight / 4);
      var textYOffset = lineHeight * 2.5;
      EnsureYOffset(ref textYOffset);
      AddTextNode(customer.Name.CurrentOrDefault(), _longTextLimit, _textMaterial, new Vector2(textXOffset, textYOffset), InvestorTextNodeTag);

      textYOffset = lineHeight * 1.5;
      EnsureYOffset(ref textYOffset);
      AddTextNode(customer.ContactPerson?.GivenName, _longTextLimit, _textMaterial, new Vector2(textXOffset, textYOffset), InvestorTextNodeTag);
    }

    /// <summary>
    /// Fills the project cell with name, description and, when a switchgear item is known, its
    /// cabinet's production date. The whole cell stays empty while the project's supplier is not a
    /// Company.
    /// </summary>
    private void RegenerateProjectTextNodes(SwitchgearItem switchgearItem)
    {
      // Remove old texts
      Children.Remove(n => object.Equals(n.Tag, ProjectTextNodeTag));

      if ((_project.Supplier as Company).IsNull())
      {
        return;
      }

      var width = _width - LineHeight * 2;
      var lineHeight = LineHeight;
      var textXOffset = width * 0.2 + (LineHeight / 4);
      var textYOffset = lineHeight * 2.5;
      EnsureYOffset(ref textYOffset);
      AddTextNode(_project.Name.CurrentOrDefault(), _longTextLimit, _textMaterial, new Vector2(textXOffset, textYOffset), ProjectTextNodeTag);

      textYOffset = lineHeight * 1.5;
      EnsureYOffset(ref textYOffset);
      AddTextNode(_project.Description.CurrentOrDefault(), _longTextLimit, _textMaterial, new Vector2(textXOffset, textYOffset), ProjectTextNodeTag);

      if(switchgearItem != null)
      {
        var productionDateStr = String.Empty;
        if (switchgearItem.Cabinet.Contains(Helper.ProductionDateProperty))
        {
          // ToShortDateString formats with the current culture. Without the property the string
          // stays empty and AddTextNode adds nothing for that row.
          productionDateStr = switchgearItem.Cabinet.Value<DateTime>(Helper.ProductionDateProperty).ToShortDateString();
        }
        textYOffset = lineHeight * 0.5;
        EnsureYOffset(ref textYOffset);
        
        AddTextNode(productionDateStr, _longTextLimit, _textMaterial, new Vector2(textXOffset, textYOffset), ProjectTextNodeTag);
      }
    }

    /// <summary>
    /// Maintains the right-hand cell: the id in the bottom row, the order number in the top row and
    /// "position/total" in the middle row. Unlike the other groups, these nodes are updated in
    /// place when they already exist rather than removed and re-added.
    /// </summary>
    private void RegenerateProjectIdTextNode(SwitchgearItem switchgearItem, bool regenerateAllPageNodes, ISceneNode<Vector2> parent = null)
    {
      var idStr = String.Empty;

      if (switchgearItem != null)
      {
        idStr = switchgearItem.Id;
      }

      var width = _width - LineHeight * 2;
      var textXOffset = width * 0.9 + (LineHeight / 4);
      var textYOffset = LineHeight * 0.5;
      EnsureYOffset(ref textYOffset);
      // The id node is updated in place if one exists; a fresh node uses the small material.
      var projectIdTextNode = Children.FirstOrDefault(n => object.Equals(n.Tag, ProjectIdTextNodeTag)) as TextNode;
      if(projectIdTextNode.IsNull())
      {
        AddTextNode(idStr, _textMaterial3, new Vector2(textXOffset, textYOffset), ProjectIdTextNodeTag);
      }
      else
      {
        projectIdTextNode.Value = idStr;
      }

      textXOffset = width * 0.9 + (LineHeight / 4);
      textYOffset = LineHeight * 2.5;
      EnsureYOffset(ref textYOffset);
      if (switchgearItem != null)
      {
        var orderNum = switchgearItem.Cabinet.Value<String>(Helper.OrderNumberProperty);
        if (!String.IsNullOrEmpty(orderNum))
        {
          // Order numbers up to 16 characters are shown at the normal size. Numbers of 17 to 64
          // characters are shrunk to fit one eighth of the page width. Longer ones fall through
          // every branch, so an existing order-number node is left unchanged.
          if(orderNum.Length <= 16)
          {
            UpdateTextNode(orderNum, int.MaxValue, _textMaterial, new Vector2(textXOffset, textYOffset), OrderNumberTextNodeTag);
          }
          else if(orderNum.Length <= 64)
          {
            var fontSize = _textMaterial.Size;
            var maxWidth = this.Width / 8d;
            var textSize = TextNode<Vector2>.TextMeasurement.Measure(orderNum, _textMaterial.Family, fontSize, LorsaRa.Modelling.Materials.FontWeights.Normal, LorsaRa.Modelling.Materials.FontStyles.Normal);
            if (textSize.Width > maxWidth)
            {
              // First a proportional shrink with a 5% margin, then 10% steps until the measure
              // fits. For a width of 0.05 against a limit of 0.294/8 = 0.03675, the size becomes
              // about 0.735·0.95 ≈ 0.70 of the original.
              fontSize = fontSize * (maxWidth / textSize.Width) * 0.95;
              textSize = TextNode<Vector2>.TextMeasurement.Measure(orderNum, _textMaterial.Family, fontSize, LorsaRa.Modelling.Materials.FontWeights.Normal, LorsaRa.Modelling.Materials.FontStyles.Normal);
              while (textSize.Width > maxWidth)
              {
                fontSize = fontSize * 0.9;
                textSize = TextNode<Vector2>.TextMeasurement.Measure(orderNum, _textMaterial.Family, fontSize, LorsaRa.Modelling.Materials.FontWeights.Normal, LorsaRa.Modelling.Materials.FontStyles.Normal);
              }
            }
            var textMaterial = _textMaterial.CloneWithChange(fontSize, _textMaterial.Color);
            UpdateTextNode(orderNum, int.MaxValue, textMaterial, new Vector2(textXOffset, textYOffset), OrderNumberTextNodeTag);
          }
        }
        else
        {
          // UpdateTextNode returns early on empty text without touching an existing node, so a
          // cleared order number must be removed explicitly here.
          Children.Remove(n => object.Equals(n.Tag, OrderNumberTextNodeTag));
        }
      }
      else
      {
        Children.Remove(n => object.Equals(n.Tag, OrderNumberTextNodeTag));
      }
      textYOffset = LineHeight * 1.5;
      EnsureYOffset(ref textYOffset);
      if (parent == null)
      {
        parent = Parent;
      }
      var xEnclosureTotal = 0;
      if (parent != null && parent.Children != null)
      {
        var allPageBorders = parent.Children.OfType<PageBorderNode>();
        // Siblings are refreshed with this node's switchgear item and with regenerateAllPageNodes
        // false, so the refresh does not recurse.
        if (regenerateAllPageNodes)
        {
          foreach (var node in allPageBorders)
          {
            if (node != this)
            {
              node.RegenerateProjectIdTextNode(switchgearItem, false);
            }
          }
        }
        // The total counts every PageBorderNode among the chosen parent's children, including this
        // one when that parent is its own. With Position 2 and three borders the text reads "2/3";
        // without a parent it is just "2".
        xEnclosureTotal = allPageBorders.Count();
      }
      if (xEnclosureTotal <= 0)
      {
        UpdateTextNode(Position.ToString(), 16, _textMaterial, new Vector2(textXOffset, textYOffset), EnclosureTextNodeTag);
      }
      else
      {
        UpdateTextNode(Position.ToString() + "/" + xEnclosureTotal.ToString(), 16, _textMaterial, new Vector2(textXOffset, textYOffset), EnclosureTextNodeTag);
      }
    }

    /// <summary>
    /// Fills the delivery cell at 75% of the inner width: the first two lines of the address's
    /// ToString, split on '\n', in the upper rows, and the contact's given name in the bottom row.
    /// All three are cut to _shortTextLimit.
    /// </summary>
    private void RegenerateDeliveryAddressTextNodes()
    {
      // Remove old texts
      Children.Remove(n => object.Equals(n.Tag, DeliveryAdressTextNodeTag));

      var width = _width - LineHeight * 2;
      var lineHeight = LineHeight;
      var deliveryAdress = _project.Value<Address>(Helper.DeliveryAddressProperty);
      var deliveryAddressContactPerson = _project.Value<Person>(Helper.DeliveryAddressContactPersonProperty);
      var textXOffset = width * 0.75 + (LineHeight / 4);
      var textYOffset = 0.0;
      var textMaterial = LorsaRa.Common.Helper.CloneOrDefault(_textMaterial);

      // A null address becomes a single empty line, which AddTextNode skips; lines beyond the
      // second are dropped.
      var lines = (deliveryAdress != null ? deliveryAdress.ToString() : String.Empty).Split('\n');
      for (int lineIdx = 0; lineIdx < 2; lineIdx++)
      {
        if (lines.Length > lineIdx)
        {
          textYOffset = lineHeight * (2.5 - lineIdx);
          EnsureYOffset(ref textYOffset);

          AddTextNode(lines[lineIdx], _shortTextLimit, textMaterial, new Vector2(textXOffset, textYOffset), DeliveryAdressTextNodeTag);
        }
      }

      textYOffset = lineHeight * 0.5;
      EnsureYOffset(ref textYOffset);
      AddTextNode(deliveryAddressContactPerson?.GivenName, _shortTextLimit, _textMaterial, new Vector2(textXOffset, textYOffset), DeliveryAdressTextNodeTag);
    }

    /// <summary>
    /// Replaces the logo with a textured rectangle that is centred in the logo cell and scaled to
    /// keep the image's aspect ratio. Without a logo, or with zero width or height, the cell stays
    /// empty.
    /// </summary>
    private void RegenerateSupplierLogoNode()
    {
      Children.Remove(n => object.Equals(n.Tag, SupplierLogoNodeTag));

      var logo = _project.Supplier?.DP.GetValue(Helper.LogoProperty, true) as ImageData;

      if(logo is null || logo.Width == 0 || logo.Height == 0)
      {
        return;
      }
      var width = _width - LineHeight * 2;
      var lineHeight = LineHeight;
      var textXOffset = width * 0.4;
      var textYOffset = 0.0;
      EnsureYOffset(ref textYOffset);

      var logoSize = new Size2(width * 0.15, lineHeight * 3);
      textXOffset += logoSize.Width / 2;
      textYOffset += logoSize.Height / 2;

      double logoRatio= logo.Width / (double)logo.Height;
      double nodeRatio = logoSize.Width / logoSize.Height;
      // Fits the image inside the cell. On A4 the cell is 0.0426 × 0.015 (ratio 2.84); a 200×100
      // logo (ratio 2) is height-limited, giving 0.03 × 0.015.
      if(logoRatio > nodeRatio)
      {
        logoSize.Height = logoSize.Width / logoRatio;
      }
      else
      {
        logoSize.Width = logoSize.Height * logoRatio;
      }
      var material = new SurfaceMaterial<Vector2>(new ImageSourceBrush(logo, 1, true), Core.Helper.MeshParameters2DWithTextureCoordinates);
      var logoTextNode = new Rectangle(logoSize, OriginLocation.Center).Node2D(material);
      logoTextNode.Tag = SupplierLogoNodeTag;
      logoTextNode.Transform(MatrixD2.Translation(textXOffset, textYOffset));
      Children.Add(logoTextNode);
    }

    /// <summary>
    /// Subscribes through weak event managers, so the project does not keep this node alive. Dotted
    /// names are passed as-is and reach ReceiveWeakEvent only if the project raises PropertyChanged
    /// with exactly those names.
    /// </summary>
    private void RegisterProjectChanges()
    {
      System.ComponentModel.PropertyChangedEventManager.AddListener(_project, this, "Supplier");
      System.ComponentModel.PropertyChangedEventManager.AddListener(_project, this, "Supplier.Name");
      System.ComponentModel.PropertyChangedEventManager.AddListener(_project, this, "Supplier.ContactPerson");
      System.ComponentModel.PropertyChangedEventManager.AddListener(_project, this, "Supplier.ContactPerson.GivenName");
      System.ComponentModel.PropertyChangedEventManager.AddListener(_project, this, "Supplier.Logo");

      System.ComponentModel.PropertyChangedEventManager.AddListener(_project, this, "Customer");
      System.ComponentModel.PropertyChangedEventManager.AddListener(_project, this, "Customer.Name");
      System.ComponentModel.PropertyChangedEventManager.AddListener(_project, this, "Customer.ContactPerson");
      System.ComponentModel.PropertyChangedEventManager.AddListener(_project, this, "Customer.ContactPerson.GivenName");

      System.ComponentModel.PropertyChangedEventManager.AddListener(_project, this, "Name");
      System.ComponentModel.PropertyChangedEventManager.AddListener(_project, this, "Description");
      System.ComponentModel.PropertyChangedEventManager.AddListener(_project, this, "Date");
      RegisterCurrentSwitchgearItemChanges();

      System.ComponentModel.PropertyChangedEventManager.AddListener(_project, this, "DeliveryAddress.City");
      System.ComponentModel.PropertyChangedEventManager.AddListener(_project, this, "DeliveryAddress.Street");
      System.ComponentModel.PropertyChangedEventManager.AddListener(_project, this, "DeliveryAddress.ZipCode");
      System.ComponentModel.PropertyChangedEventManager.AddListener(_project, this, "DeliveryAddressContactPerson.GivenName");
      // With no enclosure items there is no item to follow yet; the "Current" listener lets
      // ReceiveWeakEvent subscribe to the first item once it appears.
      if(_project.EnclosureItems.Count == 0)
      {
        System.ComponentModel.PropertyChangedEventManager.AddListener(_project.EnclosureItems, this, "Current");
      }
    }

    /// <summary>
    /// Subscribes to the switchgear item that this node belongs to: its Id, its cabinet's
    /// OrderNumber and ProductionDate, and, when the Cabinets list raises collection changes, that
    /// list too. Does nothing when no item is found.
    /// </summary>
    private void RegisterCurrentSwitchgearItemChanges()
    {
      var item = GetSwitchgearItem();
      if (item == null)
      {
        return;
      }
     
      System.ComponentModel.PropertyChangedEventManager.AddListener(item, this, "Id");
      System.ComponentModel.PropertyChangedEventManager.AddListener(item.Cabinet, this, "OrderNumber");
      System.ComponentModel.PropertyChangedEventManager.AddListener(item.Cabinet, this, "ProductionDate");
      if(item.Cabinets is System.Collections.Specialized.INotifyCollectionChanged)
      {
        System.Collections.Specialized.CollectionChangedEventManager.AddListener(item.Cabinets as System.Collections.Specialized.INotifyCollectionChanged, this);
      }
    }

    /// <summary>
    /// Update-or-create for a tagged text: empty values are ignored, values are cut to maxLength,
    /// and an existing node gets new text, material and an absolute translation.
    /// </summary>
    private void UpdateTextNode(String value, int maxLength, TextMaterial<Vector2> textMaterial, Vector2 offset, object tag)
    {
      if (String.IsNullOrEmpty(value))
      {
        return;
      }

      if (value.Length > maxLength)
      {
        value = value.Substring(0, maxLength);
      }
      // The == here compares object references. It finds the node because every caller passes the
      // same string constant that was stored as the tag.
      var textNode = Children.OfType<TextNode<Vector2>>().FirstOrDefault(n => n.Tag == tag);
      if (textNode == null)
      {
        textNode = new TextNode(value, textMaterial);
        textNode.Tag = tag;
        textNode.Transform(MatrixD2.Translation(offset));
        Children.Add(textNode);
        return;
      }
      textNode.Value = value;
      textNode.Material = textMaterial;
      textNode.Transformation = MatrixD2.Translation(offset);
    }

    /// <summary>
    /// Always appends a new node; callers remove the previous ones by tag first. Null or empty
    /// values add nothing.
    /// </summary>
    private void AddTextNode(String value, int maxLength, TextMaterial<Vector2> textMaterial, Vector2 offset, object tag)
    {
      if (String.IsNullOrEmpty(value))
      {
        return;
      }

      if (value.Length > maxLength)
      {
        value = value.Substring(0, maxLength);
      }
      var textNode = new TextNode(value, textMaterial);
      textNode.Tag = tag;
      textNode.Transform(MatrixD2.Translation(offset));
      Children.Add(textNode);
    }

    /// <summary>
    /// Overload without truncation, used for grid labels and the id text.
    /// </summary>
    private void AddTextNode(String value, TextMaterial<Vector2> textMaterial, Vector2 offset, object tag)
    {
      if (String.IsNullOrEmpty(value))
      {
        return;
      }
     
      var textNode = new TextNode(value, textMaterial);
      textNode.Tag = tag;
      textNode.Transform(MatrixD2.Translation(offset));
      Children.Add(textNode);
    }

    /// <summary>
    /// Picks the enclosure item whose Scheme or ThreePoleScheme is the root of this node's scene
    /// tree. When none matches it falls back to the collection's Current item.
    /// </summary>
    private SwitchgearItem GetSwitchgearItem()
    {
      var root = LorsaRa.Common.Helper.Root<ISceneNode<Vector2>>(this);
      for (int i = 0; i < _project.EnclosureItems.Count; i++)
      {
        var item = _project.EnclosureItems[i];
        if(item.Scheme == root || item.ThreePoleScheme == root)
        {
          return item;
        }
      }
      return _project.EnclosureItems.Current;
    }

    /// <summary>
    /// Title-block rows are computed relative to the bottom strip. With the header at the top they
    /// are lifted by _height − 3·LH; for A4, row 2.5·LH (0.0125) becomes 0.0125 + 0.21 − 0.015 =
    /// 0.2075.
    /// </summary>
    private void EnsureYOffset(ref double yOffset)
    {
      if(_placeHeaderAtTop)
      {
        yOffset = yOffset + (_height - LineHeight * 3);
      }
    }

    /// <summary>
    /// Landscape pages get 30/24 characters, while square or portrait pages get 20/16. Both A4 and
    /// A3 dimensions are landscape.
    /// </summary>
    private void ComputeTextLimits()
    {
      if(_width > _height)
      {
        _longTextLimit = 30;
        _shortTextLimit = 24;
      }
      else
      {
        _longTextLimit = 20;
        _shortTextLimit = 16;
      }
    }
  }
}
