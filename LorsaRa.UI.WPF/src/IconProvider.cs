/*
 * Icons are kept in a single shared provider as one name-to-image table per pixel size, and each
 * entry is either loaded lazily or already in memory. InitBitmapIcons reads an assembly's compiled
 * resource table and registers image files found by their key pattern. Each InitResourceIcons
 * overload registers images from resource keys. Every loader ends in SetIcon, which replaces any
 * entry with the same name and size and drops the cached property list. Lookups come from code,
 * from the converters in bindings and from the per-icon property descriptors; all of them go
 * through GetIcon, which tries the exact size, then the -1 slot, then records the miss and
 * optionally tries a default name.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Reflection;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Data;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Controls;
using System.Resources;
using System.Text.RegularExpressions;

using LorsaRa.Common;
using LorsaRa.Common.WPF;


namespace LorsaRa.UI.WPF
{
    /// <summary>
    /// Central icon store keyed by size, then by case-insensitive name; size -1 holds icons that
    /// fit any size. As a type descriptor it exposes each icon as a property named "name_size" for
    /// bindings.
    /// </summary>
    public class IconProvider : ICustomTypeDescriptor 
    {
        /// <summary>
        /// Loads a packed image file from an assembly on first use and freezes it so it can be
        /// shared across threads.
        /// </summary>
        private class LazyImageResourceFile : IValue<ImageSource>
        {
            /// <summary>
            /// Null until the first GetValue; after that it holds the frozen image that every later
            /// call returns.
            /// </summary>
            private ImageSource _imageSource;
            private AssemblyName _assemblyName;
            private String _imageName;

            public LazyImageResourceFile(AssemblyName assemblyName, String imageName)
            {
                _assemblyName = assemblyName;
                _imageName = imageName;
            }
            
            public ImageSource Value
            {
                get
                {
                    return GetValue(null);
                }
            }

            public ImageSource GetValue(ImageSource defaultValue)
            {
                // If the BitmapImage constructor throws, nothing is cached, so the next call tries
                // the load again.
                if (_imageSource == null)
                {
                    // _imageName is the full resource key found by InitBitmapIcons, so the URI
                    // points at that exact packed file.
                    Uri uri = PackStreamHelper.CreateApplicationUri(_imageName, _assemblyName, false, false);
					_imageSource = new BitmapImage(uri);
                    // Checked first because Freeze throws on a source that cannot be frozen.
                    if (_imageSource.CanFreeze)
                    {
                        _imageSource.Freeze();
                    }
                }
                return _imageSource;
            }
        }

        /// <summary>
        /// Looks the image up in application resources on first use; a key that is missing or not
        /// an ImageSource leaves it null, and CanFreeze then throws.
        /// </summary>
        private class LazyImageResource : IValue<ImageSource>
		{
			private ImageSource _imageSource;
			private ComponentResourceKey _resourceKey;

			public LazyImageResource(ComponentResourceKey resourceKey)
			{
				_resourceKey = resourceKey;
			}

			public ImageSource Value
			{
				get
				{
					return GetValue(null);
				}
			}

			public ImageSource GetValue(ImageSource defaultValue)
			{
				if (_imageSource == null)
				{
					// Needs a running WPF Application, since Application.Current supplies the
					// resource lookup.
					_imageSource = Application.Current.FindResource(_resourceKey) as ImageSource;
					if (_imageSource.CanFreeze)
					{
						_imageSource.Freeze();
					}
				}
				return _imageSource;
			}
		}

        /// <summary>
        /// Wraps an image that is already loaded, so nothing is deferred; it is stored as given and
        /// GetIcon freezes it on first retrieval if it can be frozen.
        /// </summary>
        public class ImageSourceValue : IValue<ImageSource>
        {
            public ImageSourceValue(ImageSource source)
            {
                Value = source;
            }

            public ImageSource Value { get; private set; }

            public ImageSource GetValue(ImageSource defaultValue)
            {
                return Value;
            }
        }


        /// <summary>
        /// The bound value is the icon name and the converter parameter is the size; any value that
        /// is not a string converts to null.
        /// </summary>
        public class StringToImageSourceConverter : IValueConverter
        {
            public static readonly StringToImageSourceConverter Instance = new StringToImageSourceConverter();

            public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
            {
                if (!(value is string))
                {
                    return null;
                }

                // No default icon name is passed, so an unknown name gives null, or throws when
                // ThrowExceptionWhenGetUnknownIcon is set.
                return IconProvider.Instance.GetIcon(value as string, ParameterToSize(parameter), null);
            }

            public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
            {
                throw new NotSupportedException();
            }

            /// <summary>
            /// Null or other types give -1, the any-size slot; a non-numeric string throws
            /// FormatException.
            /// </summary>
            internal static int ParameterToSize(object parameter)
            {
                // For example, "24" and the Int32 24 both give 24, while a double 24.0 is neither
                // type and gives -1.
                int size = -1;
                if (parameter is Int32)
                {
                    size = (int)parameter;
                }
                else if (parameter is string)
                {
                    size = int.Parse(parameter as string);
                }
                return size;
            }
        }


        public class ImageSourceMultiConverter : IMultiValueConverter
        {
            public static readonly ImageSourceMultiConverter Instance = new ImageSourceMultiConverter();

            public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
            {
                // values[0] is the name and values[1] the size; a non-string name becomes null,
                // for which GetIcon returns null.
                String icoName = values[0] as string;
                int size = StringToImageSourceConverter.ParameterToSize(values[1]);
                return IconProvider.Instance.GetIcon(icoName, size, null);
            }

            public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
            {
                throw new NotSupportedException();
            }
        }

        public class StringToImageConverter : IValueConverter
        {
            public static readonly StringToImageConverter Instance = new StringToImageConverter();

            public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
            {
                // Reuses the string converter so that lookup and size parsing behave the same in
                // both converters.
                ImageSource source = StringToImageSourceConverter.Instance.Convert(value, typeof(ImageSource), parameter, culture) as ImageSource;

                if (source == null)
                {
                    return null;
                }
                // A negative size, such as -1, leaves Width and Height unset so the image keeps its natural size.
                int size = StringToImageSourceConverter.ParameterToSize(parameter);
                double extent = size < 0 ? double.NaN : size;

                // A new Image is built on every conversion because one element can have only one
                // visual parent.
                return new Image
                {
                    Source = source,
                    Width = extent,
                    Height = extent
                };
            }

            public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
            {
                throw new NotSupportedException();
            }
        }

    
        /// <summary>
        /// Read-only property for one icon, whose name encodes the icon name and the size; reading
        /// it calls GetIcon with no default name.
        /// </summary>
        public class Descriptor : PropertyDescriptor
        {
            private String _name;
            private int _size;

            public Descriptor(String name) : base(name, null)
            {
                // Splits at the last underscore, so "arrow_up_16" gives name "arrow_up" and size
                // 16; a name without an underscore throws.
                int index = name.LastIndexOf("_");
                // The post-increment moves index past the underscore; for "arrow_up_16" index is
                // 8, the name is the first 8 characters and the size comes from Substring(9, 2),
                // which is "16".
                _name = name.Substring(0, index++);
                // The any-size slot round-trips as well, since "save_-1" splits at the last
                // underscore and int.Parse("-1") gives -1.
                _size = int.Parse(name.Substring(index, name.Length - index));
            }

            public override Type ComponentType
            {
                get
                {
                    return typeof(IconProvider);
                }
            }

            public override bool IsReadOnly
            {
                get { return true; }
            }

            public override Type PropertyType
            {
                get { return typeof(ImageSource); }
            }

            public override bool CanResetValue(object component)
            {
                return false;
            }

            public override object GetValue(object component)
            {
                // The component is the provider returned by GetPropertyOwner.
                return (component as IconProvider).GetIcon(_name, _size);
            }

            public override void ResetValue(object component)
            {
                throw new NotSupportedException();
            }

            public override void SetValue(object component, object value)
            {
                throw new NotSupportedException();
            }

            public override bool ShouldSerializeValue(object component)
            {
                return false;
            }
        }


		/// <summary>
		/// The constructor is private, so this instance is the only one, and the converters always
		/// look icons up here.
		/// </summary>
		public static readonly IconProvider Instance = new IconProvider();

        //
        // Свойства
        //
        
        private Dictionary<int, Dictionary<String, IValue<ImageSource>>> _icons; // хранится набор словарей с иконками различных типов
        /// <summary>
        /// Null means the list must be rebuilt on the next GetProperties call.
        /// </summary>
        private PropertyDescriptorCollection _iconDescriptors;

        private IconProvider()
        {
            _icons = new Dictionary<int, Dictionary<String, IValue<ImageSource>>>();
			// Records every name and size that was asked for but not found, for diagnostics.
			UnknownIcons = new Dictionary<String, HashSet<int>>();
        }

        /// <summary>
        /// False by default; when true, a failed lookup throws from GetIcon after the miss has been
        /// recorded.
        /// </summary>
        public bool ThrowExceptionWhenGetUnknownIcon { get; set; }

        /// <summary>
        /// Keyed with the default, case-sensitive comparer, unlike the icon tables, so "Save" and
        /// "save" are recorded separately.
        /// </summary>
        public Dictionary<String, HashSet<int>> UnknownIcons { get; private set; }

        #region ICustomTypeDescriptor implementation

        /// <summary>
        /// Apart from the properties, every member defers to the standard type description of
        /// IconProvider.
        /// </summary>
        AttributeCollection ICustomTypeDescriptor.GetAttributes()
        {
            return TypeDescriptor.GetAttributes(this.GetType());
        }

        string ICustomTypeDescriptor.GetClassName()
        {
            return TypeDescriptor.GetClassName(this.GetType());
        }

        string ICustomTypeDescriptor.GetComponentName()
        {
            return null;
        }

        TypeConverter ICustomTypeDescriptor.GetConverter()
        {
            return TypeDescriptor.GetConverter(this.GetType());
        }

        EventDescriptor ICustomTypeDescriptor.GetDefaultEvent()
        {
            return TypeDescriptor.GetDefaultEvent(this.GetType());
        }

        PropertyDescriptor ICustomTypeDescriptor.GetDefaultProperty()
        {
            return TypeDescriptor.GetDefaultProperty(this.GetType());
        }

        object ICustomTypeDescriptor.GetEditor(Type editorBaseType)
        {
            return TypeDescriptor.GetEditor(this.GetType(), editorBaseType);
        }

        EventDescriptorCollection ICustomTypeDescriptor.GetEvents(Attribute[] attributes)
        {
            return TypeDescriptor.GetEvents(this.GetType(), attributes);
        }

        EventDescriptorCollection ICustomTypeDescriptor.GetEvents()
        {
            return ((ICustomTypeDescriptor)this).GetEvents(null);
        }

        PropertyDescriptorCollection ICustomTypeDescriptor.GetProperties(Attribute[] attributes)
        {
            // The attribute filter is ignored; the same list of icon properties is returned.
            return ((ICustomTypeDescriptor)this).GetProperties();
        }

        PropertyDescriptorCollection ICustomTypeDescriptor.GetProperties()
        {
            if (_iconDescriptors == null)
            {
                // Built once and cached; SetIcon and Clear drop the cache so the next call
                // rebuilds it. AddAliases does not drop it, so aliases appear only after the next
                // rebuild.
                PropertyDescriptor[] descriptors = new PropertyDescriptor[_icons.Sum(i => i.Value.Count)];
                int index = 0;
                foreach (KeyValuePair<int, Dictionary<String, IValue<ImageSource>>> item in _icons)
                {
                    foreach (KeyValuePair<String, IValue<ImageSource>> icon in item.Value)
                    {
                        // An icon "save" stored at size 16 becomes "save_16", and at the any-size
                        // slot "save_-1".
                        descriptors[index++] = new Descriptor(icon.Key + "_" + item.Key);
                    }
                }
                _iconDescriptors = new PropertyDescriptorCollection(descriptors);
            }
            return _iconDescriptors;
        }
   
        /// <summary>
        /// Returning the provider makes it the component that Descriptor.GetValue receives.
        /// </summary>
        object ICustomTypeDescriptor.GetPropertyOwner(PropertyDescriptor pd)
        {
            return this;
        }

        #endregion

        //
        // Методы
        //
        public void InitBitmapIcons(Assembly asm, string resourcePrefix)
        {
            AssemblyName asmName = asm.GetName();

            // A missing resource table makes GetManifestResourceStream return null, and the
            // ResourceReader constructor then throws.
            string resName = asmName.Name + ".g.resources";
            // Matches keys such as prefix + "16/save.png": group 2 is the size and group 4 the
            // name. The prefix goes into the pattern without escaping.
            Regex regex = new Regex("^(" + resourcePrefix + ")([0-9]+)(/)([a-zA-Z0-9]+)(.png|.jpg|.bmp)$");
            // Only names made of letters and digits match, so files whose names contain an
            // underscore or a hyphen are skipped.
            using (Stream stream = asm.GetManifestResourceStream(resName))
            {
                using (ResourceReader reader = new ResourceReader(stream))
                {
                    foreach (DictionaryEntry resEntry in reader)
                    {
                        String key = (string)resEntry.Key;
                        Match match = regex.Match(key);
                        if (match.Success)
                        {
                            int size = int.Parse(match.Groups[2].Value);
                            String name = match.Groups[4].Value;
                            // The full key is kept so the file can be addressed later; nothing is
                            // decoded until the icon is first requested.
                            SetIcon(name, size, new LazyImageResourceFile(asmName, key));
                        }
                    }
                }
            }
        }

        public void InitResourceIcons(Type typeInTargetAssembly, IList<String> iconNames, params int[] iconSizes)
        {
            // With no sizes given, the icons are stored only in the any-size (-1) slot.
            if (iconSizes == null || iconSizes.Length == 0)
            {
                iconSizes = new int[] { -1 };
            }

            foreach (String iconName in iconNames)
            {
                // One lazy resource is shared across all sizes, so it is loaded only once.
                LazyImageResource res = new LazyImageResource(new ComponentResourceKey(typeInTargetAssembly, iconName));
                foreach (int iconSize in iconSizes)
                {
                    SetIcon(iconName, iconSize, res);
                }
            }
        }

        public void InitResourceIcons(ResourceDictionary resourceDictionary, int iconSize)
        {
            // Keys of other types, non-string resource ids and values that are not ImageSource are
            // skipped without a message.
            foreach (ComponentResourceKey key in resourceDictionary.Keys.OfType<ComponentResourceKey>())
            {
                string resourceId = key.ResourceId as string;
                if (!String.IsNullOrEmpty(resourceId))
                {
                    ImageSource imgSource = resourceDictionary[key] as ImageSource;
                    if (imgSource != null)
                    {
                        // The image is taken from the dictionary now, so unlike the other loaders
                        // nothing is deferred.
                        SetIcon(resourceId, iconSize, new ImageSourceValue(imgSource));
                    }
                }
            }
        }

        public void SetIcon(string name, int size, IValue<ImageSource> image)
        {
            // Dropped before the store, so the next property query includes the new or replaced
            // icon.
            _iconDescriptors = null;
            // A later call with the same name and size replaces the earlier icon.
            GetDictionary(size, true)[name] = image;
        }

        /// <summary>
        /// Names are matched without regard to case; for example GetIcon("SAVE", 16) finds "save"
        /// at 16, or else "save" at -1.
        /// </summary>
        public ImageSource GetIcon(String name, int size, string defaultIconName = null)
        {
            if (name == null)
            {
                return null;
            }

            IValue<ImageSource> imageSourceIValue = null;

            //
            // Ищем сначала нужный размер иконки
            // затем иконку "вне размера" (размер -1)
            //
            var dict = GetDictionary(size, false);
            // A missing size or name falls back to the -1 slot.
            if (dict == null || !dict.TryGetValue(name, out imageSourceIValue))
            {
                dict = GetDictionary(-1, false);
            }

            if (dict != null && dict.TryGetValue(name, out imageSourceIValue))
            {
                // Reading Value runs the lazy load on the first request for this entry.
                ImageSource imageSource = imageSourceIValue.Value;
                // Covers entries that were stored without being frozen, such as ImageSourceValue
                // ones.
                if (!imageSource.IsFrozen && imageSource.CanFreeze)
                {
                    imageSource.Freeze();
                }
                return imageSource;
            }


            // Throws here if ThrowExceptionWhenGetUnknownIcon is set, before the default icon is
            // tried.
            UpdateUnknownIcons(name, size);
            // The miss stays recorded under the original name and size even when the default icon
            // is then found.
            if (!string.IsNullOrEmpty(defaultIconName))
            {
                // The fallback passes no default of its own, so the recursion stops after one
                // level.
                return GetIcon(defaultIconName, size);
            }

            // Everything is unknown!
            return null;
        }

		/// <summary>
		/// Only sizes that already hold the name get the alias, and an existing entry under an
		/// alias name is replaced.
		/// </summary>
		public void AddAliases(string name, params string[] aliases)
		{
			// Each alias shares the same value object as the original name, so the image is loaded
			// once for both; icons set later under the original name get no alias.
			foreach (KeyValuePair<int, Dictionary<String, IValue<ImageSource>>> iconHash in _icons)
			{
				Dictionary<String, IValue<ImageSource>> dict = iconHash.Value;
				IValue<ImageSource> value = null;
				if (dict.TryGetValue(name, out value))
				{
					foreach (string alias in aliases)
					{
						dict[alias] = value;
					}
				}
			}
		}

        public void Clear()
        {
            _iconDescriptors = null;
            // UnknownIcons is left untouched, so misses recorded before Clear remain.
            _icons.Clear();
        }

        private Dictionary<String, IValue<ImageSource>> GetDictionary(int size, bool createIfNone)
        {
            Dictionary<String, IValue<ImageSource>> icons = null;
            // With createIfNone false an absent size returns null, and GetIcon checks for that
            // before using the table.
            if (!_icons.TryGetValue(size, out icons) && createIfNone)
            {
                icons = new Dictionary<String, IValue<ImageSource>>(StringComparer.InvariantCultureIgnoreCase);
                _icons[size] = icons;
            }
            return icons;
        }

		private void UpdateUnknownIcons(String name, int size)
		{
			HashSet<int> sizes = null;
			if (!UnknownIcons.TryGetValue(name, out sizes))
			{
				sizes = new HashSet<int>();
				UnknownIcons.Add(name, sizes);
			}
			// The set stores each size once, however often the same miss repeats.
			sizes.Add(size);

            // Thrown only after recording, so the miss is listed even when the exception
            // propagates.
            if(ThrowExceptionWhenGetUnknownIcon)
            {
                throw new KeyNotFoundException(string.Format("Icon '{0}' of {1} size has not been found", name, size));
            }
		}
    }
}
