/*
 * Models a switchgear assembly built from one or more cabinet products, with its cables, three 2D
 * scene views (model, scheme, three-pole scheme) and temperature calculation data. All components
 * live in the content list of the first cabinet; `Items` wraps that list, and `OnSubChanged` moves
 * the content whenever a different cabinet becomes first. Report, export and position properties
 * each build a fresh list from the cabinets and their content, so callers may filter or sort what
 * they get. Any property change other than `Id` regenerates the `Id` once, until
 * `SupressIdRegeneration` is cleared again. Loading goes through `Activator` and then
 * `OnActivated`, and saving goes through `Serialize`.
 */
using LorsaRa.Common;
using LorsaRa.Common.Collections;
using LorsaRa.Common.Events;
using LorsaRa.Common.PropertyDefinitions;
using LorsaRa.Common.Qualities;
using LorsaRa.Common.XML;
using LorsaRa.Data;
using LorsaRa.Math.LinearAlgebra;
using LorsaRa.Math.LinearAlgebra.Geometry;
using LorsaRa.Math.LinearAlgebra.Geometry.D2;
using LorsaRa.Modelling.Scene;
using LorsaRa.Modelling.Scene.Nodes;
using LorsaRa.Products;
using CalreLor.Core.AutomaticNumbering;
using CalreLor.Core.Properties;
using CalreLor.Core.Report;
using CalreLor.Core.TemperatureCalculations;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Windows.Controls;
using Resources = CalreLor.Core.Properties.Resources;

namespace CalreLor.Core.Project
{
	public class SwitchgearItem : NotifyPropertyChange, ISerializable, IDeserializable
	{
		/// <summary>
		/// Rebuilds a `SwitchgearItem` from serialized data in two steps: `CreateObject` picks a
		/// constructor, then `FillProperties` sets the remaining fields.
		/// </summary>
		public class Activator : IObjectActivator
		{
			public bool CanFillProperties => true;

			public object CreateObject(IDeserializationData data)
			{
				// A `Cabinets` array selects the multi-cabinet constructor. When it is missing,
				// the single `Cabinet` property is read instead, and a missing `Cables` list
				// becomes an empty one.
				NotifyChangeList<Product> cabinets = data.GetPropertyValue<NotifyChangeList<Product>>(nameof(Cabinets), null);
				NotifyChangeList<Cable> cables = data.GetPropertyValue<NotifyChangeList<Cable>>(nameof(Cables), null);
				if (cables == null)
				{
					cables = new NotifyChangeList<Cable>();
				}
				string id = data.GetPropertyValue<string>(nameof(Id), null);
				if (cabinets != null)
				{
					return new SwitchgearItem(cabinets, cables, id);
				}
				return new SwitchgearItem(data.GetPropertyValue<Product>(nameof(Cabinet), null), id);
			}

			public void FillProperties(IDeserializationData data, object item)
			{
				// Fields are written directly rather than through `SetValue`, so loading raises no
				// property changes and does not trigger `Id` regeneration.
				SwitchgearItem switchgearItem = item as SwitchgearItem;
				switchgearItem._name = data.GetPropertyValue<string>(nameof(Name), null);
				switchgearItem._scheme = data.GetPropertyValue<ISceneNode<Vector2>>(nameof(Scheme), null);
				switchgearItem._threePoleScheme = data.GetPropertyValue<ISceneNode<Vector2>>(nameof(ThreePoleScheme), null);
				switchgearItem._model = data.GetPropertyValue<ISceneNode<Vector2>>(nameof(Model), null);
				switchgearItem._calculationData = data.GetPropertyValue<CalculationData>("CalculationData", null);
				// Data without a stored orientation loads as horizontal.
				switchgearItem._cabinetOrientation = data.GetPropertyValue(nameof(CabinetOrientation), CabinetOrientation.Horizontal);
				switchgearItem.RegisterSubChange(true, switchgearItem._calculationData, "CalculationData");
			}
		}

		public static readonly IProperty WidthProperty = LorsaRa.Common.PropertyDefinitions.Helper.PropertyOf<SwitchgearItem>("Width", true, true, new ResourceValue<string>("Width"));

		public static readonly IProperty HeightProperty = LorsaRa.Common.PropertyDefinitions.Helper.PropertyOf<SwitchgearItem>("Height", true, true, new ResourceValue<string>("Height"));

		public static readonly IProperty DepthProperty = LorsaRa.Common.PropertyDefinitions.Helper.PropertyOf<SwitchgearItem>("Depth", true, true, new ResourceValue<string>("Depth"));

		public static readonly IProperty CabinetTypesProperty = LorsaRa.Common.PropertyDefinitions.Helper.PropertyOf<SwitchgearItem>("CabinetTypes", true, true, new ResourceValue<string>("CabinetType"));

		public static readonly IProperty TotalWeightProperty;

		public static readonly IProperty NameProperty;

		private NotifyChangeList<Product> _cabinets;

		private string _id;

		private ISceneNode<Vector2> _scheme;

		private ISceneNode<Vector2> _threePoleScheme;

		private ISceneNode<Vector2> _model;

		private ComponentItemCollection _items;

		private CalculationData _calculationData;

		private bool _doNotSortOnRegenerate;

		private CabinetOrientation _cabinetOrientation;

		private NotifyChangeList<Cable> _cables;

		private string _name;

		private readonly ObservableCollectionEx<object> _selectedItems = new ObservableCollectionEx<object>();

		/// <summary>
		/// Sets display metadata for the property descriptors: one decimal place for weight, meters
		/// for the three dimensions, kilograms for weight, and the general group for the name.
		/// </summary>
		static SwitchgearItem()
		{
			TotalWeightProperty = LorsaRa.Common.PropertyDefinitions.Helper.PropertyOf<SwitchgearItem>("TotalWeight", true, true, new ResourceValue<string>("Weight"));
			Metadata.NumberFormat[TotalWeightProperty.Metadata] = "F1";
			NameProperty = LorsaRa.Common.PropertyDefinitions.Helper.PropertyOf<SwitchgearItem>("Name", true, false, new ResourceValue<string>("SwitchgearName"));
			Metadata.Group.SetValue(NameProperty.Metadata, new ResourceValue<string>("Group_General"), null, null);
			Metadata.Quality[WidthProperty.Metadata] = LorsaRa.Common.Qualities.SI.Base.Meter;
			Metadata.Quality[HeightProperty.Metadata] = LorsaRa.Common.Qualities.SI.Base.Meter;
			Metadata.Quality[DepthProperty.Metadata] = LorsaRa.Common.Qualities.SI.Base.Meter;
			Metadata.Quality[TotalWeightProperty.Metadata] = LorsaRa.Common.Qualities.SI.Base.Kilogram;
		}

