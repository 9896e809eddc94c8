using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Media.Media3D;
using LorsaRa.Common;
using LorsaRa.Common.Documents;
using LorsaRa.Common.UserSettings;
using LorsaRa.Common.XML;
using LorsaRa.UI.WPF.MVVM;
using LorsaRa.UI.WPF.UserSettings;

namespace LorsaRa.UI.WPF
{
	/// <summary>
	/// Window, template and visual-tree helpers over WPF's own API.
	/// </summary>
	public static partial class Helper
	{
		/// <summary>Inherited read-only flag; controls add themselves as owners.</summary>
		public static readonly DependencyProperty IsReadOnlyProperty = DependencyProperty.RegisterAttached("IsReadOnly", typeof(bool), typeof(Helper),
			new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.Inherits));

		public static bool GetIsReadOnly(DependencyObject d) => (bool)d.GetValue(IsReadOnlyProperty);
		public static void SetIsReadOnly(DependencyObject d, bool value) => d.SetValue(IsReadOnlyProperty, value);

		#region Windows

		public static T CreateWindow<T>(object content, Window owner = null, bool showInTaskbar = true, double left = 0, double top = 0,
			ResizeMode resizeMode = ResizeMode.CanResize, WindowStyle windowStyle = WindowStyle.SingleBorderWindow,
			SizeToContent sizeToContent = SizeToContent.WidthAndHeight, WindowStartupLocation startupLocation = WindowStartupLocation.CenterOwner) where T : Window, new()
		{
			return CreateWindow<T>(content, null, null, owner, showInTaskbar, left, top, resizeMode, windowStyle, sizeToContent, startupLocation);
		}

		public static T CreateWindow<T>(object content, string title, ImageSource icon = null, Window owner = null, bool showInTaskbar = true, double left = 0, double top = 0,
			ResizeMode resizeMode = ResizeMode.CanResize, WindowStyle windowStyle = WindowStyle.SingleBorderWindow,
			SizeToContent sizeToContent = SizeToContent.WidthAndHeight, WindowStartupLocation startupLocation = WindowStartupLocation.CenterOwner) where T : Window, new()
		{
			T window = new T
			{
				Content = content,
				ShowInTaskbar = showInTaskbar,
				ResizeMode = resizeMode,
				WindowStyle = windowStyle,
				SizeToContent = sizeToContent,
				Left = left,
				Top = top,
			};
			if (title != null)
				window.Title = title;
			if (icon != null)
				window.Icon = icon;
			// A window can only be owned by a window that has been shown.
			if (owner != null && owner != window && owner.IsLoaded)
				window.Owner = owner;
			window.WindowStartupLocation = window.Owner == null && startupLocation == WindowStartupLocation.CenterOwner ? WindowStartupLocation.CenterScreen : startupLocation;
			return window;
		}

		/// <summary>The active window of the application, else its main window.</summary>
		public static Window GetCurrentWindow()
		{
			Application app = Application.Current;
			if (app == null)
				return null;
			return app.Windows.OfType<Window>().FirstOrDefault(w => w.IsActive) ?? app.MainWindow;
		}

		public static Window GetWindow(string name)
		{
			return Application.Current?.Windows.OfType<Window>().FirstOrDefault(w => w.Name == name);
		}

		/// <summary>
		/// Closes the window whose content the element is, with the dialog result when it is shown
		/// as a dialog; false when no window hosts the element so.
		/// </summary>
		public static bool CloseParentWindow(DependencyObject element, bool? result)
		{
			Window window = element.FindParent<Window>();
			if (window == null || window.Content != element)
				return false;
			if (result.HasValue)
			{
				try
				{
					window.DialogResult = result;
					return true;
				}
				catch (InvalidOperationException)
				{
					// not shown as a dialog
				}
			}
			window.Close();
			return true;
		}

		/// <summary>Working area, in device-independent units, of the screen that shows the window.</summary>
		public static Rect GetScreenBounds(Window window)
		{
			if (window == null)
				return SystemParameters.WorkArea;
			var area = System.Windows.Forms.Screen.FromHandle(new WindowInteropHelper(window).Handle).WorkingArea;
			Matrix m = PresentationSource.FromVisual(window)?.CompositionTarget.TransformFromDevice ?? Matrix.Identity;
			return new Rect(m.Transform(new Point(area.Left, area.Top)), m.Transform(new Point(area.Right, area.Bottom)));
		}

