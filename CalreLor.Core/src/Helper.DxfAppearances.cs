/*
 * Turns CAD symbol files into 2D scene-node appearances on products and keeps those appearances in
 * step with their source files. ConvertAppearance takes an ImageAppearance whose URI names a DWG
 * file, derives the matching DXF path, downloads what is stale or missing (blocking, or in the
 * background with a callback), and then swaps the image appearance for scene-node appearances.
 * Those appearances come from CreateAppearancesFromDxfFile, which parses the DXF into 3D nodes,
 * flattens them to 2D, optionally splits them into left-to-right groups, and stamps each group
 * with the source checksum and the product tag. ReloadAppearanceNodeContent later rebuilds such an
 * appearance in place from the same file. It then rewrites the text nodes tagged for position and
 * electric description.
 */
using LorsaRa.Common;
using LorsaRa.Common.Actions;
using LorsaRa.Common.Colors;
using LorsaRa.Common.Collections;
using LorsaRa.Common.Events;
using LorsaRa.Data;
using LorsaRa.Math.LinearAlgebra;
using LorsaRa.Math.LinearAlgebra.Geometry;
using LorsaRa.Math.LinearAlgebra.Geometry.D2;
using LorsaRa.Modelling;
using LorsaRa.Modelling.Scene;
using LorsaRa.Modelling.Scene.Nodes;
using LorsaRa.Modelling.Scene.Nodes.D2;
using LorsaRa.Products;
using CalreLor.Core.Project;
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace CalreLor.Core
{
  public static partial class Helper
  {
    /// <summary>
    /// Rebuilds an existing appearance from its DXF source while keeping the same appearance and
    /// node objects. It does nothing when the product has no SceneNodeAppearance holding this exact
    /// node, or when neither the appearance nor its node has a name.
    /// </summary>
    public static void ReloadAppearanceNodeContent(this Product product, ISceneNode<Vector2> sceneNode, IColor color)
    {
      ValidationHelper.ValidateNonNullArgument(product, "product");
      ValidationHelper.ValidateNonNullArgument(sceneNode, "sceneNode");

      // Nodes are matched by reference, and only the first matching appearance is rebuilt.
      SceneNodeAppearance<Vector2> appearance = product.Appearances.OfType<SceneNodeAppearance<Vector2>>().FirstOrDefault(a => a.SceneNode == sceneNode);

      if(appearance == null)
      {
        return;
      }
    
      // The appearance name is the relative DXF path that CreateAppearances stored, so it is
      // reused both to resolve the file and as the name of the rebuilt appearances.
      string text = appearance.Name?.Invariant ?? appearance.SceneNode.Name;

      if (string.IsNullOrEmpty(text))
      {
        return;
      }

      string fullPath = text;

      // A name that already starts with the data directory is treated as absolute; anything else
      // is resolved through the file provider.
      if (!fullPath.StartsWith(DeploymentManager.Instance.DataDirectory))
      {
        fullPath = FileProvider.Instance.GetFullPath(text);
      }

      // This is the checksum that CreateAppearanceNodesFromDxfFile stamped on the node, so it
      // records which file version the current content came from.
      string checkSum = appearance.SceneNode?.Value<string>(SourceFileCheckSumProperty);

      // The suppression scope covers both the child swap and the text updates that follow it.
      using (product.Appearances.SuppressChangeNotifications())
      {
        //Get dwg path of the dxf file and download
        string dwgPath = FileProvider.ReplaceDxfDwg(text);

        //Sync new file version
        if (FileProvider.Instance.NeedsToDownloadFile(dwgPath, checkSum))
        {
          // The DXF is fetched synchronously because it is parsed a few lines below, while the DWG
          // is only queued with no callback.
          FileProvider.Instance.DownloadFile(text);
          FileProvider.Instance.DownloadFileAsync(dwgPath, null);

          // The catalog product's "cadsymbol" image appearance carries the current checksum. It
          // replaces the node's old one, so the rebuilt groups are stamped with the version just
          // downloaded.
          Product dxfProduct = DataSource.Instance.FindProduct(Helper.GetCatalogNumberOrName(product));

          if (dxfProduct != null)
          {
            ImageAppearance dxfOriginalAppearance = dxfProduct.Appearances.OfType<ImageAppearance>()?.FirstOrDefault(a => "cadsymbol".Equals(a.Tag));

            var uriWithCheck = dxfOriginalAppearance?.Uri as UriWithCheckSum;
            if (uriWithCheck != null)
            {
              checkSum = uriWithCheck.CheckSum;
            }
          }
        }

        // The product is passed as the node tag and the original appearance tag is reused, so the
        // multiline/singleline split decision is the same as when the appearance was first
        // created.
        SceneNodeAppearance<Vector2>[] newAppearances = CreateAppearancesFromDxfFile(fullPath, text, checkSum, product, appearance.Tag as string, color).OfType<SceneNodeAppearance<Vector2>>().ToArray();
      
        //Find corresponding node in CreateAppearancesFromDxfFile result:


        SceneNodeAppearance<Vector2> changedAppearance = null;

        // A single result is taken whatever its name; with several groups, the one whose node name
        // equals the original node's name is used.
        if(newAppearances.Length == 1)
        {
          changedAppearance = newAppearances[0];
        }
        else
        {
          changedAppearance = newAppearances.FirstOrDefault((SceneNodeAppearance<Vector2> a) => a.SceneNode.Name == sceneNode.Name);
        }

        //node must exists allways, but in case if not.
        if(changedAppearance != null)
        {
          //Do replace for appearance object in product.
          ReplaceSceneNodeContent(changedAppearance, appearance);

          //Update parameters.
          UpdateProductPositionAppearance(product);
          // The replaced children include fresh text nodes from the file, so the position and
          // description texts must be written again.
          UpdateElectricDescriptionAppearance(product);
        }
      }
    }

    /// <summary>
    /// Transfer childs and their settings from source to target appearance.
    /// </summary>
    /// <param name="source"></param>
    /// <param name="target"></param>
    private static void ReplaceSceneNodeContent(SceneNodeAppearance<Vector2> source, SceneNodeAppearance<Vector2> target)
    {
      // Only children move; the target node keeps its own name, tag and checksum value, so the
      // target's stamped checksum is not refreshed here.
      var sourceNode = source.SceneNode;
      var targetNode = target.SceneNode;

      //Remove all childs
      for (int i = targetNode.Children.Count - 1; i >= 0; i--)
      {
        // Removing from the last index down avoids shifting the indices still to be visited.
        targetNode.Children.RemoveAt(i);
      }

      //Transfer source childs to target, and link them.
      for (int i = sourceNode.Children.Count - 1; i >= 0; i--)
      {
        targetNode.Children.Add(sourceNode.Children[i]);
      }
    }


    /// <summary>
    /// Joins the position prefix property and the current-culture position with one space, for
    /// example prefix "P" and position "12" give "P 12". Without a position the result is the
    /// prefix alone, which can be null; without a prefix it is the position alone.
    /// </summary>
    public static string GetPositionText(this Product product)
    {
      string text = product.Value<string>(PositionPrefixProperty);
      IMultiCulture<string> value = Position(product);
      if (value != null)
      {
        if (string.IsNullOrEmpty(text))
        {
          text = value.Current;
        }
        else
        {
          text = text + " " + value.Current;
        }
      }
      return text;
    }

    public static void UpdateProductPositionAppearance(this Product product)
    {
      string positionText = Helper.GetPositionText(product);
      // Writes the text into every TextNode tagged SymbolTag in all of the product's scene-node
      // appearances.
      UpdateProductAppearance(product, SymbolTag, positionText);
    }

    public static void UpdateElectricDescriptionAppearance(Product product)
    {
      string value = product.Value<string>(ElectricDescriptionProperty);
      // Same as above for nodes tagged DescriptionTag, using the product's electric description
      // value.
      UpdateProductAppearance(product, DescriptionTag, value);
    }

    /// <summary>
    /// Converts one image appearance into scene-node appearances, downloading first when needed.
    /// When the files are missing and downloads are not allowed, the image appearance is left in
    /// place.
    /// </summary>
    public static void ConvertAppearance(CalreLor.Core.Project.Project project, Transaction transaction, Product product, ImageAppearance appearance, bool canDownloadFiles, bool canDownloadAsync, IColor color)
    {
      ValidationHelper.ValidateNonNullArgument(project, "project");
      ValidationHelper.ValidateNonNullArgument(product, "product");
      ValidationHelper.ValidateNonNullArgument(appearance, "appearance");
      // originalString is the URI of the image appearance as given, and text is the DXF path
      // derived from it by ReplaceDwgDxf.
      string checkSum = (appearance.Uri as UriWithCheckSum)?.CheckSum;
      string originalString = appearance.Uri.Value.OriginalString;
      string text = FileProvider.ReplaceDwgDxf(originalString);
      string fullPath = FileProvider.Instance.GetFullPath(text);
      if (text == null)
      {
        return;
      }
      // A download is needed when the checksum says the file is outdated or when the DXF is not on
      // disk.
      if (FileProvider.Instance.NeedsToDownloadFile(originalString, checkSum) || !File.Exists(fullPath))
      {
        if (canDownloadFiles)
        {
          // Both flags must be true; the non-short-circuit & still gives a plain logical AND for
          // bools.
          if (AppInitialization<CalreLorInitialization>.Instance.CanDownloadFilesAsync & canDownloadAsync)
          {
            FileProvider.Instance.DownloadFileAsync(originalString, null);
            // The conversion is deferred to the callback that runs when the DXF download
            // completes; until then the product keeps its image appearance.
            FileProvider.Instance.DownloadFileAsync(text, new AppearanceConverter(project, product, appearance, transaction, color).Convert);
            return;
          }
          else
          {
            FileProvider.Instance.DownloadFile(originalString);
            FileProvider.Instance.DownloadFile(text);
          }
        }
        else if (!File.Exists(fullPath))
        {
          return;
        }
      }
      ConvertAppearanceFromDxfFile(product, appearance, checkSum, text, fullPath, color);
    }

    /// <summary>
    /// New appearances are added before the old image appearance is removed. An empty result,
    /// including one returned after a logged parse failure, leaves the image appearance untouched.
    /// Only the electric description texts are refreshed here.
    /// </summary>
    private static void ConvertAppearanceFromDxfFile(Product product, ImageAppearance appearance, string checkSum, string relativeDxfPath, string absoluteDxfPath, IColor color)
    {
      List<IAppearance> list = Helper.CreateAppearancesFromDxfFile(absoluteDxfPath, relativeDxfPath, checkSum, product, appearance.Tag as string, color);
      if (list.Count == 0)
      {
        return;
      }
      LorsaRa.Common.Collections.Helper.Add(product.Appearances, list);
      product.Appearances.Remove(appearance);
      Helper.UpdateElectricDescriptionAppearance(product);
    }

    public static List<IAppearance> CreateAppearancesFromDxfFile(string fileName, string appearanceName, string checkSum, object nodeTag, string appearanceTag, IColor color)
    {
      // Parses and groups the nodes, then wraps each node in its own appearance.
      return Helper.CreateAppearances(Helper.CreateAppearanceNodesFromDxfFile(fileName, checkSum, nodeTag, appearanceTag, color), appearanceName, appearanceTag);
    }

    /// <summary>
    /// Every appearance gets the same invariant name and tag, which ReloadAppearanceNodeContent
    /// later reads back as the file path.
    /// </summary>
    public static List<IAppearance> CreateAppearances(ISceneNode<Vector2>[] nodes, string appearanceName, string appearanceTag)
    {
      ValidationHelper.ValidateNonNullArgument(nodes, "nodes");
      List<IAppearance> list = new List<IAppearance>(nodes.Length);
      foreach (ISceneNode<Vector2> node in nodes)
      {
        list.Add(new SceneNodeAppearance<Vector2>(node, new InvariantValue<string>(appearanceName), appearanceTag));
      }
      return list;
    }

    public static ISceneNode<Vector3>[] ParseDxfContent(string fileName)
    {
      ValidationHelper.ValidateNonNullOrEmptyArgument(fileName, "fileName");
      // The factor passed to the reader is MeterToWPFPoint, so a text keeps its drawn height.
      var result = LorsaRa.Modelling.IO.Dxf.Read(new LorsaRa.Modelling.IO.Dxf.InputData(fileName, CalreLor.Core.Helper.MeshParameters3D, 0.001, LorsaRa.Common.Helper.MeterToWPFPoint, true, false, true, false, true));

      if (result == null)
      {
        // A null reader result becomes an empty array, so callers can iterate without a null
        // check.
        return Array.Empty<ISceneNode<Vector3>>();
      }

      return result.SceneNodes.ToArray();
    }

    /// <summary>
    /// Any exception is logged and the nodes collected so far are returned, which can be an empty
    /// or partial array.
    /// </summary>
    public static ISceneNode<Vector2>[] CreateAppearanceNodesFromDxfFile(string fileName, string checkSum, object nodeTag, string appearanceTag, IColor color)
    {
      ValidationHelper.ValidateNonNullOrEmptyArgument(fileName, "fileName");
      List<ISceneNode<Vector2>> list = new List<ISceneNode<Vector2>>();
      try
      {
        ISceneNode<Vector3>[] sceneNodes = Helper.ParseDxfContent(fileName);
        // && binds tighter than ||, so the test reads as (tag "multiline" and the tag object is
        // not a cabinet product) or tag "singleline". A singleline symbol is split even for a
        // cabinet; a multiline cabinet symbol stays as one group.
        if ((!(nodeTag is Product) || !Helper.IsCabinet(nodeTag as Product)) && string.Equals(appearanceTag, "multiline") || string.Equals(appearanceTag, "singleline"))
        {
          List<GroupNode> groupNodes = new List<GroupNode>(sceneNodes.Length);
          List<ISceneNode<Vector2>> looseNodes = new List<ISceneNode<Vector2>>(sceneNodes.Length);
          for (int i = 0; i < sceneNodes.Length; i++)
          {
            ISceneNode<Vector3> sceneNode = sceneNodes[i];
            // Disabled nodes are dropped on this path only; the Create2DGroupNode path converts
            // them too.
            if (sceneNode.IsEnabled)
            {
              ISceneNode<Vector2> node2D = CalreLor.Core.Helper.ConvertTo2D(sceneNode, color);
              if (!node2D.IsNull())
              {
                // Each converted group becomes its own appearance, and all non-group nodes are
                // gathered into one extra group.
                if (node2D is GroupNode)
                {
                  groupNodes.Add(node2D as GroupNode);
                }
                else
                {
                  looseNodes.Add(node2D);
                }
              }
            }
          }
          if (looseNodes.Count > 0)
          {
            GroupNode looseGroupNode = new GroupNode(looseNodes)
            {
              Tag = nodeTag
            };
            IBoundingBox<Vector2> visibleGlobalBoundingBox = looseGroupNode.VisibleGlobalBoundingBox;
            // The loose group is kept only if its visible extent is non-zero, for example not when
            // every loose node is invisible or has no size.
            if (visibleGlobalBoundingBox != null && !visibleGlobalBoundingBox.HalfSize.IsZero)
            {
              groupNodes.Add(looseGroupNode);
            }
          }
          // The keys are index-aligned with groupNodes so that both arrays can be sorted together.
          double[] centreXs = new double[groupNodes.Count];
          for (int j = 0; j < groupNodes.Count; j++)
          {
            if (GetBoundingBoxOfGeometryNodes(groupNodes[j], false, true) is BoundingBox<Vector2> boundingBox)
            {
              centreXs[j] = boundingBox.Position.X1;
            }
            else
            {
              centreXs[j] = double.MaxValue;
            }
          }
          GroupNode[] sortedGroupNodes = groupNodes.ToArray();
          // Array.Sort(keys, items) reorders the nodes together with their box-centre X values, so
          // appearances come out left to right. Groups with no geometry bounding box get
          // double.MaxValue and therefore sort last.
          Array.Sort(centreXs, sortedGroupNodes);
          for (int k = 0; k < sortedGroupNodes.Length; k++)
          {
            if (checkSum != null)
            {
              // The stamped checksum is what ReloadAppearanceNodeContent reads back to decide
              // whether the file must be downloaded again.
              sortedGroupNodes[k].SetValueFast(SourceFileCheckSumProperty, checkSum);
            }
            sortedGroupNodes[k].Tag = nodeTag;
            list.Add(sortedGroupNodes[k]);
          }
        }
        else
        {
          // Without a split, the whole file becomes one group, and therefore one appearance.
          GroupNode groupNode = Helper.Create2DGroupNode(sceneNodes, color);
          if (checkSum != null)
          {
            groupNode.SetValueFast(SourceFileCheckSumProperty, checkSum);
          }
          groupNode.Tag = nodeTag;
          list.Add(groupNode);
        }
      }
      catch (Exception objectToBeLogged)
      {
        ApplicationLog.Instance.AddException(objectToBeLogged);
      }
      return list.ToArray();
    }

    /// <summary>
    /// Builds one group named after the file and shifts its content so that the bounding-box
    /// position lies at the origin. For example, a position of (10, 5) gives a translation of (-10,
    /// -5). Exceptions are logged and leave the list empty.
    /// </summary>
    public static List<ISceneNode<Vector2>> ParseDxfFile(string dxfFileName, IColor color)
    {
      List<ISceneNode<Vector2>> list = new List<ISceneNode<Vector2>>();
      try
      {
        ISceneNode<Vector3>[] sceneNodes = Helper.ParseDxfContent(dxfFileName);
        if (!sceneNodes.IsNull())
        {
          GroupNode groupNode = Helper.Create2DGroupNode(sceneNodes, color);
          groupNode.SetNameFast(dxfFileName);
          if (groupNode.HasChildren)
          {

            IBoundingBox<Vector2> globalBoundingBox = groupNode.GlobalBoundingBox;
            if (globalBoundingBox != null && !globalBoundingBox.Position.IsZero)
            {
              //When CAD objects are loaded from the file, they are not aligned to the coordinate frame (0,0). So we have to move  all nodes to its new position
              MatrixD2 transformation = MatrixD2.Translation(globalBoundingBox.Position.Negated);
              ISceneNode<Vector2>[] children = groupNode.Children.ToArray();
              foreach (ISceneNode<Vector2> child in children)
              {
                // An untransformed geometry node gets the translation baked into its geometry, and
                // geometry groups push it into their members when they can; every other child gets
                // a node transform instead.
                if (!child.HasTransformation && child is IGeometryNode<Vector2>)
                {
                  IGeometry<Vector2> geometry = ((IGeometryNode<Vector2>)child).Geometry;
                  geometry.Transform(transformation);
                  if (geometry is IGeometryGroup<Vector2>)
                  {
                    var geometryGroup = geometry as IGeometryGroup<Vector2>;
                    if (geometryGroup.CanApplyTransformation)
                    {
                      geometryGroup.ApplyTransformation();
                    }
                  }
                }
                else
                {
                  child.Transform(transformation);
                }
              }
            }
          }

          list.Add(groupNode);
        }
      }
      catch (Exception objectToBeLogged)
      {
        ApplicationLog.Instance.AddException(objectToBeLogged);
      }
      return list;
    }

    public static HashSet<UriWithCheckSum> GetUniqueDwgUrisWithCheckSum(IEnumerable<Product> products)
    {
      // URIs are compared by value only, so the same file listed with different checksums is
      // collected once, and the first checksum seen is kept.
      HashSet<UriWithCheckSum> hashSet = new HashSet<UriWithCheckSum>(LorsaRa.Common.ComparisonHelper.ToEqualityComparer<UriWithCheckSum>((UriWithCheckSum a, UriWithCheckSum b) => a.Value == b.Value, (UriWithCheckSum uri) => uri.Value.GetHashCode()));
      foreach (Product item in products)
      {
        foreach (IAppearance appearance in item.Appearances)
        {
          UriWithCheckSum uriWithCheckSum;
          // string.EndsWith is case-sensitive here, so only URIs ending in lowercase "dwg" are
          // collected.
          if (appearance is ImageAppearance && (uriWithCheckSum = ((appearance as ImageAppearance).Uri as UriWithCheckSum)) != null && uriWithCheckSum.Value.OriginalString.EndsWith("dwg"))
          {
            hashSet.Add(uriWithCheckSum);
          }
        }
      }
      return hashSet;
    }

    /// <summary>
    /// Converts each node to 2D, drops null results, and wraps the rest in one new group.
    /// </summary>
    public static GroupNode Create2DGroupNode(ISceneNode<Vector3>[] sceneNodes, IColor color)
    {
      ValidationHelper.ValidateNonNullArgument(sceneNodes, "sceneNodes");
      List<ISceneNode<Vector2>> list = new List<ISceneNode<Vector2>>(sceneNodes.Length);
      for (int i = 0; i < sceneNodes.Length; i++)
      {
        ISceneNode<Vector2> sceneNode = CalreLor.Core.Helper.ConvertTo2D(sceneNodes[i], color);
        if (!sceneNode.IsNull())
        {
          list.Add(sceneNode);
        }
      }
      // Single wrapping groups are peeled off repeatedly, so Group[Group[a, b]] yields a group of
      // a and b. A wrapper with no children ends the loop with an empty list.
      while (list.Count == 1 && list[0] is GroupNode)
      {
        ISceneNode<Vector2> sceneNode2 = list[0];
        list.Clear();
        list.AddRange(sceneNode2.Children);
      }
      return new GroupNode(list);
    }

    /// <summary>
    /// Visits each scene-node appearance and all of its descendants, and sets Value on every
    /// TextNode whose string tag equals the given tag.
    /// </summary>
    private static void UpdateProductAppearance(Product product, string tag, string value)
    {
      for (int i = 0; i < product.Appearances.Count; i++)
      {
        SceneNodeAppearance<Vector2> sceneNodeAppearance = product.Appearances[i] as SceneNodeAppearance<Vector2>;
        if (sceneNodeAppearance != null)
        {
          IEnumerable<TextNode> enumerable = LorsaRa.Common.Collections.Helper.ThisAndAllChildren(sceneNodeAppearance.SceneNode).OfType<TextNode>();
          foreach (TextNode item in enumerable)
          {
            if (string.Equals((string)item.Tag, tag))
            {
              item.Value = value;
            }
          }
        }
      }
    }
  }
}