		/// <summary>
		/// Indexes the first cabinet directly. The constructors reject an empty cabinet list and
		/// `RemoveCabinet` never removes the last cabinet, so index 0 exists while only those paths
		/// change the list.
		/// </summary>
		public Product Cabinet => _cabinets[0];

		/// <summary>
		/// Replaced only by `MoveCabinetContent`, which points it at the new first cabinet's
		/// content. The setter raises "Items" only when the instance actually changes.
		/// </summary>
		public ComponentItemCollection Items
		{
			get
			{
				return _items;
			}
			private set
			{
				SetValue("Items", value != _items, value, ref _items, false);
			}
		}

		public ISceneNode<Vector2> Scheme => _scheme;

		public ISceneNode<Vector2> ThreePoleScheme => _threePoleScheme;

		public ISceneNode<Vector2> Model => _model;

		public string Id
		{
			get
			{
				return _id;
			}
			private set
			{
				SetValue("Id", value, ref _id, false);
			}
		}

		public CalculationData CalculationsData => _calculationData;

		public ObservableCollectionEx<object> SelectedItems => _selectedItems;

		public IEnumerable<Product> Cabinets => _cabinets;

		/// <summary>
		/// Gates `RemoveCabinet`, so a switchgear can never drop its last cabinet.
		/// </summary>
		public bool HasMultipleCabinets => _cabinets.Count > 1;

		/// <summary>
		/// Each of the three dimension properties recomputes the full size, including a scan of all
		/// components for depth.
		/// </summary>
		public double Width => GetSwitchgearSize().Width;

		public double Height => GetSwitchgearSize().Height;

		public double Depth => GetSwitchgearSize().Depth;

		/// <summary>
		/// Joins the catalog numbers of the cabinets in list order with ", ", for example "A, B"
		/// for two cabinets.
		/// </summary>
		public string CabinetTypes => _cabinets.ToText((Product c) => c.Value<string>(Helper.CatalogNumberProperty), ", ");

		public CabinetOrientation CabinetOrientation
		{
			get
			{
				return _cabinetOrientation;
			}
			set
			{
				SetValue("CabinetOrientation", _cabinetOrientation != value, value, ref _cabinetOrientation, true);
			}
		}

		/// <summary>
		/// While true, property changes leave `Id` alone. `DoOnPropertyChanged` sets this to true
		/// after one regeneration, so `Id` changes at most once until something sets this back to
		/// false.
		/// </summary>
		public bool SupressIdRegeneration { get; set; }

		public IList<Cable> Cables => _cables;

		/// <summary>
		/// Adds each cabinet's own weight to quantity times weight for its direct content only, not
		/// nested content. For example, a 20 kg cabinet holding 3 items of 0.5 kg gives 21.5.
		/// </summary>
		public double TotalWeight
		{
			get
			{
				double weight = 0.0;
				foreach (Product cabinet in Cabinets)
				{
					weight += cabinet.Weight();
					foreach (IItemQuantity<Product, double> item in cabinet.Content)
					{
						weight += item.Quantity * item.Item.Weight();
					}
				}
				return weight;
			}
		}

		public string Name
		{
			get
			{
				return _name;
			}
			set
			{
				SetValue("Name", _name != value, value, ref _name, true);
			}
		}

		/// <summary>
		/// Lists non-default cabinets and every non-component item that has a catalog number. It
		/// differs from `ItemsForExcelExport` only in requiring that catalog number.
		/// </summary>
		public IEnumerable<IItemQuantity<Product, double>> ItemsForWebShop
		{
			get
			{
				ItemQuantityList<Product, double> itemQuantityList = new ItemQuantityList<Product, double>();
				foreach (Product cabinet in Cabinets)
				{
					if (!cabinet.IsDefaultCabinet())
					{
						itemQuantityList.Add(cabinet, false);
					}
				}
				foreach (ComponentItem item in Items)
				{
					if (!item.Item.Value<bool>(Helper.IsComponentProperty) && !string.IsNullOrEmpty(item.Item.Value<string>(Helper.CatalogNumberProperty)))
					{
						itemQuantityList.Add(item);
					}
				}
				return itemQuantityList;
			}
		}

		public IEnumerable<IItemQuantity<Product, double>> ItemsForExcelExport
		{
			get
			{
				ItemQuantityList<Product, double> itemQuantityList = new ItemQuantityList<Product, double>();
				foreach (Product cabinet in Cabinets)
				{
					if (!cabinet.IsDefaultCabinet())
					{
						itemQuantityList.Add(cabinet, false);
					}
				}
				foreach (ComponentItem item in Items)
				{
					if (!item.Item.Value<bool>(Helper.IsComponentProperty))
					{
						itemQuantityList.Add(item);
					}
				}
				return itemQuantityList;
			}
		}

		/// <summary>
		/// Starts from `SummedComponents`, which builds a new list on each call, so removing
		/// busbars here does not affect other callers.
		/// </summary>
		public IList<ItemQuantity<Product, double>> ReportComponentItems
		{
			get
			{
				IList<ItemQuantity<Product, double>> summedComponents = SummedComponents;
				summedComponents.Remove((ItemQuantity<Product, double> i) => i.Item.IsBusbar());
				return summedComponents;
			}
		}

		/// <summary>
		/// Merges busbars from all cabinets by catalog number and component flag, summing used
		/// length and reduced power loss. The reduced loss is stored under `PowerLossProperty`. For
		/// example, two matching busbars with lengths 0.4 and 0.6 give one entry with length 1.0.
		/// </summary>
		public IList<Product> ReportBusbarItems
		{
			get
			{
				List<Product> list = new List<Product>();
				for (int i = 0; i < _cabinets.Count; i++)
				{
					foreach (IItemQuantity<Product, double> component in _cabinets[i].AllContent())
					{
						if (!component.Item.IsBusbar())
						{
							continue;
						}
						// Uses a linear search, so the cost grows with the square of the busbar
						// count. Each entry is a new `Product`, so the source busbars stay
						// unchanged.
						Product product = list.FirstOrDefault((Product item) => Helper.CatalogNumberAndIsComponentComparer.Equals(item, component.Item));
						if (product == null)
						{
							product = new Product();
							product.Name = component.Item.Name;
							product[Helper.CatalogNumberProperty] = component.Item[Helper.CatalogNumberProperty];
							product[Helper.UsedLengthProperty] = component.Item[Helper.UsedLengthProperty];
							product[Helper.PowerLossProperty] = component.Item[Helper.ReducedPowerLossProperty];
							list.Add(product);
						}
						else
						{
							product[Helper.UsedLengthProperty] = product.Value<double>(Helper.UsedLengthProperty) + component.Item.Value<double>(Helper.UsedLengthProperty);
							product[Helper.PowerLossProperty] = product.Value<double>(Helper.PowerLossProperty) + component.Item.Value<double>(Helper.ReducedPowerLossProperty);
						}
					}
				}
				return list;
			}
		}