		/// <summary>The ViewHost showing the view model: its own, else the first found in the open windows.</summary>
		public static ViewHost FindViewHost(object viewModel)
		{
			if ((viewModel as LorsaRa.Common.MVVM.IViewModelWithViewHost)?.ViewHost is ViewHost viewHost)
				return viewHost;
			return Application.Current?.Windows.OfType<Window>()
				.Select(w => w.FindChild<ViewHost>(v => v.ViewModel == viewModel))
				.FirstOrDefault(v => v != null);
		}

		private static readonly Dictionary<DocumentsViewModel, ExitEventHandler> s_exitHandlers = new Dictionary<DocumentsViewModel, ExitEventHandler>();

		/// <summary>
		/// Adds (register true) or removes the handlers by which the documents are closed with the
		/// main window and the application.
		/// </summary>
		public static void RegisterCloseHandlers(bool register, Application application, DocumentsViewModel documentsViewModel)
		{
			Window mainWindow = application.MainWindow;
			if (mainWindow != null)
				mainWindow.Closing -= documentsViewModel.OnMainWindowClosing;
			if (s_exitHandlers.TryGetValue(documentsViewModel, out ExitEventHandler exit))
			{
				application.Exit -= exit;
				s_exitHandlers.Remove(documentsViewModel);
			}
			if (!register)
				return;
			if (mainWindow != null)
				mainWindow.Closing += documentsViewModel.OnMainWindowClosing;
			exit = (s, e) => documentsViewModel.OnApplicationExit();
			s_exitHandlers[documentsViewModel] = exit;
			application.Exit += exit;
		}

		/// <summary>Fills ApplicationInfo and the machine values it leaves to the host.</summary>
		public static void InitAppInfo()
		{
			ApplicationInfo.Init(Environment.GetCommandLineArgs().Skip(1).ToArray());
			// Named from the program's own assembly; an unnamed ApplicationInfo counts as a unit test (IsUnitTest).
			ApplicationInfo.Instance.Name = ApplicationInfo.Instance.Assembly.GetCustomAttribute<AssemblyProductAttribute>()?.Product;
			ApplicationInfo.Instance.Description = ApplicationInfo.Instance.Assembly.GetCustomAttribute<AssemblyDescriptionAttribute>()?.Description;
			ApplicationInfo.OSVersion = Environment.OSVersion.VersionString;
			ApplicationInfo.CLRVersion = Environment.Version.ToString();
			ApplicationInfo.ProcessorCount = Environment.ProcessorCount;
			var info = new Microsoft.VisualBasic.Devices.ComputerInfo();
			ApplicationInfo.AvailablePhysicalMemory = info.AvailablePhysicalMemory;
			ApplicationInfo.TotalPhysicalMemory = info.TotalPhysicalMemory;
			ApplicationInfo.AvailableVirtualMemory = info.AvailableVirtualMemory;
			ApplicationInfo.TotalVirtualMemory = info.TotalVirtualMemory;
		}

		/// <summary>Puts the selected culture into the user settings, under "CultureSelector".</summary>
		public static void StoreCultureSelectorData()
		{
			if (AppInitialization.Instance == null || CultureSelector.Instance?.Culture == null)
				return;
			AppInitialization.Instance.UserSettings["CultureSelector"] = new IUserSettings[] { new ValueUserSettings<string>("Culture", CultureSelector.Instance.Culture.Name) };
		}

		#endregion

		#region XML

		public static void AddXMLActivators(int version, IDictionary<string, IObjectActivator> activators, IDictionary<string, IXmlParser> parsers)
		{
			activators[typeof(ColumnsSizeUserSettings).ToString()] = new ColumnsSizeUserSettings.Activator();
			activators[typeof(GridSettings).ToString()] = new GridSettings.Activator();
			activators[typeof(PropertyTableSettings).ToString()] = new PropertyTableSettings.Activator();
			activators[typeof(ToolBarTraySettings).ToString()] = new ToolBarTraySettings.Activator();
			activators[typeof(ImageData).ToString()] = new XML.PngImageSourceActivator();
			activators[typeof(GridLength).ToString()] = new DelegateActivator<GridLength>(data =>
				new GridLength((double)data.GetPropertyValue(nameof(GridLength.Value)), (GridUnitType)data.GetPropertyValue(nameof(GridLength.GridUnitType))), null);
			activators[typeof(DataGridLength).ToString()] = new DelegateActivator<DataGridLength>(data =>
				new DataGridLength((double)data.GetPropertyValue(nameof(DataGridLength.Value)), (DataGridLengthUnitType)data.GetPropertyValue(nameof(DataGridLength.UnitType))), null);
			LorsaRa.Common.XML.Helper.AddArrayActivator<GridLength>(activators);
			LorsaRa.Common.XML.Helper.AddDictionaryActivator<string, DataGridLength>(activators);
			LorsaRa.Common.XML.Helper.AddEnumParser<GridUnitType>(parsers);
			LorsaRa.Common.XML.Helper.AddEnumParser<DataGridLengthUnitType>(parsers);
		}

		public static void AddXMLSerializators(IWriter writer)
		{
			writer.Serializators[typeof(GridLength)] = new DelegateSerializator<GridLength>((length, data) =>
			{
				data.AddValueType(length.Value, nameof(GridLength.Value));
				data.AddValueType(length.GridUnitType, nameof(GridLength.GridUnitType));
			});
			writer.Serializators[typeof(DataGridLength)] = new DelegateSerializator<DataGridLength>((length, data) =>
			{
				data.AddValueType(length.Value, nameof(DataGridLength.Value));
				data.AddValueType(length.UnitType, nameof(DataGridLength.UnitType));
			});
			LorsaRa.Common.XML.Helper.AddEnumXmlWriter<GridUnitType>(writer);
			LorsaRa.Common.XML.Helper.AddEnumXmlWriter<DataGridLengthUnitType>(writer);
		}

		#endregion

		#region Templates

		public static DataTemplate FindDataTemplate(Type type, string key)
		{
			return Application.Current?.TryFindResource(new ComponentResourceKey(type, key)) as DataTemplate;
		}

		public static DataTemplate CreateTemplate<TControl>(DependencyProperty property, BindingBase binding) where TControl : DependencyObject
		{
			FrameworkElementFactory factory = new FrameworkElementFactory(typeof(TControl));
			factory.SetBinding(property, binding);
			return new DataTemplate { VisualTree = factory };
		}

		public static DataTemplate CreateTemplate<TControl>(DependencyProperty property, string path) where TControl : DependencyObject
		{
			return CreateTemplate<TControl>(property, new Binding(path));
		}

		public static DataTemplate CreateTemplate<TData, TControl>(DependencyProperty property, BindingBase binding) where TControl : DependencyObject
		{
			DataTemplate template = CreateTemplate<TControl>(property, binding);
			template.DataType = typeof(TData);
			return template;
		}

		public static DataTemplate CreateTemplate<TData, TControl>(DependencyProperty property, string path) where TControl : DependencyObject
		{
			return CreateTemplate<TData, TControl>(property, new Binding(path));
		}

		/// <summary>Adds a template for TData that shows it in a TControl bound on path.</summary>
		public static void AddTemplate<TData, TControl>(ResourceDictionary resources, DependencyProperty property, string path) where TControl : DependencyObject
		{
			Add(resources, CreateTemplate<TData, TControl>(property, path));
		}

		/// <summary>Adds a template under its DataType.</summary>
		public static void Add(ResourceDictionary resources, DataTemplate template)
		{
			resources[template.DataTemplateKey] = template;
		}

		/// <summary>Adds a template for the type in the context (see ContextualDataTemplateKey).</summary>
		public static void Add(ResourceDictionary resources, DataTemplate template, object context, Type type)
		{
			resources[new ContextualDataTemplateKey(type, context)] = template;
		}

		public static void Add(ResourceDictionary resources, DataTemplate template, object context, IEnumerable<Type> types)
		{
			foreach (Type type in types)
				Add(resources, template, context, type);
		}