		/// <summary>
		/// Counts each cabinet with quantity 1, merged by catalog number, component flag and name,
		/// then adds content through `AddCabinetsContent`. Two identical cabinets therefore show up
		/// as one entry with quantity 2.
		/// </summary>
		public IList<ItemQuantity<Product, double>> SummedComponents
		{
			get
			{
				List<ItemQuantity<Product, double>> list = new List<ItemQuantity<Product, double>>();
				foreach (Product cabinet in Cabinets)
				{
					AddProduct(list, cabinet, 1.0);
				}
				AddCabinetsContent(list);
				return list;
			}
		}

		public IList<ItemQuantity<Product, double>> SummedComponentsWithoutCabinets
		{
			get
			{
				List<ItemQuantity<Product, double>> content = new List<ItemQuantity<Product, double>>();
				AddCabinetsContent(content);
				return content;
			}
		}

		/// <summary>
		/// Each cabinet gets a tuple even when its position and memo are empty. Content items are
		/// added only when at least one of the two is present.
		/// </summary>
		public IList<Tuple<Product, string, string>> ProductsWithPositionAndMemo
		{
			get
			{
				List<Tuple<Product, string, string>> list = new List<Tuple<Product, string, string>>();
				for (int i = 0; i < _cabinets.Count; i++)
				{
					Product product = _cabinets[i];
					string position = product.Position().CurrentOrDefault();
					string memo = product.Value<IMultiCulture<string>>(LorsaRa.Products.Helper.MemoProperty).CurrentOrDefault();
					list.Add(Tuple.Create(product, position, memo));
					foreach (IItemQuantity<Product, double> item in product.AllContent())
					{
						position = item.Item.GetPositionText();
						memo = item.Item.Value<IMultiCulture<string>>(LorsaRa.Products.Helper.MemoProperty).CurrentOrDefault();
						if (!string.IsNullOrEmpty(position) || !string.IsNullOrEmpty(memo))
						{
							list.Add(Tuple.Create(item.Item, position, memo));
						}
					}
				}
				return list;
			}
		}

		/// <summary>
		/// Lists each cabinet followed by all of its content, nested levels included. A new list is
		/// built on each call, so the derived properties can remove from it and sort it in place.
		/// </summary>
		public List<Product> FlatComponentList
		{
			get
			{
				List<Product> list = new List<Product>();
				for (int i = 0; i < _cabinets.Count; i++)
				{
					Product product = _cabinets[i];
					list.Add(product);
					foreach (IItemQuantity<Product, double> item in product.AllContent())
					{
						list.Add(item.Item);
					}
				}
				return list;
			}
		}

		public List<Product> ReportFlatComponentList
		{
			get
			{
				List<Product> list = FlatComponentList;
				// Drops products that have no position text or no positive power loss, and those
				// whose catalog number starts with one of the listed prefixes. A missing catalog
				// number is treated as empty, so it never matches a prefix.
				list.Remove(delegate(Product p)
				{
					if (string.IsNullOrEmpty(p.GetPositionText()) || p.Value<double>(Helper.PowerLossProperty) <= 0.0)
					{
						return true;
					}
					string catalogNumber = p.Value<string>(Helper.CatalogNumberProperty) ?? string.Empty;
					return catalogNumber.StartsWith("IK1") || catalogNumber.StartsWith("IK2") || catalogNumber.StartsWith("IK6");
				});
				SortAccModelPosition(list);
				return list;
			}
		}

		public List<Product> FlatComponentsSortedByModelPosition
		{
			get
			{
				List<Product> components = FlatComponentList;
				SortAccModelPosition(components);
				return components;
			}
		}

		/// <summary>
		/// Filters the flat list down to position-table rows, optionally narrows it to the given
		/// product types, then sorts it by position text or by front-view placement.
		/// </summary>
		public List<Product> GetPositionsTableComponents(IEnumerable<ProductType> productTypes, PositionTableOrder order)
		{
			List<Product> list = FlatComponentList;
			RemoveComponentsForPositionsTable(list);
			if (productTypes != null)
			{
				list = ExcelExportViewModel.FilterProducts(list, productTypes);
			}
			if (order == PositionTableOrder.Alphabetical)
			{
				list.Sort(new ProductPositionTextComparer());
			}
			else
			{
				list.Sort(new ProductFrontViewNodeComparer());
			}
			return list;
		}

		/// <summary>
		/// Removes, in place, any product that lacks position text or an electric description, or
		/// whose power loss is not positive.
		/// </summary>
		public static void RemoveComponentsForPositionsTable(List<Product> components)
		{
			components.Remove(delegate(Product p)
			{
				if (string.IsNullOrEmpty(p.GetPositionText()))
				{
					return true;
				}
				if (string.IsNullOrEmpty(p.Value<string>(Helper.ElectricDescriptionProperty)))
				{
					return true;
				}
				return (p.Value<double>(Helper.PowerLossProperty) <= 0.0) ? true : false;
			});
		}