		/// <summary>
		/// Creates the template's content with the data context; with updateBindings the bindings
		/// are evaluated at once, as content outside a shown tree needs it (reports, flow documents).
		/// </summary>
		public static object LoadTemplatedContentWithBindings(this DataTemplate template, object dataContext, bool updateBindings)
		{
			DependencyObject content = template.LoadContent();
			if (content is FrameworkElement fe)
				fe.DataContext = dataContext;
			else if (content is FrameworkContentElement fce)
				fce.DataContext = dataContext;
			if (updateBindings)
			{
				// A binding made while the content had no DataContext waits for the binding engine's
				// next dispatcher run, and UpdateTarget does nothing to it; set again now that the
				// DataContext is there, it takes its value at once.
				foreach (DependencyObject d in new[] { content }.Concat(LogicalDescendants(content)).ToArray())
				{
					var bindings = new List<KeyValuePair<DependencyProperty, BindingBase>>();
					LocalValueEnumerator values = d.GetLocalValueEnumerator();
					while (values.MoveNext())
					{
						BindingExpressionBase expression = BindingOperations.GetBindingExpressionBase(d, values.Current.Property);
						if (expression != null)
							bindings.Add(new KeyValuePair<DependencyProperty, BindingBase>(values.Current.Property, expression.ParentBindingBase));
					}
					foreach (var binding in bindings)
						BindingOperations.SetBinding(d, binding.Key, binding.Value);
				}
			}
			return content;
		}

		private static IEnumerable<DependencyObject> LogicalDescendants(DependencyObject d)
		{
			foreach (DependencyObject child in LogicalTreeHelper.GetChildren(d).OfType<DependencyObject>())
			{
				yield return child;
				foreach (DependencyObject grandChild in LogicalDescendants(child))
					yield return grandChild;
			}
		}

		#endregion

		#region Controls

		public static void SetSize(this FrameworkElement element, Size size)
		{
			element.Width = size.Width;
			element.Height = size.Height;
		}

		/// <summary>Two-way binds the property to the path of the data context; SourceUpdated is raised.</summary>
		public static void SetValueBinding(this FrameworkElement target, DependencyProperty property, string path)
		{
			target.SetBinding(property, new Binding(path)
			{
				Mode = BindingMode.TwoWay,
				NotifyOnSourceUpdated = true,
				ValidatesOnExceptions = true,
			});
		}

		/// <summary>True when the element or one of its visual children has a validation error.</summary>
		public static bool HasValidationErrors(DependencyObject element)
		{
			return Validation.GetHasError(element) || VisualChildren(element).Any(c => Validation.GetHasError(c) || HasValidationErrors(c));
		}

		public static string GetGestureText(InputGesture gesture)
		{
			if (gesture is KeyGesture keyGesture)
			{
				string text = keyGesture.GetDisplayStringForCulture(CultureInfo.CurrentCulture);
				return String.IsNullOrEmpty(text) ? (string)new KeyGestureConverter().ConvertTo(null, CultureInfo.CurrentCulture, keyGesture, typeof(string)) : text;
			}
			if (gesture is MouseGesture mouseGesture)
				return mouseGesture.GetDisplayStringForCulture(CultureInfo.CurrentCulture);
			return gesture?.ToString();
		}

		#endregion

		#region Visual tree

		private static IEnumerable<DependencyObject> VisualChildren(DependencyObject d)
		{
			if (!(d is Visual || d is Visual3D))
				yield break;
			int count = VisualTreeHelper.GetChildrenCount(d);
			for (int i = 0; i < count; i++)
				yield return VisualTreeHelper.GetChild(d, i);
		}

		private static IEnumerable<DependencyObject> TreeChildren(DependencyObject d, bool logicalTree)
		{
			return logicalTree ? LogicalTreeHelper.GetChildren(d).OfType<DependencyObject>() : VisualChildren(d);
		}

		/// <summary>
		/// The children in the logical tree (logicalTree true) or the visual one (false); by default
		/// the visual children of visuals and the logical children of content elements, with
		/// bothTrees the logical children of visuals too.
		/// </summary>
		public static IEnumerable<DependencyObject> Children(this DependencyObject d, bool bothTrees = false, bool? logicalTree = null)
		{
			bool visual = d is Visual || d is Visual3D;
			IEnumerable<DependencyObject> children = TreeChildren(d, logicalTree ?? !visual);
			return bothTrees && logicalTree == null && visual ? children.Union(TreeChildren(d, true)) : children;
		}