		/// <summary>
		/// Groups the positions of the filtered report components by catalog number, or by name
		/// when there is none, and returns one new product per key. For example, two products keyed
		/// "X" at "-F1" and "-F2" become one product with position text "-F1,-F2". The result is
		/// sorted by key using the culture-sensitive `string.Compare`.
		/// </summary>
		public List<Product> ReportFlatComponentListSortedByCatalogNumber
		{
			get
			{
				List<Product> list = ReportFlatComponentList;
				Dictionary<string, List<string>> dictionary = new Dictionary<string, List<string>>();
				foreach (Product item in list)
				{
					string catalogNumberOrName = item.GetCatalogNumberOrName();
					// A product is skipped when it has no key or no string position.
					if (PositionTextProperty.Instance[item] is string position && !string.IsNullOrEmpty(catalogNumberOrName) && !string.IsNullOrEmpty(position))
					{
						if (!dictionary.TryGetValue(catalogNumberOrName, out List<string> value))
						{
							dictionary[catalogNumberOrName] = (value = new List<string>());
						}
						value.Add(position);
					}
				}
				list.Clear();
				foreach (KeyValuePair<string, List<string>> entry in dictionary)
				{
					Product product = new Product();
					product.SetValueFast(Helper.CatalogNumberProperty, entry.Key);
					product.SetValueFast(Helper.CatalogNumberProperty, entry.Key);
					product.SetValueFast(Helper.PositionProperty, entry.Value.ToText(null, ",").Invariant());
					list.Add(product);
				}
				list.Sort((Product a, Product b) => string.Compare(a.GetCatalogNumberOrName(), b.GetCatalogNumberOrName()));
				return list;
			}
		}

		public IList<Product> VentilationComponents
		{
			get
			{
				List<Product> list = FlatComponentList;
				list.Remove((Product c) => !c.IsVentilation());
				return list;
			}
		}

		/// <summary>
		/// Deserialization constructor for the multi-cabinet format. The scene nodes are not
		/// created here: `FillProperties` supplies them and `OnActivated` registers them.
		/// </summary>
		private SwitchgearItem(NotifyChangeList<Product> cabinets, NotifyChangeList<Cable> cables, string id)
		{
			ValidationHelper.ValidateNonNullOrEmptyArgument(cabinets, "cabinets");
			ValidationHelper.ValidateNonNullArgument(cables, "cables");
			_cabinets = cabinets;
			RegisterSubChanged(true, _cabinets, "Cabinets");
			// `Items` wraps the first cabinet's content, which holds the components of every
			// cabinet.
			_items = new ComponentItemCollection(this, cabinets[0].Content);
			_cables = cables;
			RegisterSubChanged(true, _cables, "Cables");
			_id = id;
		}

		/// <summary>
		/// Deserialization constructor for the single-cabinet format. It wraps the cabinet in a new
		/// list so the rest of the class can treat both formats the same way.
		/// </summary>
		private SwitchgearItem(Product cabinet, string id)
		{
			ValidationHelper.ValidateNonNullArgument(cabinet, "cabinet");
			_cabinets = new NotifyChangeList<Product>(true);
			_cabinets.Add(cabinet);
			RegisterSubChanged(true, _cabinets, "Cabinets");
			_items = new ComponentItemCollection(this, cabinet.Content);
			_cables = new NotifyChangeList<Cable>();
			RegisterSubChanged(true, _cables, "Cables");
			_id = id;
		}

		/// <summary>
		/// Creates a new switchgear with empty scenes and calculation data already computed. The
		/// `Id` comes from the current tick count, and regeneration is suppressed so setting up the
		/// object does not change it at once.
		/// </summary>
		public SwitchgearItem(Product cabinet)
		{
			ValidationHelper.ValidateNonNullArgument(cabinet, "cabinet");
			_cabinets = new NotifyChangeList<Product>(true);
			// Registering before the add means the add event reaches `OnSubChanged`. There, the
			// `Count > 1` check keeps the index-0 branch from running while `_items` is still
			// unset.
			RegisterSubChanged(true, _cabinets, "Cabinets");
			_cabinets.Add(cabinet);
			_scheme = new SceneNode<Vector2>();
			_threePoleScheme = new SceneNode<Vector2>();
			_model = new SceneNode<Vector2>();
			_items = new ComponentItemCollection(this, cabinet.Content);
			RegisterSubChanged(true, _scheme, "Scheme");
			RegisterSubChanged(true, _threePoleScheme, "ThreePoleScheme");
			RegisterSubChanged(true, _model, "Model");
			_cables = new NotifyChangeList<Cable>();
			RegisterSubChanged(true, _cables, "Cables");
			CreateTemperatureCalculationData();
			_id = DateTime.Now.Ticks.ToString();
			SupressIdRegeneration = true;
		}

		/// <summary>
		/// Inserts at `index`, or appends when `index` is negative. The cabinet's placeholder
		/// content is then copied into the current first cabinet, keeping all components in one
		/// list.
		/// </summary>
		public void AddCabinet(Product cabinet, int index = -1)
		{
			ValidationHelper.ValidateNonNullArgument(cabinet, "cabinet");
			if (!cabinet.IsCabinet())
			{
				throw new ArgumentException("Given product does not represent cabinet. Catalog number:" + cabinet.GetCatalogNumberOrName() + ".");
			}
			cabinet.SetsComponentPlaceholders();
			// Captured before the insert, so it refers to the cabinet that was first before this
			// call.
			Product firstCabinet = _cabinets[0];
			if (index >= 0)
			{
				_cabinets.Insert(index, cabinet);
			}
			else
			{
				_cabinets.Add(cabinet);
			}
			// An insert at index 0 skips the copy. There, `OnSubChanged`'s Add branch moves
			// content from the displaced cabinet into the new first one.
			if (index != 0)
			{
				foreach (IItemQuantity<Product, double> item in cabinet.Content.ToArray())
				{
					firstCabinet.Content.Add(item);
				}
			}
		}

		/// <summary>
		/// Does nothing when only one cabinet remains or when the product is not a cabinet.
		/// Removing the first cabinet makes `OnSubChanged` move its content to the next cabinet.
		/// </summary>
		public void RemoveCabinet(Product cabinet)
		{
			ValidationHelper.ValidateNonNullArgument(cabinet, "cabinet");
			if (HasMultipleCabinets && cabinet.IsCabinet())
			{
				_cabinets.Remove(cabinet);
			}
		}

		/// <summary>
		/// For each cabinet, stores the placeholder positions summed over its model appearances and
		/// the positions taken by its non-component contents. Taken positions come from each
		/// appearance's width divided by `DefaultComponentWidth`.
		/// </summary>
		public void RecomputeComponentPositions()
		{
			List<ISceneNode<Vector2>> list = new List<ISceneNode<Vector2>>();
			foreach (Product cabinet in Cabinets)
			{
				int positionsCount = 0;
				int usedPositionsCount = 0;
				list.Clear();
				cabinet.AddSceneNodeAppearances(ProjectView.Model, list);
				foreach (ISceneNode<Vector2> node in list)
				{
					positionsCount += node.SumPlaceHolderPositions();
				}
				foreach (IItemQuantity<Product, double> content in cabinet.AllContent())
				{
					if (!content.Item.Value<bool>(Helper.IsComponentProperty))
					{
						list.Clear();
						content.Item.AddSceneNodeAppearances(ProjectView.Model, list);
						foreach (ISceneNode<Vector2> node in list)
						{
							BoundingBox boundingBox = node.GetBoundingBoxOfGeometryNodes(false, false);
							if (boundingBox != null)
							{
								// `Convert.ToInt32` rounds to the nearest integer, with ties going
								// to the even number. A width of 2.5 default widths counts as 2
								// and a width of 3.5 counts as 4.
								usedPositionsCount += Convert.ToInt32(boundingBox.HalfSize.X1 * 2.0 / Helper.DefaultComponentWidth);
							}
						}
					}
				}
				cabinet.SetValue(Helper.ComponentPositionsCountProperty, positionsCount);
				cabinet.SetValue(Helper.UsedComponentPositionsCountProperty, usedPositionsCount);
			}
		}

		public ISceneNode<Vector2> GetScene(ProjectView projectView)
		{
			switch (projectView)
			{
			case ProjectView.Model:
				return Model;
			case ProjectView.ThreePoleScheme:
				return ThreePoleScheme;
			case ProjectView.Scheme:
				return Scheme;
			default:
				return null;
			}
		}

		/// <summary>
		/// Merges the model-view bounding boxes of every cabinet appearance into one box.
		/// </summary>
		public IBoundingBox<Vector2> GetEnclosuresBoundingBox()
		{
			List<ISceneNode<Vector2>> list = new List<ISceneNode<Vector2>>(_cabinets.Count);
			foreach (Product cabinet in _cabinets)
			{
				cabinet.AddSceneNodeAppearances(ProjectView.Model, list);
			}
			return list.Select((ISceneNode<Vector2> n) => n.GetBoundingBoxOfGeometryNodes()).ToList().Merge();
		}

		/// <summary>
		/// Runs only when no calculation data exists. It creates the data with the two fixed values
		/// and the free-standing placement, calculates at once, and subscribes so that later
		/// changes propagate.
		/// </summary>
		public void CreateTemperatureCalculationData()
		{
			if (_calculationData == null)
			{
				_calculationData = new CalculationData(this, 288.15, 308.15, CalculationData.PlacementType.FreeStanding);
				_calculationData.Calculate();
				RegisterSubChanged(true, _calculationData, "CalculationData");
			}
		}

		/// <summary>
		/// Attaches calculation data created elsewhere during loading, and throws if data is
		/// already present. It does not subscribe to the data's changes.
		/// </summary>
		internal void FixDeserialization(CalculationData calculationData)
		{
			ValidationHelper.ValidateNonNullArgument(calculationData, "calculationData");
			if (_calculationData != null)
			{
				throw new InvalidOperationException("Calculation data are already set.");
			}
			_calculationData = calculationData;
		}

		internal bool GetDoNotSortOnRegenerate()
		{
			return _doNotSortOnRegenerate;
		}

		/// <summary>
		/// Removes either the given instance or the best-matching equivalent. An equivalent matches
		/// by catalog number, component flag and name, and is searched among siblings in the same
		/// container, or in all cabinet content when there is no container.
		/// </summary>
		public bool RemoveProduct(Product product, bool exactltyThisOne)
		{
			ValidationHelper.ValidateNonNullArgument(product, "product");
			if (exactltyThisOne)
			{
				return DoRemoveProductInstance(product);
			}
			Product[] candidates = (product.Container == null) ? Enumerable.ToArray(Enumerable.ToArray(Cabinets.SelectMany((Product c) => c.AllContent())).Select((IItemQuantity<Product, double> i) => i.Item).Where((Product c) => Helper.CatalogNumberAndIsComponentAndNameComparer.Equals(c, product))) : Enumerable.ToArray(Enumerable.Select(Enumerable.Where(product.Container.Content, (IItemQuantity<Product, double> c) => Helper.CatalogNumberAndIsComponentAndNameComparer.Equals(c.Item, product)), (IItemQuantity<Product, double> i) => i.Item));
			if (!candidates.Any())
			{
				return false;
			}
			List<ISceneNode<Vector2>> list = new List<ISceneNode<Vector2>>();
			// Reversed so that later instances are tried first. If every candidate has a usage of
			// 3, `result` stays at `candidates[0]`, which is the last instance.
			Array.Reverse(candidates);
			int lowestUsage = 3;
			Product result = candidates[0];
			// Usage counts the views, from 0 to 3, in which the candidate has an attached
			// appearance. The first candidate with no usage wins at once; otherwise the first one
			// with the lowest count is removed.
			foreach (Product candidate in candidates)
			{
				int usage = 0;
				list.Clear();
				candidate.AddSceneNodeAppearances(ProjectView.Model, list);
				if (list.Any((ISceneNode<Vector2> n) => n.Parent != null))
				{
					usage++;
				}
				list.Clear();
				candidate.AddSceneNodeAppearances(ProjectView.Scheme, list);
				if (list.Any((ISceneNode<Vector2> n) => n.Parent != null))
				{
					usage++;
				}
				list.Clear();
				candidate.AddSceneNodeAppearances(ProjectView.ThreePoleScheme, list);
				if (list.Any((ISceneNode<Vector2> n) => n.Parent != null))
				{
					usage++;
				}
				if (usage == 0)
				{
					result = candidate;
					break;
				}
				if (usage < lowestUsage)
				{
					lowestUsage = usage;
					result = candidate;
				}
			}
			return DoRemoveProductInstance(result);
		}

		/// <summary>
		/// Removes every instance in the product's container that matches by catalog number,
		/// component flag and name. A product with no container is removed on its own.
		/// </summary>
		public void RemoveAllProducts(Product product)
		{
			ValidationHelper.ValidateNonNullArgument(product, "product");
			Product[] products = (product.Container == null) ? new Product[1]
			{
				product
			} : product.Container.Content.Where((IItemQuantity<Product, double> c) => Helper.CatalogNumberAndIsComponentAndNameComparer.Equals(c.Item, product)).Select((IItemQuantity<Product, double> i) => i.Item).ToArray();
			foreach (Product instance in products)
			{
				DoRemoveProductInstance(instance);
			}
		}