		/// <summary>All descendants (see Children), each once.</summary>
		public static IEnumerable<DependencyObject> AllChildren(this DependencyObject d, bool bothTrees = false)
		{
			HashSet<DependencyObject> seen = new HashSet<DependencyObject> { d };
			Stack<DependencyObject> stack = new Stack<DependencyObject>(d.Children(bothTrees).Reverse());
			while (stack.Count > 0)
			{
				DependencyObject item = stack.Pop();
				if (!seen.Add(item))
					continue;
				yield return item;
				foreach (DependencyObject child in item.Children(bothTrees).Reverse())
					stack.Push(child);
			}
		}

		public static IEnumerable<DependencyObject> ThisAndAllChildren(this DependencyObject d, bool bothTrees = false)
		{
			return new[] { d }.Concat(d.AllChildren(bothTrees));
		}

		/// <summary>
		/// The visual parent, else the logical one (content elements); the child of a popup has the
		/// popup as parent, which its visual tree does not reach.
		/// </summary>
		public static DependencyObject GetParent(DependencyObject d)
		{
			if (d is FrameworkElement fe && fe.Parent is System.Windows.Controls.Primitives.Popup popup)
				return popup;
			DependencyObject parent = (d is Visual || d is Visual3D) ? VisualTreeHelper.GetParent(d) : null;
			return parent ?? LogicalTreeHelper.GetParent(d);
		}

		public static IEnumerable<DependencyObject> Parents(this DependencyObject d)
		{
			for (DependencyObject p = GetParent(d); p != null; p = GetParent(p))
				yield return p;
		}

		public static T FindParent<T>(this DependencyObject d) where T : DependencyObject
		{
			return d?.Parents().OfType<T>().FirstOrDefault();
		}

		/// <summary>
		/// The element itself or its nearest parent the predicate holds for; unlike the typed overload, and
		/// as LorsaRa.Common.Helper.FindParent's predicate overload does, the element itself is tried first.
		/// </summary>
		public static DependencyObject FindParent(this DependencyObject d, Predicate<DependencyObject> predicate)
		{
			return d == null ? null : new[] { d }.Concat(d.Parents()).FirstOrDefault(p => predicate(p));
		}

		/// <summary>Depth-first search of the children; the source itself counts with includeSelf.</summary>
		public static DependencyObject FindChild(this DependencyObject source, Predicate<DependencyObject> predicate, bool includeSelf = false, bool logicalTree = false)
		{
			if (source == null)
				return null;
			if (includeSelf && predicate(source))
				return source;
			foreach (DependencyObject child in TreeChildren(source, logicalTree))
			{
				DependencyObject found = FindChild(child, predicate, true, logicalTree);
				if (found != null)
					return found;
			}
			return null;
		}

		public static DependencyObject FindChild(this DependencyObject source, string name, bool includeSelf = false, bool logicalTree = false)
		{
			return FindChild(source, d => (d as FrameworkElement)?.Name == name || (d as FrameworkContentElement)?.Name == name, includeSelf, logicalTree);
		}

		public static T FindChild<T>(this DependencyObject source, bool includeSelf = false, bool logicalTree = false) where T : DependencyObject
		{
			return FindChild(source, d => d is T, includeSelf, logicalTree) as T;
		}

		public static T FindChild<T>(this DependencyObject source, Predicate<T> predicate) where T : DependencyObject
		{
			return FindChild(source, d => d is T t && (predicate == null || predicate(t))) as T;
		}

		public static T FindDirectVisualChild<T>(this DependencyObject source) where T : DependencyObject
		{
			return VisualChildren(source).OfType<T>().FirstOrDefault();
		}

		/// <summary>All visual descendants; the children of those the leaf filter accepts are skipped.</summary>
		public static IEnumerable<DependencyObject> AllChildrenWithLeafFilter(this DependencyObject source, Predicate<DependencyObject> leafFilter)
		{
			foreach (DependencyObject child in VisualChildren(source))
			{
				yield return child;
				if (leafFilter != null && leafFilter(child))
					continue;
				foreach (DependencyObject descendant in AllChildrenWithLeafFilter(child, leafFilter))
					yield return descendant;
			}
		}

		#endregion
	}
}