		/// <summary>
		/// Removes one instance by reference and deletes its top-level scene nodes. It then
		/// removes, recursively, the product it is a mandatory accessory of and the accessories it
		/// owns. The result is true only when every removal in the chain succeeds.
		/// </summary>
		private bool DoRemoveProductInstance(Product product)
		{
			bool result = false;
			Product owner = product.Value<Product>(Helper.MandatoryAccessoryOwnerProperty);
			// Read before the removal and used only to decide whether to scan for owned
			// accessories.
			List<Tuple<string, double>> mandatoryAccessories = product.Value<List<Tuple<string, double>>>(Helper.MandatoryAccessoriesProperty);
			if (product.Container != null)
			{
				for (int i = 0; i < product.Container.Content.Count; i++)
				{
					if (product.Container.Content[i].Item == product)
					{
						product.Container.Content.RemoveAt(i);
						result = true;
						break;
					}
				}
			}
			else
			{
				result = Cabinet.Content.Remove((IItemQuantity<Product, double> i) => i.Item == product);
			}
			if (result)
			{
				RemoveNodesOfProduct(Scheme.Children, product);
				RemoveNodesOfProduct(ThreePoleScheme.Children, product);
				RemoveNodesOfProduct(Model.Children, product);
			}
			if (owner != null)
			{
				result &= DoRemoveProductInstance(owner);
			}
			if (!mandatoryAccessories.IsNullOrEmpty())
			{
				List<Product> flatComponentList = FlatComponentList;
				for (int j = 0; j < flatComponentList.Count; j++)
				{
					if (flatComponentList[j].Value<Product>(Helper.MandatoryAccessoryOwnerProperty) == product)
					{
						result &= DoRemoveProductInstance(flatComponentList[j]);
					}
				}
			}
			return result;
		}

		/// <summary>
		/// Walks backwards so `RemoveAt` does not shift indices that are still to be visited. A
		/// node goes when it is tagged with the product or when the product owns it as a memo or
		/// contact table.
		/// </summary>
		private static void RemoveNodesOfProduct(IList<ISceneNode<Vector2>> nodes, Product product)
		{
			for (int index = nodes.Count - 1; index >= 0; index--)
			{
				if (nodes[index].Tag == product || nodes[index].Value<Product>(Helper.MemoOwnerProperty) == product || nodes[index].Value<Product>(Helper.ContactTableOwnerProperty) == product)
				{
					nodes.RemoveAt(index);
				}
			}
		}

		/// <summary>
		/// Setting `Id` raises an "Id" change, which `DoOnPropertyChanged` ignores, so calling this
		/// does not recurse.
		/// </summary>
		public void UpdateId()
		{
			Id = DateTime.Now.Ticks.ToString();
		}

		/// <summary>
		/// Copies non-component items from the old first cabinet to the new one with notifications
		/// suppressed, then rebinds `Items` to the new content. The old cabinet's content is only
		/// read, not emptied.
		/// </summary>
		private void MoveCabinetContent(Product oldCabinet, Product newCabinet)
		{
			using (newCabinet.Content.SuppressChangeNotifications())
			{
				using (oldCabinet.Content.SuppressChangeNotifications())
				{
					foreach (IItemQuantity<Product, double> item in oldCabinet.Content.ToArray())
					{
						if (!item.Item.Value<bool>(Helper.IsComponentProperty))
						{
							newCabinet.Content.Add(item);
						}
					}
				}
			}
			Items = new ComponentItemCollection(this, newCabinet.Content);
		}

		/// <summary>
		/// Includes an item when it sits directly in a cabinet or is not flagged as a component.
		/// Components nested inside other products are therefore left out.
		/// </summary>
		private void AddCabinetsContent(List<ItemQuantity<Product, double>> content)
		{
			for (int i = 0; i < _cabinets.Count; i++)
			{
				foreach (IItemQuantity<Product, double> item in _cabinets[i].AllContent())
				{
					if (item.Item.Container.IsCabinet() || !item.Item.Value<bool>(Helper.IsComponentProperty))
					{
						AddProduct(content, item.Item, item.Quantity);
					}
				}
			}
		}

		/// <summary>
		/// Adds the quantity to an existing entry that matches by catalog number, component flag
		/// and name, or appends a new entry. The cast is valid because every entry in the list is
		/// created here as writable. For example, quantities 1 and 2 of the same product merge into
		/// 3.
		/// </summary>
		private static void AddProduct(IList<ItemQuantity<Product, double>> sum, Product product, double quantity)
		{
			foreach (ItemQuantity<Product, double> entry in sum)
			{
				if (Helper.CatalogNumberAndIsComponentAndNameComparer.Equals(product, entry.Item))
				{
					(entry as ItemQuantityWritable<Product, double>).Quantity += quantity;
					return;
				}
			}
			sum.Add(new ItemQuantityWritable<Product, double>(product, quantity));
		}

		/// <summary>
		/// Orders products by where their nodes sit in the model-view grid, row by row, and breaks
		/// ties by catalog number using ordinal-style `CompareTo`, with missing numbers treated as
		/// empty.
		/// </summary>
		private void SortAccModelPosition(List<Product> components)
		{
			List<List<ISceneNode<Vector2>>> grid = AutomaticNumbering.ViewModel.PrepareNodeGrid(Model.Children, Orientation.Horizontal);
			components.Sort(delegate(Product a, Product b)
			{
				int result = GetIndex(a, grid).CompareTo(GetIndex(b, grid));
				if (result != 0)
				{
					return result;
				}
				string first = a.Value<string>(Helper.CatalogNumberProperty) ?? string.Empty;
				string second = b.Value<string>(Helper.CatalogNumberProperty) ?? string.Empty;
				return first.CompareTo(second);
			});
		}

		/// <summary>
		/// Returns the row-major position of the node tagged with the product. For example, with
		/// rows of 3 and 2 nodes, a product in row 1, column 0 gets 3. A product with no node gets
		/// 5, the total count, so it sorts last.
		/// </summary>
		private static int GetIndex(Product product, List<List<ISceneNode<Vector2>>> nodesGrid)
		{
			int index = 0;
			for (int row = 0; row < nodesGrid.Count; row++)
			{
				List<ISceneNode<Vector2>> nodes = nodesGrid[row];
				for (int column = 0; column < nodes.Count; column++)
				{
					if (nodes[column].Tag == product)
					{
						return index;
					}
					index++;
				}
			}
			return index;
		}

		/// <summary>
		/// Walks down the item tree by catalog-number prefix. For the path [A,B,C], an item [A]
		/// leads into its children, then [A,B], and [A,B,C] is returned.
		/// </summary>
		public ComponentItem FindComponentItem(string[] catalogNumberPath)
		{
			ComponentItemCollection items = Items;
			while (!items.IsNullOrEmpty())
			{
				ComponentItemCollection previousItems = items;
				foreach (ComponentItem item in previousItems)
				{
					string[] itemPath = item.CatalogNumberPath;
					bool matches = true;
					if (itemPath.Length <= catalogNumberPath.Length)
					{
						for (int i = 0; i < itemPath.Length; i++)
						{
							if (itemPath[i] != catalogNumberPath[i])
							{
								matches = false;
								break;
							}
						}
						if (matches)
						{
							if (itemPath.Length == catalogNumberPath.Length)
							{
								return item;
							}
							// Scanning of the current level continues after this, so when several
							// siblings match as prefixes, the last one decides the next level.
							items = item.Items;
						}
					}
				}
				// No item at this level matched as a prefix, so the path cannot be found.
				if (previousItems == items)
				{
					return null;
				}
			}
			return null;
		}

		/// <summary>
		/// Moves each cabinet's matching content entries forward so they follow the order of the
		/// ungrouped `Items`. It then raises a reset while `GetDoNotSortOnRegenerate` reports true,
		/// so handlers of that reset can tell that no further sorting is wanted.
		/// </summary>
		public void SortProducts()
		{
			foreach (Product cabinet in Cabinets)
			{
				if (cabinet.HasContent)
				{
					using (cabinet.Content.SuppressChangeNotifications())
					{
						int targetIndex = 0;
						for (int i = 0; i < Items.Count; i++)
						{
							ComponentItem componentItem = Items[i];
							if (componentItem.Group.Value != null)
							{
								continue;
							}
							for (int j = 0; j < cabinet.Content.Count; j++)
							{
								Product item = cabinet.Content[j].Item;
								if (Helper.CatalogNumberAndIsComponentAndNameComparer.Equals(item, componentItem.Item) && targetIndex < cabinet.Content.Count)
								{
									cabinet.Content.Move(j, targetIndex++);
								}
							}
						}
					}
					_doNotSortOnRegenerate = true;
					cabinet.Content.OnItemsReset();
					_doNotSortOnRegenerate = false;
				}
			}
		}

		/// <summary>
		/// Lines up the model appearances of all cabinets one after another. The first node may be
		/// moved so its top-left corner lands on the stored old cabinet corner. Each later node is
		/// offset from the previous box, to the left or above depending on orientation. The nodes
		/// are then attached to the model, and nodes of cabinets no longer in the list are dropped.
		/// </summary>
		public void SynchronizeCabinetModelAppearances()
		{
			List<ISceneNode<Vector2>> list = new List<ISceneNode<Vector2>>();
			// Shared across all cabinets, so the chain of appearances continues from one cabinet
			// to the next.
			BoundingBox boundingBox = null;
			foreach (Product cabinet in Cabinets)
			{
				list.Clear();
				cabinet.AddSceneNodeAppearances(ProjectView.Model, list);
				foreach (ISceneNode<Vector2> item in list)
				{
					if (boundingBox == null)
					{
						boundingBox = item.GetBoundingBoxOfGeometryNodes();
						if (cabinet.Contains(Helper.OldCabinetCornerProperty) && boundingBox != null)
						{
							MatrixD2 transformation = MatrixD2.Translation(cabinet.Value<Vector2>(Helper.OldCabinetCornerProperty) - new Vector2(boundingBox.MinCorner.X1, boundingBox.MaxCorner.X2));
							item.Transform(transformation);
							boundingBox.Transform(transformation);
						}
						continue;
					}
					BoundingBox boundingBoxOfGeometryNodes = item.GetBoundingBoxOfGeometryNodes();
					if (boundingBoxOfGeometryNodes != null)
					{
						OffsetDirection offsetDirection = ((CabinetOrientation == CabinetOrientation.Horizontal) ? OffsetDirection.ToTheLeft : OffsetDirection.Above);
						ITransformation<Vector2, double> nextTransformation = ProjectViewViewModel.GetTransformation(boundingBoxOfGeometryNodes, boundingBox, false, offsetDirection);
						boundingBox = boundingBoxOfGeometryNodes;
						boundingBox.Transform(nextTransformation);
						item.Transform(nextTransformation);
					}
				}
				list.Clear();
				cabinet.AddSceneNodeAppearances(ProjectView.Model, list);
				foreach (ISceneNode<Vector2> node in list)
				{
					if (node.Parent != _model)
					{
						_model.Children.Add(node);
					}
				}
				cabinet.SetsComponentPlaceholders();
			}
			for (int index = _model.Children.Count - 1; index >= 0; index--)
			{
				Product product = _model.Children[index].Tag as Product;
				if (product != null && product.IsCabinet() && !_cabinets.Contains(product))
				{
					_model.Children.RemoveAt(index);
				}
			}
		}

		/// <summary>
		/// A null cabinet counts as zero size.
		/// </summary>
		private static void GetDimensions(Product cabinet, out double width, out double height, out double depth)
		{
			if (cabinet == null)
			{
				width = 0.0;
				height = 0.0;
				depth = 0.0;
			}
			else
			{
				width = cabinet.Width();
				height = cabinet.Height();
				depth = cabinet.Depth();
			}
		}

		/// <summary>
		/// Horizontal orientation sums widths and vertical orientation sums heights, while the
		/// other dimension takes the last cabinet's value. For example, horizontal cabinets 0.6 and
		/// 0.8 wide give a width of 1.4. Depth is the largest depth among the cabinets and certain
		/// component types.
		/// </summary>
		public Size3 GetSwitchgearSize()
		{
			Size3 size = Size3.Zero;
			double maxDepth = size.Depth;
			foreach (Product cabinet in Cabinets)
			{
				GetDimensions(cabinet, out double width, out double height, out double depth);
				if (CabinetOrientation == CabinetOrientation.Horizontal)
				{
					size.Width += width;
					size.Height = height;
				}
				else
				{
					size.Width = width;
					size.Height += height;
				}
				if (depth > maxDepth)
				{
					maxDepth = depth;
				}
			}
			List<Product> list = FlatComponentList;
			bool anyManualComponents = list.Any((Product c) => c.Value<ProductType>(Helper.ProductTypeProperty)?.Id == "31279");
			foreach (Product item in list)
			{
				double componentDepth = 0.0;
				if (item.IsCabinet())
				{
					componentDepth = item.Depth();
				}
				else if (item.Value<ProductType>(Helper.ProductTypeProperty)?.Id == "31284")
				{
					// When a component of the other listed type is present, this type's depth
					// grows by 0.005. For example, 0.25 becomes 0.255.
					if (anyManualComponents)
					{
						componentDepth = item.Depth() + 0.005;
					}
					else
					{
						componentDepth = item.Depth();
					}
				}
				else if (item.Value<ProductType>(Helper.ProductTypeProperty)?.Id == "31279")
				{
					componentDepth = item.Depth();
				}
				if (componentDepth > maxDepth)
				{
					maxDepth = componentDepth;
				}
			}
			size.Depth = maxDepth;
			return size;
		}

		/// <summary>
		/// Writes the same property names that `Activator` reads back. Cabinets are always saved as
		/// an array, so reloading uses the multi-cabinet constructor.
		/// </summary>
		public void Serialize(ISerializationData data)
		{
			data.AddArray(_cabinets, "Cabinets", false, SerializationType.Child);
			data.AddArray(_cables, "Cables", false, SerializationType.Child);
			data.Add(_scheme, "Scheme", SerializationType.Child);
			data.Add(_threePoleScheme, "ThreePoleScheme", SerializationType.Child);
			data.Add(_model, "Model", SerializationType.Child);
			data.Add(_id, "Id", SerializationType.Child);
			data.Add(_name, "Name", SerializationType.Child);
			data.Add(_calculationData, "CalculationData", SerializationType.Child);
			data.AddValueType( CabinetOrientation, "CabinetOrientation");
		}

		/// <summary>
		/// Subscribes to the scenes, which the deserialization constructors leave unregistered.
		/// Data from reader versions below 50 also has localized norm names turned into norm keys
		/// and gets a check date of today when none is present.
		/// </summary>
		public void OnActivated(IReader reader)
		{
			RegisterSubChanged(true, _scheme, "Scheme");
			RegisterSubChanged(true, _threePoleScheme, "ThreePoleScheme");
			RegisterSubChanged(true, _model, "Model");
			if (reader.Version < 50 && Cabinet != null)
			{
				NotifyChangeList<string> norms = Cabinet.Value<NotifyChangeList<string>>(Helper.NormListProperty);
				if (!norms.IsNullOrEmpty())
				{
					// Maps each norm key to its display name in every usable culture, so a stored
					// name in any of those languages can be matched back to its key.
					Dictionary<string, HashSet<string>> dictionary = new Dictionary<string, HashSet<string>>();
					foreach (string item in NormListViewModel.CreateAllNormsList())
					{
						HashSet<string> hashSet = new HashSet<string>();
						foreach (CultureInfo usableCulture in CultureSelector.Instance.UsableCultures)
						{
							hashSet.Add(Resources.ResourceManager.GetString("Norm_" + item + "_Name", usableCulture));
						}
						dictionary[item] = hashSet;
					}
					using (norms.SuppressChangeNotifications())
					{
						for (int i = 0; i < norms.Count; i++)
						{
							foreach (KeyValuePair<string, HashSet<string>> entry in dictionary)
							{
								if (entry.Value.Contains(norms[i]))
								{
									norms[i] = entry.Key;
								}
							}
						}
					}
				}
				if (!Cabinet.Contains(Helper.CheckDateProperty))
				{
					Cabinet.SetValueFast(Helper.CheckDateProperty, DateTime.Today);
				}
			}
		}

		/// <summary>
		/// The first change to any property other than "Id" sets the suppression flag and then
		/// regenerates `Id`. Setting the flag first keeps the "Id" change that follows from
		/// starting another regeneration.
		/// </summary>
		protected override void DoOnPropertyChanged(System.ComponentModel.PropertyChangedEventArgs e)
		{
			base.DoOnPropertyChanged(e);
			if (e.SinglePropertyName() != "Id" && !SupressIdRegeneration)
			{
				SupressIdRegeneration = true;
				UpdateId();
			}
		}

		/// <summary>
		/// Scene changes that add a node tagged with a product regenerate that product's position.
		/// Cable changes recalculate the temperature data. Changes to the cabinet list keep the
		/// content in the first cabinet, and nested property changes whose name ends in "Prefix" or
		/// "Position" refresh that product's position appearance.
		/// </summary>
		protected override void OnSubChanged(object sender, EventArgs e, object data)
		{
			base.OnSubChanged(sender, e, data);
			if (sender == _scheme || sender == _threePoleScheme || sender == _model)
			{
				EventArgs eventArgs = e.Arguments().Last();
				if (eventArgs is IndexedItemsChangedEventArgs<int> nodeChange && nodeChange.NewValue is ISceneNode<Vector2> node && node.Tag is Product tag)
				{
					Helper.GeneratePosition(this, tag, null);
				}
				return;
			}
			if (sender != _cabinets)
			{
				if (sender == _cables)
				{
					CalculationsData.Calculate();
				}
				return;
			}
			if (e is IndexedItemsChangedEventArgs<int> cabinetsChange)
			{
				// The first cabinet was removed, so its content moves to the cabinet now at index
				// 0.
				if (cabinetsChange.Change == ItemsChanges.Remove && cabinetsChange.OldIndex == 0)
				{
					Product oldCabinet = cabinetsChange.OldValue as Product;
					Product newCabinet = _cabinets[0];
					MoveCabinetContent(oldCabinet, newCabinet);
				}
				else if (cabinetsChange.Change == ItemsChanges.Add && cabinetsChange.NewIndex == 0 && _cabinets.Count > 1)
				{
					Product replacedCabinet = _cabinets[1];
					Product addedCabinet = _cabinets[0];
					MoveCabinetContent(replacedCabinet, addedCabinet);
				}
				else if (cabinetsChange.Change == ItemsChanges.Move && cabinetsChange.NewIndex == 0)
				{
					Product previousFirstCabinet = _cabinets[1];
					Product movedCabinet = _cabinets[0];
					MoveCabinetContent(previousFirstCabinet, movedCabinet);
				}
				return;
			}
			EventArgs lastArguments = e.Arguments().Last();
			if (lastArguments is LorsaRa.Common.Events.PropertyChangedEventArgs)
			{
				string propertyName = (lastArguments as LorsaRa.Common.Events.PropertyChangedEventArgs).PropertyName;
				if ((propertyName.EndsWith("Prefix") || propertyName.EndsWith("Position")) && e.SubSenders().OfType<Product>().LastOrDefault() is Product product)
				{
					product.UpdateProductPositionAppearance();
				}
			}
		}
	}
    
}
