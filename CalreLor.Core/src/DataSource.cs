/*
 * Loads a product catalogue from an XML file into in-memory lists of products and groups, served
 * through Query, and keeps the user's favourite products and user-defined groups in two side
 * files. The first Query after construction, Open or Close reads the XML node by node: Parse looks
 * each element name up in a table of parser methods. Those methods read the nested elements, fill
 * a Product or Group and convert numbers with units, for example millimetres to metres. After the
 * XML is read, the favourites and user-group files are applied, busbar sizes are reordered and
 * product change handlers are attached. Groups that contain no article are removed at the end of
 * the read. The shared list state is guarded by one lock object, and Open or Close drops the cache
 * so that the next Query reloads it.
 */
using LorsaRa.Common;
using LorsaRa.Common.Collections;
using LorsaRa.Common.Events;
using LorsaRa.Common.XML;
using LorsaRa.Data;
using LorsaRa.Math;
using LorsaRa.Products;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;
using System.Xml;
using Products = LorsaRa.Products;

namespace CalreLor.Core
{
    public class DataSource : LorsaRa.Data.DataSource
    {
        /// <summary>
        /// Single shared instance. The constructor is private, so every caller works with this one
        /// object and its cached lists.
        /// </summary>
        public static readonly DataSource Instance = new DataSource();

        /// <summary>
        /// Side file in the data directory that holds the catalog numbers of favourited products.
        /// StoreIsFavoritedDatabase writes it and ParseIsFavoritedDatabase reads it back.
        /// </summary>
        const string FavoritedProductsFileName = "FavoritedProducts.db";
        /// <summary>
        /// Side file that holds user-defined groups and pairs of catalog number and group.
        /// StoreUserProductGroups writes it and ParseUserGroups applies it.
        /// </summary>
        const string UserGroupsFileName = "UserProductGroups.db";

        /// <summary>
        /// Element names of the catalogue XML. The names registered in the constructor select a
        /// parser in Parse, and the others end or mark loops inside the parser methods.
        /// </summary>
        const string _catalogName = "catalog";
        const string _groupName = "group";
        const string _articleName = "article";
        const string _baseDataName = "basedata";
        const string _propertiesName = "properties";
        const string _descriptionName = "description";
        const string _attributesName = "attributes";
        const string _setName = "set";
        const string _urlName = "urls";

        private DataSource()
        {
            // The catalogue path is fixed at construction. GetIsAvailable checks that the file
            // exists each time availability is asked.
            _fileName = Path.Combine(DeploymentManager.Instance.DataDirectory, "Products.xml");
            _parsers = new Dictionary<string, Action<XmlTextReader, object, ParsingContext>>();
            // DoubleTryParseEx tries these cultures in this order. The first culture that accepts
            // a text decides its value, so a text that two cultures read differently gets the
            // Czech reading.
            _doubleParsingCultures = new CultureInfo[] {
                new CultureInfo("cs"),
                new CultureInfo("en"),
                new CultureInfo("de")
            };

            // Each element name maps to one parser, which Parse calls with the current parent
            // object when the reader is on an element of that name. AddParser uses Dictionary.Add,
            // so registering a name twice throws.
            AddParser(ParseGroup, _groupName);
            AddParser(ParseArticle, _articleName);
            AddParser(ParseBaseData, _baseDataName);
            AddParser(ParseProperties, _propertiesName);
            AddParser(ParseAttributes, _attributesName);
            AddParser(ParseUrls, _urlName);
            AddParser(ParseSet, _setName);

            _favoritedProductCatalogNumbers = new SortedSet<string>();
            _userGroups = new List<Group>();
            _productTypes = new Dictionary<string, ProductType>();
            _productTypeNames = new Dictionary<string, string>();
        }

        public override string Name
        {
            get { return "DataSource"; }
        }

        public override Version Version
        {
            get { return DeploymentManager.Instance.Version; }
        }

        public string FileName
        {
            get { return _fileName; }
        }

        public DateTime PublicationDate
        {
            get { return _publicationDate; }
        }

        public string Language
        {
            get;
            private set;
        }

        /// <summary>
        /// Loads the whole catalogue under the lock on first use, then answers from the cached
        /// lists. The requested type is matched against Product first and Group second, so
        /// Query&lt;object&gt;() returns the products. Any other type throws
        /// InvalidOperationException.
        /// </summary>
        public override IQueryable<T> Query<T>()
        {
            lock (_syncLock)
            {
                // A null _groups marks an empty cache. This is the state after construction and
                // after InvalidateCache runs from Open or Close.
                if(_groups == null)
                {
                    _unusedGroups = new List<Group>();
                    _groups = new List<Group>();
                    _products = new List<Product>();

                    // When IsAvailable is false the lists stay empty, but the side files are still
                    // applied below.
                    if(IsAvailable)
                    {
                        using(var reader = new XmlTextReader(FileName))
                        {
                            // With a null resolver the reader does not fetch external DTDs or
                            // entities that the file references.
                            reader.XmlResolver = null;
                            DoRead(reader);
                        }
                    }

                    // The order matters. Favourites and user groups need the parsed products.
                    // ProcessProducts attaches the change handlers only afterwards, so favourites
                    // marked during loading do not set _favoritedProductsChanged, and it also
                    // reaches the clones that ParseUserGroups appends.
                    ParseIsFavoritedDatabase();
                    ParseUserGroups();
                    ProcessProducts();
                }

                // The returned queryable wraps the current list object. AddEmptyProduct and
                // DeleteEmptyProducts replace _products, so earlier results stay on the old list.
                // AddProduct and ParseUserGroups change the list in place.
                if(typeof(T).IsAssignableFrom(typeof(Product)))
                    return _products.AsQueryable() as IQueryable<T>;

                if(typeof(T).IsAssignableFrom(typeof(Group)))
                    return _groups.AsQueryable() as IQueryable<T>;

                throw new InvalidOperationException(String.Format("Unsupported item type: {0}", typeof(T).Name));
            }
        }

        /// <summary>
        /// Writes the favourite catalog numbers only when a favourite flag changed since the last
        /// load or store. The flag is cleared only after the write completes, so an exception
        /// during writing leaves it set for the next call.
        /// </summary>
        public void StoreIsFavoritedDatabase()
        {
            lock(_syncLock)
            {
                if(!_favoritedProductsChanged)
                    return;

                using(var dataSource = new CompressedXmlDataSource(CompressedXmlDataSource.WriteFormat.BinaryLimited, null))
                {
                    var productsCatalogsDir = DeploymentManager.Instance.DataDirectory;

                    if(!Directory.Exists(productsCatalogsDir))
                        Directory.CreateDirectory(productsCatalogsDir);

                    dataSource.FileName = Path.Combine(productsCatalogsDir, FavoritedProductsFileName);
                    dataSource.RemoveAll();
                    dataSource.Writer.AddXMLBasicTypeSerializators();
                    dataSource.Writer.AddArraySerializator<string>();

                    // The set is stored as one string array. ParseIsFavoritedDatabase reads it
                    // back with a string array activator.
                    dataSource.Store(_favoritedProductCatalogNumbers.ToArray());
                }

                _favoritedProductsChanged = false;
            }
        }


        /// <summary>
        /// Writes every user-defined group, then one pair of catalog number and first user group
        /// per product entry. A product loaded into a second user group is a clone made by
        /// ParseUserGroups that holds that group, so it writes its own pair.
        /// </summary>
        public void StoreUserProductGroups()
        {
            lock (_syncLock)
            {
                if (_userGroups == null)
                    return;

                using (var dataSource = new CompressedXmlDataSource(CompressedXmlDataSource.WriteFormat.BinaryLimited, null))
                {
                    var productsCatalogsDir = DeploymentManager.Instance.DataDirectory;

                    if (!Directory.Exists(productsCatalogsDir))
                        Directory.CreateDirectory(productsCatalogsDir);

                    dataSource.FileName = Path.Combine(productsCatalogsDir, UserGroupsFileName);
                    dataSource.RemoveAll();

                    dataSource.Writer.AddXMLBasicTypeSerializators();
                    dataSource.Writer.AddTupleSerializator<string, Group>();

                    foreach (var group in _userGroups)
                        dataSource.Store(group);

                    // The product list is null when nothing was queried since construction, Open
                    // or Close. In that case the groups are still written, but no pairs.
                    if (_products != null)
                        foreach (var product in _products)
                        {
                            foreach (var group in product.Groups)
                            {
                                if (Helper.IsUserGroup(group))
                                {
                                    dataSource.Store(Tuple.Create(product.Value<string>(Helper.CatalogNumberProperty), group));
                                    break;
                                }
                            }
                        }
                }
            }
        }

        /// <summary>
        /// The flag check outside the lock makes repeated Open calls return at once. Inside the
        /// lock the cache is dropped so the next Query reads the catalogue again, and listeners are
        /// told that IsAvailable may have changed.
        /// </summary>
        public void Open()
        {
            if (_isOpened)
                return;

            lock (_syncLock)
            {
                _isOpened = true;
                InvalidateCache();
                OnPropertyChanged("IsAvailable", null, null);
            }
        }

        public void Close()
        {
            if (!_isOpened)
                return;

            lock (_syncLock)
            {
                // Language is cleared so that the next read takes it from the first language
                // attribute of the file.
                Language = null;
                _isOpened = false;
                InvalidateCache();
                OnPropertyChanged("IsAvailable", null, null);
            }
        }

        /// <summary>
        /// Looks up a product by catalog number in this catalogue, which loads it if needed. When
        /// nothing matches, it falls back to the data source of the imported product catalogue.
        /// Null or empty input returns null without loading anything.
        /// </summary>
        public Product FindProduct(string catalogNumber)
        {
            if (string.IsNullOrEmpty(catalogNumber))
                return null;

            var product = Query<Product>().FirstOrDefault(p => p[Helper.CatalogNumberProperty] as string == catalogNumber);
            if (product == null)
            {
                var exportedProductCatalog = AppInitialization<CalreLorInitialization>.Instance.CatalogsContainer?.ImportedProductCatalog;

                var dataSource = exportedProductCatalog?.DataSource;
                if (dataSource != null)
                    product = dataSource.Query<Product>().FirstOrDefault(p => p[Helper.CatalogNumberProperty] as string == catalogNumber);
            }

            return product;
        }

        /// <summary>
        /// A group that is already in the list is ignored. When the catalogue is not loaded yet,
        /// the group reaches _groups later, because ParseUserGroups appends all of _userGroups
        /// during a load.
        /// </summary>
        public void AddUserDefinedGroup(Group group)
        {
            LorsaRa.Common.ValidationHelper.ValidateNonNullArgument(group, _groupName);

            lock (_syncLock)
            {
                if (_userGroups.Contains(group))
                    return;

                _userGroups.Add(group);
                if (_groups != null)
                    _groups.Add(group);
            }
        }

        /// <summary>
        /// Loads the catalogue if needed, strips the group from every product that has it, then
        /// removes it from both group lists. A group never added as a user group is ignored.
        /// </summary>
        public void RemoveUserDefinedGroup(Group group)
        {
          LorsaRa.Common.ValidationHelper.ValidateNonNullArgument(group, _groupName);

          lock (_syncLock)
          {
              if(!_userGroups.Contains(group))
                  return;

              foreach (var product in Query<Product>())
              {
                  if (product.Groups != null && product.Groups.Contains(group))
                      product.Groups = product.Groups.Except(group).ToArray();
              }

              _userGroups.Remove(group);
              _groups.Remove(group);
          }
        }

        /// <summary>
        /// Creates a placeholder product that is flagged as empty and placed only in the given
        /// group. It is tracked in _emptyProducts so that DeleteEmptyProducts can find it. The
        /// product list is replaced by a copy with one extra slot rather than changed in place, so
        /// a caller still enumerating an earlier Query result is not affected.
        /// </summary>
        public Product AddEmptyProduct(Group group)
        {
            LorsaRa.Common.ValidationHelper.ValidateNonNullArgument(group, _groupName);

            lock (_syncLock)
            {
                var product = new Product();
                product.SetValueFast(Helper.IsEmptyProductProperty, true);
                product.Groups = new Group[] { group };
                _emptyProducts.Add(product);

                var temp = new List<Product>(_products.Count + 1);
                temp.AddRange(_products);
                temp.Add(product);
                _products = temp;

                return product;
            }
        }

        /// <summary>
        /// Removes every tracked empty product that belongs to the group. The group leaves the
        /// product's group list, the product leaves _emptyProducts, and its entry is removed from a
        /// copy of the product list that then replaces _products.
        /// </summary>
        public void DeleteEmptyProducts(Group group)
        {
            lock(_syncLock)
            {
                var temp = new List<Product>(_products.Count);
                temp.AddRange(_products);

                // Both loops run backwards so that RemoveAt does not shift entries that are still
                // to be visited. The inner loop stops at the first match.
                for(int i = _emptyProducts.Count - 1; i >= 0; i--)
                {
                    var product = _emptyProducts[i];

                    if(product.Groups != null && product.Groups.Contains(group))
                    {
                        product.Groups = product.Groups.Except(group).ToArray();

                        _emptyProducts.RemoveAt(i);

                        for(int j = temp.Count - 1; j >= 0; j--)
                        {
                            if(temp[j] == product)
                            {
                                temp.RemoveAt(j);
                                break;
                            }
                        }
                    }
                }

                _products = temp;
            }
        }

        /// <summary>
        /// Returns one shared ProductType per id and creates and caches it on first request.
        /// Products parsed with the same type id therefore refer to the same object.
        /// </summary>
        public ProductType GetProductType(string id)
        {
            ProductType result;

            if (!_productTypes.TryGetValue(id, out result))
            {
                _productTypes[id] = result = new ProductType(id);
            }

            return result;
        }

        /// <summary>
        /// Names come from SetProductTypeName during attribute parsing. The id "-1" gets the
        /// localized resource "Other", which is cached on first use. Any other id without a stored
        /// name yields null.
        /// </summary>
        public string GetProductTypeName(string id)
        {
            string productTypeName;

            if (!_productTypeNames.TryGetValue(id, out productTypeName))
            {
                if (id == "-1") // Special ID value for -1 
                {
                    _productTypeNames["-1"] = ResourceValue<string>.GetValue("Other");
                    return ResourceValue<string>.GetValue("Other");
                }
            }

            return productTypeName;
        }

        /// <summary>
        /// Appends directly to the loaded list, so Query must have loaded the catalogue first.
        /// </summary>
        public void AddProduct(Product product)
        {
            LorsaRa.Common.ValidationHelper.ValidateNonNullArgument(product, "product");

            _products.Add(product);
        }

        /// <summary>
        /// Adds an image appearance only when the owner is a Product. Groups and any other owners
        /// are ignored.
        /// </summary>
        public static void AddImageAppearance(object owner, IMultiCulture<string> name, IUri uri, string tag)
        {
            if (owner is Product product)
            {
                var appearance = new ImageAppearance(name, tag, uri);
                (owner as Product).Appearances.Add(appearance);
            }
        }

        /// <summary>
        /// Appends the country code after a dot, so "Products.xml" with "de" gives
        /// "Products.xml.de". Both arguments must be non-empty.
        /// </summary>
        public static string GetLocalizedFileName(string fileName, string countryCode)
        {
            LorsaRa.Common.ValidationHelper.ValidateNonNullOrEmptyArgument(fileName, nameof(fileName));
            LorsaRa.Common.ValidationHelper.ValidateNonNullOrEmptyArgument(countryCode, "language");

            return fileName + "." + countryCode;
        }

        /// <summary>
        /// Availability needs Open to have been called and the catalogue file to exist on disk at
        /// the moment of asking.
        /// </summary>
        protected override bool GetIsAvailable()
        {
            return _isOpened && !string.IsNullOrEmpty(FileName) && File.Exists(FileName);
        }

        /// <summary>
        /// Handlers are detached before the list is dropped, so old products no longer update the
        /// favourites set. Setting _groups to null makes the next Query reload.
        /// </summary>
        private void InvalidateCache()
        {
            if(_products != null)
            {
                foreach(var product in _products)
                    product.PropertyChanged -= OnProductPropertyChanged;
            }

            _products = null;
            _groups = null;
            _unusedGroups = null;
        }

        /// <summary>
        /// Replaces the favourites set with the catalog numbers stored in the side file. It then
        /// sets the favourite flag on every loaded product whose catalog number is in the set. A
        /// missing file leaves the current set and flags unchanged.
        /// </summary>
        private void ParseIsFavoritedDatabase()
        {
            if (_products == null)
                return;

            var productsCatalogsDir = DeploymentManager.Instance.DataDirectory;
            var fileName = Path.Combine(productsCatalogsDir, FavoritedProductsFileName);

            if(!File.Exists(fileName))
                return;

            using (var dataSource = new CompressedXmlDataSource(CompressedXmlDataSource.WriteFormat.PlainText, null))
            {
                dataSource.FileName = fileName;
                // The reader initializer registers deserializers for basic types and string
                // arrays, which matches what StoreIsFavoritedDatabase writes.
                dataSource.Reader.Initializators.Add(reader =>
                {
                    LorsaRa.Common.Helper.AddXMLBasicTypeDeserializators(reader.Version, reader.Activators, reader.XmlParsers);
                    reader.Activators.AddArrayActivator<string>();
                });

                _favoritedProductCatalogNumbers.Clear();
                _favoritedProductCatalogNumbers = new SortedSet<string>(dataSource.Query<string>());

                foreach (var product in _products)
                {
                    if (_favoritedProductCatalogNumbers.Contains(product.Value<string>(Helper.CatalogNumberProperty)))
                        product.SetValueFast(Helper.IsFavoritedProperty, true);
                }
            }
        }

        /// <summary>
        /// Applies the stored pairs of catalog number and group to the loaded products. A matching
        /// product without a user group gets the stored group appended. A product that already has
        /// one is cloned, the clone's user groups are replaced by the stored group, and the clone
        /// is appended to the product list. For example, pairs (A, Tools) then (A, Spare) leave
        /// product A in Tools and a clone of A in Spare. When the file does not exist the method
        /// returns early, and the user groups are not added to _groups on that load.
        /// </summary>
        private void ParseUserGroups()
        {
            if (_groups == null)
                return;

            var productsCatalogsDir = DeploymentManager.Instance.DataDirectory;
            var fileName = Path.Combine(productsCatalogsDir, UserGroupsFileName);

            if (!File.Exists(fileName))
                return;

            using (var dataSource = new CompressedXmlDataSource(CompressedXmlDataSource.WriteFormat.PlainText, null))
            {
                dataSource.FileName = fileName;
                dataSource.Reader.Initializators.Add(reader =>
                {
                    LorsaRa.Common.Helper.AddXMLBasicTypeDeserializators(reader.Version, reader.Activators, reader.XmlParsers);
                    LorsaRa.Common.Helper.AddXMLActivators(reader.Version, reader.Activators, reader.XmlParsers);
                    LorsaRa.Data.Helper.AddXMLActivators(reader.Version, reader.Activators, reader.XmlParsers);
                    Helper.AddXmlActivators(dataSource.Reader);
                    reader.Activators.AddTupleActivator<string, Group>();
                });

                foreach (var entry in dataSource.Query<Tuple<string, Group>>())
                {
                    // The loop runs backwards from the last index at its start, so a clone
                    // appended during the loop is not visited for the same pair.
                    for (int i = _products.Count - 1; i >= 0; i--)
                    {
                        var product = _products[i];

                        if (string.Equals(entry.Item1, product.Value<string>(Helper.CatalogNumberProperty)))
                        {
                            if (product.Groups != null && product.Groups.Any(g => Helper.IsUserGroup(g)))
                            {
                                product = product.Clone();
                                var productGroups = product.Groups;
                                if (productGroups != null)
                                {
                                    product.Groups = productGroups.Where(g => !Helper.IsUserGroup(g)).Concat(new Group[] { entry.Item2 }).ToArray();
                                }
                                else
                                    product.Groups = new Group[] { entry.Item2 };

                                _products.Add(product);
                            }
                            else
                            {
                                if (product.Groups == null)
                                    product.Groups = new Group[] { entry.Item2 };
                                else
                                    product.Groups = product.Groups.Concat(new Group[] { entry.Item2 }).ToArray();
                            }

                            // Each group met in the file is added once. Groups whose pair matched
                            // no product are not added here.
                            _userGroups.AddNotContained(entry.Item2);
                        }
                    }
                }
            }

            // All user groups join the top-level groups, including any added by
            // AddUserDefinedGroup before loading.
            _groups.Add(_userGroups);
        }


        private void SetProductTypeName(string id, string name)
        {
            _productTypeNames[id] = name;
        }

        /// <summary>
        /// Keeps the favourites set in step with each product's favourite flag and marks the set
        /// for the next StoreIsFavoritedDatabase. Other property changes are ignored.
        /// </summary>
        private void OnProductPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            string propertyName = e.SinglePropertyName();
            if (propertyName == "IsFavorited")
            {
                Product product = sender as Product;

                if (product.Value<bool>(Helper.IsFavoritedProperty))
                    _favoritedProductCatalogNumbers.AddNotContained(product.Value<string>(Helper.CatalogNumberProperty));
                else
                    _favoritedProductCatalogNumbers.Remove(product.Value<string>(Helper.CatalogNumberProperty));

                _favoritedProductsChanged = true;
            }
        }

        /// <summary>
        /// Stores one product in a separate user database file in the data directory, using the
        /// product reader and writer setup from Helper.
        /// </summary>
        private void AddProductToUserDatabase(Product product)
        {
            using (var writeDataSource = new CompressedXmlDataSource(CompressedXmlDataSource.WriteFormat.BinaryLimited, null))
            {
                var productsCatalogsDir = DeploymentManager.Instance.DataDirectory;

                if (!Directory.Exists(productsCatalogsDir))
                    Directory.CreateDirectory(productsCatalogsDir);

                writeDataSource.FileName = Path.Combine(productsCatalogsDir, "UserDatabase.db");
                writeDataSource.Reader.Initializators.Add(Helper.SetupProductsDataSourceReaders);
                Helper.SetupProductsDataSourceWriters(writeDataSource);

                writeDataSource.Store(product);
            }
        }

        /// <summary>
        /// Handles one reader node for the element loops. An end element returns false only when it
        /// closes the parent named by parentNodeName, which ends the caller's loop. Other end
        /// elements return true. A start element whose name has a parser is handed to that parser.
        /// If the parser throws, the exception is logged, parent is set to null and false is
        /// returned, so the caller stops and discards the item it was building.
        /// </summary>
        private bool Parse(XmlTextReader reader, ref object parent, string parentNodeName, ParsingContext parsingContext)
        {
            if(reader.NodeType == XmlNodeType.EndElement)
            {
                if(!String.IsNullOrEmpty(parentNodeName) && String.Equals(reader.Name, parentNodeName))
                    return false;

                return true;
            }

            var name = reader.Name;
            if(_parsers.TryGetValue(name, out Action<XmlTextReader, object, ParsingContext> method))
            {
                try
                {
                    method(reader, parent, parsingContext);
                }
                catch(Exception e)
                {
                    parent = null;
                    ApplicationLog.Instance.AddException(e);
                    return false;
                }
            }

            // The catalogue root carries the export time, which is parsed with the invariant
            // culture. An unparseable value throws here, outside the parser's try block.
            if(String.Equals(name, _catalogName))
            {
                var exportDateTime = reader.GetAttribute("exportdatetime");
                if(!String.IsNullOrEmpty(exportDateTime))
                    _publicationDate = DateTime.Parse(exportDateTime, CultureInfo.InvariantCulture);
            }

            return true;
        }

        /// <summary>
        /// Builds a Group from its title, desc and id attributes, sharing titles and descriptions
        /// through the parse cache. A group inside another group becomes its child, and any other
        /// group is top-level. Every group starts in _unusedGroups and leaves it only when an
        /// article is found in it or below it.
        /// </summary>
        private void ParseGroup(XmlTextReader reader, object parent, ParsingContext parsingContext)
        {
            var title = reader.GetAttribute("title");
            var desc = reader.GetAttribute("desc");
            var talratixId = reader.GetAttribute("id");

            InvariantValue<string> invTitle = null;
            InvariantValue<string> invDesc = null;

            if (!String.IsNullOrEmpty(title))
                invTitle = CreateInvariantValue(parsingContext, title);

            if (!String.IsNullOrEmpty(desc))
                invDesc = CreateInvariantValue(parsingContext, desc);

            object itm = new Group(invTitle, invDesc);
            var group = itm as Group;
            group.SetValueFast(Helper.TalratixIdProperty, talratixId);

            if (parent is Group) //root is not added to the children of talratixgroup
                (parent as Group).Children.Add(group);
            else
                _groups.Add(group);

            _unusedGroups.Add(group);

            // Child elements are handled with this group as parent until its end element. If a
            // child parser fails, itm becomes null, but the group already added stays.
            while (reader.Read())
            {
                if(!Parse(reader, ref itm, _groupName, parsingContext))
                    break;
            }

            // After a failure the reader may still be inside the group, so the rest of it is
            // skipped here.
            ReadUntilEndOfElement(reader, _groupName);
        }

        /// <summary>
        /// Reads an article's children into a new Product. If any child parser throws, Parse nulls
        /// itm and the article is dropped once the rest of its element is skipped. A product inside
        /// a group gets that group appended to its groups. The group and every ancestor reached
        /// through Parent are then marked as used.
        /// </summary>
        private void ParseArticle(XmlTextReader reader, object parent, ParsingContext parsingContext)
        {
            object itm = new Product(0);
            while (reader.Read())
            {
                if(!Parse(reader, ref itm, _articleName, parsingContext))
                    break;
            }
            ReadUntilEndOfElement(reader, _articleName);

            var product = itm as Product;
            if (product == null)
                return;

            if (parent is Group)
            {
                var group = (Group)parent;

                if (product.Groups == null)
                    product.SetValueFast(Products.Helper.GroupsProperty, new Group[] { group });
                else
                    product.SetValueFast(Products.Helper.GroupsProperty, product.Groups.Concat(new Group[] { group }).ToArray());

                while (group != null)
                {
                    _unusedGroups.Remove(group);
                    group = group.Parent;
                }
            }

            _products.Add(product);
        }

        /// <summary>
        /// Reads the simple fields of the base data block into the parent product until the block's
        /// end element. Each recognised element is followed by one Read that moves onto its text
        /// node, whose value is stored.
        /// </summary>
        private void ParseBaseData(XmlTextReader reader, object parent, ParsingContext parsingContext)
        {
            var product = parent as Product;

            while (reader.Read())
            {
                if(reader.NodeType == XmlNodeType.EndElement)
                {
                    if(String.Equals(reader.Name, _baseDataName))
                        break;

                    continue;
                }

                if(String.Equals(reader.Name, _descriptionName))
                {
                    reader.Read();
                    var description = reader.Value;
                    if(!String.IsNullOrEmpty(description))
                        product.Name = CreateInvariantValue(parsingContext, string.Intern(description));
                }
                else if(String.Equals(reader.Name, "ean"))
                {
                    reader.Read();
                    product.SetValue(Helper.EanCodeProperty, reader.Value);
                }
                else if (String.Equals(reader.Name, "productgroup"))
                {
                    reader.Read();
                    product.SetValue(Helper.ProductGroupProperty, string.Intern(reader.Value));
                }
                else if (String.Equals(reader.Name, "catalognr"))
                {
                    reader.Read();
                    product.SetValue(Helper.CatalogNumberProperty, reader.Value);
                }
                else if (String.Equals(reader.Name, "sortiment") || String.Equals(reader.Name, "keywords"))
                    continue;
            }
        }

        /// <summary>
        /// Reads named properties into the parent product, converting sizes with CreateDimension
        /// and other values with the matching parser. The unit attribute is read before the two
        /// Reads, because they move the reader off the property element onto the text that holds
        /// the value. widthRead records that the length property was seen, which decides where the
        /// breadth goes.
        /// </summary>
        private void ParseProperties(XmlTextReader reader, object parent, ParsingContext parsingContext)
        {
            var product = parent as Product;
            bool widthRead = false;

            while (reader.Read())
            {
                if(reader.NodeType == XmlNodeType.EndElement)
                {
                    if(String.Equals(reader.Name, _propertiesName))
                        break;

                    continue;
                }

                if(String.Equals(reader.Name, "property"))
                {
                    var attName = reader.GetAttribute("name");

                    if(String.Equals(attName, "NtoLaenge"))
                    {
                        var unit = reader.GetAttribute("unit");
                        reader.Read();
                        reader.Read();
                        widthRead = true;
                        // Length and breadth give the same result in either order. With length 600
                        // mm then breadth 200 mm, width becomes 0.6 and the breadth goes to depth
                        // as 0.2. With the breadth first, it is stored as width 0.2 and moved to
                        // depth when the length arrives.
                        if (product.Contains(Products.Helper.WidthProperty))
                            product.SetValueFast(Products.Helper.DepthProperty, product.GetValue(Products.Helper.WidthProperty, true));
                        product.SetValueFast(Products.Helper.WidthProperty, CreateDimension(reader.Value, unit));
                        widthRead = true;
                    }
                    else if(String.Equals(attName, "NtoBreite"))
                    {
                        var unit = reader.GetAttribute("unit");
                        reader.Read();
                        reader.Read();

                        var propName = widthRead ? Products.Helper.DepthProperty : Products.Helper.WidthProperty;
                        product.SetValueFast(propName, CreateDimension(reader.Value, unit));
                    }
                    else if(String.Equals(attName, "Nettotiefe"))
                    {
                        var unit = reader.GetAttribute("unit");
                        reader.Read();
                        reader.Read();
                        product.SetValueFast(Products.Helper.DepthProperty, CreateDimension(reader.Value, unit));
                    }
                    else if(String.Equals(attName, "NtoHoehe"))
                    {
                        var unit = reader.GetAttribute("unit");
                        reader.Read();
                        reader.Read();
                        product.SetValueFast(Products.Helper.HeightProperty, CreateDimension(reader.Value, unit));
                    }
                    else if(String.Equals(attName, "NtoDurchm"))
                    {
                        reader.Read();
                        reader.Read();
                    }
                    else if(String.Equals(attName, "Verlustleistung"))
                    {
                        var unit = reader.GetAttribute("unit");
                        reader.Read();
                        reader.Read();
                        product.SetValueFast(Helper.PowerLossProperty, ParsePowerValue(reader.Value, unit));
                    }
                    else if (String.Equals(attName, "CUGewicht"))
                    {
                        var unit = reader.GetAttribute("unit");

                        // A unit with a slash is taken as weight per length and stored apart from
                        // a plain weight. For example, 120 kg/km becomes 0.12 per metre.
                        if (unit != null && unit.Contains("/")) //new units kg/km for Kabel
                        {
                            reader.Read();
                            reader.Read();
                            product.SetValueFast(Helper.CUWeightPerMeterProperty, ParseCUWeightPerKM(reader.Value, unit));
                        }
                        else
                        {
                            reader.Read();
                            reader.Read();
                            product.SetValueFast(Helper.CUWeightProperty, ParseCUWeight(reader.Value, unit));
                        }
                    }
                    else if (String.Equals(attName, "ALGewicht"))
                    {
                        // Property for alluminium cable also in kg/km 
                        var unit = reader.GetAttribute("unit");
                        reader.Read();
                        reader.Read();
                        // Uses the same per-kilometre conversion as the per-length copper weight.
                        product.SetValueFast(Helper.ALWeightProperty, ParseCUWeightPerKM(reader.Value, unit));
                    }
                    else if (attName.StartsWith("Max. Umgebungstemperatur"))
                    {
                        var unit = reader.GetAttribute("unit");
                        reader.Read();
                        reader.Read();
                        product.SetValueFast(Helper.MaxAmbientTemperatureProperty, ParseTemperature(reader.Value, unit));
                    }
                    else if (attName.StartsWith("Min. Umgebungstemperatur"))
                    {
                        var unit = reader.GetAttribute("unit");
                        reader.Read();
                        reader.Read();
                        product.SetValueFast(Helper.MinAmbientTemperatureProperty, ParseTemperature(reader.Value, unit));
                    }
                    else if (attName.StartsWith("Nettodurchmesser"))
                    {
                        var unit = reader.GetAttribute("unit");
                        reader.Read();
                        reader.Read();
                        product.SetValueFast(Helper.DiameterProperty, CreateDimension(reader.Value, unit));
                    }
                    else if (attName.StartsWith("NtoGewicht"))
                    {
                        // The ratio is discarded. The call only makes a unit other than the
                        // kilogram spellings throw, which drops the article through Parse's error
                        // handling. The number itself is stored without scaling.
                        UnitRatio(reader);
                        reader.Read();
                        reader.Read();
                        var weight = ParseWeight(reader.Value);
                        product.SetValueFast(LorsaRa.Products.Helper.WeightProperty, weight);
                    }
                    else if(!String.IsNullOrEmpty(reader.Name))
                    {
                        //skip this property
                        reader.Read();
                        reader.Read();
                    }
                }
            }
        }

        /// <summary>
        /// Passes every attribute element of the attributes block to ParseAttributeValue until the
        /// block's end element.
        /// </summary>
        private void ParseAttributes(XmlTextReader reader, object parent, ParsingContext parsingContext)
        {
            var product = parent as Product;

            while (reader.Read())
            {
                if(reader.NodeType == XmlNodeType.EndElement)
                {
                    if(String.Equals(reader.Name, _attributesName))
                        break;

                    continue;
                }

                if(String.Equals(reader.Name, "attribute"))
                    ParseAttributeValue(reader, product);
                else if(String.Equals(reader.Name, "value"))
                    continue;
            }
        }

        /// <summary>
        /// Decodes one attribute by its unique-id. Size attributes compute their unit ratio before
        /// reading, so an unknown unit throws and drops the article. Width, height and depth are
        /// set only when no value is present yet, so values stored earlier, for example from the
        /// properties block, are kept.
        /// </summary>
        private void ParseAttributeValue(XmlTextReader reader, Product product)
        {
            var attrKey = reader.GetAttribute("unique-id");

            if(String.Equals(attrKey, "129"))
            {
                //Schienenbreite
                var unitRatio = UnitRatio(reader);
                reader.Read();
                reader.Read();
                if (!product.Contains(Products.Helper.WidthProperty))
                    product.SetValueFast(Products.Helper.WidthProperty, ParseDimension(reader.Value, unitRatio));
            }
            else if(attrKey =="184")
            {
                //Height
                var unitRatio = UnitRatio(reader);
                reader.Read();
                reader.Read();
                if (!product.Contains(Products.Helper.HeightProperty))
                    product.SetValueFast(Products.Helper.HeightProperty, ParseDimension(reader.Value, unitRatio));
            }
            else if(String.Equals(attrKey, "211"))
            {
                //Breite
                var unitRatio = UnitRatio(reader);
                reader.Read();
                reader.Read();
                if (!product.Contains(Products.Helper.WidthProperty))
                    product.SetValueFast(Products.Helper.WidthProperty, ParseDimension(reader.Value, unitRatio));
            }
            else if (String.Equals(attrKey, "223"))
            {
                //AirVolumeFlowIP54
                var unit = reader.GetAttribute("unit");
                reader.Read();
                reader.Read();
                product.SetValue(Helper.AirVolumeFlowIP54Property, ParseVolumeFlow(reader.Value, unit));
            }
            else if (String.Equals(attrKey, "256"))
            {
                //Nennspannung
                reader.Read();
                reader.Read();
                // The voltage is parsed with the fixed culture, and a trailing V is allowed.
                product.SetValueFast(Products.Helper.RatedVoltageProperty, ParseVoltage(reader.Value, _cultureInfo));
            }
            else if (String.Equals(attrKey, "270"))
            {
                //Polzahl
                reader.Read();
                reader.Read();
                var poleCount = reader.Value;
                if (poleCount != null)
                {
                    // All spaces are removed, so " 3 + N " is stored as "3+N".
                    poleCount = poleCount.Trim().Replace(" ", "");
                    product.SetValueFast(Helper.PoleCountProperty, poleCount);
                }
            }
            else if (String.Equals(attrKey, "274"))
            {
                //Leiterquerschnitt max
                var unitRatio = UnitRatio(reader);
                reader.Read();
                reader.Read();
                product.SetValueFast(Helper.CrossSectionProperty, ParseDimension(reader.Value, unitRatio));
            }
            else if (attrKey =="291")
            {
                //Schutzart (von Katalog)
                reader.Read();
                reader.Read();
                product.SetValueFast(Products.Helper.IPCodeProperty, string.Intern(reader.Value));
            }
            else if (String.Equals(attrKey, "305"))
            {
                //Nennstrom
                reader.Read();
                reader.Read();
                product.SetValueFast(Products.Helper.RatedCurrentProperty, ParseCurrent(reader.Value));
            }
            else if (String.Equals(attrKey, "312"))
            {
                //L_Tiefe
                var unitRatio = UnitRatio(reader);
                reader.Read();
                reader.Read();
                if (!product.Contains(Products.Helper.DepthProperty))
                    product.SetValueFast(Products.Helper.DepthProperty, ParseDimension(reader.Value, unitRatio));
            }
            else if (String.Equals(attrKey, "594"))
            {
                reader.Read();
                // The type id comes from the unique-id attribute of the nested element, and its
                // name from the text after it. Without an id nothing is stored.
                var productTypeId = reader.GetAttribute("unique-id");
                reader.Read();
                if (!string.IsNullOrEmpty(productTypeId))
                {
                    product.SetValueFast(Helper.ProductTypeProperty, GetProductType(productTypeId));
                    SetProductTypeName(productTypeId, string.Intern(reader.Value));
                }
            }
            else if (String.Equals(attrKey, "401"))
            {
                //ZusatzinformationProdukt
                reader.Read();
                reader.Read();
                // The value is stored with a leading dash, so "Q1" becomes "-Q1".
                product.SetValueFast(Helper.PositionPrefixProperty, string.Intern(string.Format("-{0}", reader.Value)));
            }
            else if (String.Equals(attrKey, "402"))
            {
                //BetriebsartenAhA
                reader.Read();
                reader.Read();
            }
            else if (String.Equals(attrKey, "403"))
            {
                //benötigte Zubehöre
                reader.Read();
                reader.Read();
                // Each entry of a semicolon-separated list is added with quantity 1. The list is
                // created on first use, and later attributes of this kind append to it.
                var list = product.Value<List<Tuple<string, double>>>(Helper.MandatoryAccessoriesProperty);
                if (list == null)
                {
                    list = new List<Tuple<string, double>>(1);
                    product.SetValueFast(Helper.MandatoryAccessoriesProperty, list);
                }

                var value = reader.Value.Split(new char[] { ';' });
                foreach (var v in value)
                {
                    list.Add(Tuple.Create(string.Intern(v), 1.0d));
                }
            }
            else if (String.Equals(attrKey, "411"))
            {
                //ElektrischeBeschreibung
                reader.Read();
                reader.Read();
                product.SetValue(Helper.ElectricDescriptionProperty, string.Intern(reader.Value));
            }
            else if (String.Equals(attrKey, "544"))
            {
                //Verlustleistung im IP54 Modul
                reader.Read();
                reader.Read();
                product.SetValue(Helper.CoolingPowerForIP54Property, ParsePowerValue(reader.Value, "W"));
            }
            else if (String.Equals(attrKey, "570"))
            {
                //Verlustleistung im IP55 Modul
                reader.Read();
                reader.Read();
                product.SetValue(Helper.CoolingPowerForIP55Property, ParsePowerValue(reader.Value, "W"));
            }
            else if (String.Equals(attrKey, "803"))
            {
                // Verfügbare Schienenpos
                reader.Read();
                reader.Read();
                int availableBusbarPositions = 0;
                // The count must parse as an integer. It is stored as a double and left unset when
                // parsing fails.
                if (int.TryParse(reader.Value, out availableBusbarPositions))
                {
                    product.SetValue(Helper.CabinetAvailablePositionsProperty, (double)availableBusbarPositions);
                }
            }
            else if (String.Equals(attrKey, "1470"))
            {
                //Selektivität
                reader.Read();
                reader.Read();

                if (reader.Value != null)
                {
                    var selektivitaet = reader.Value.Split(';');
                    // The semicolon-separated text is stored as a string array without trimming
                    // the entries.
                    product.SetValue(Helper.SelectivityProperty, selektivitaet);
                }
            }
            else
            {
                // Unknown attributes are skipped by moving over their value.
                reader.Read();
                reader.Read();
            }
        }

        // Parsing sets to products, temporary solution, (needed for F8BUS)
        private void ParseSet(XmlTextReader reader, object parent, ParsingContext parsingContext)
        {
            // The list collects every component of the set, including those of nested sub-sets. It
            // is stored only when it holds at least one entry.
            var set = new List<Tuple<string, double>>();
            reader.Read();
            ParseComponentsSet(reader, parsingContext, set);
            if (set.Count > 0)
                (parent as Product).SetValue(Helper.ComponentsSetProperty, set);
        }

        /// <summary>
        /// Flattens a set into one list of (id, quantity) pairs. Articles with a missing or
        /// unparseable quantity are skipped. A sub-set with a valid quantity is listed itself, then
        /// the recursive call reads on to the end of the whole set and adds everything it meets to
        /// the same list, after which the outer loop stops too. For example, article A with
        /// quantity 2 and sub-set S with quantity 1 holding article B with quantity 3 give (A, 2),
        /// (S, 1), (B, 3).
        /// </summary>
        private void ParseComponentsSet(XmlTextReader reader, ParsingContext parsingContext, List<Tuple<string, double>> componentsSet)
        {
            while (reader.Read())
            {
                if(reader.NodeType == XmlNodeType.EndElement)
                {
                    if(String.Equals(reader.Name, _setName)) 
                        break;
                    continue;
                }

                if(String.Equals(reader.Name, _articleName))
                {
                    var itemName = reader.GetAttribute("id");
                    var itemQuantity = reader.GetAttribute("quantity");

                    if (itemQuantity == null)
                        continue;

                    double itemQty = 0.0;
                    if (double.TryParse(itemQuantity, NumberStyles.Any, CultureInfo.InvariantCulture, out itemQty))
                    {
                        componentsSet.Add(Tuple.Create(itemName, itemQty));
                    }
                }
                else if(String.Equals(reader.Name, "sub-set"))
                {
                    var subSetName = reader.GetAttribute("id");
                    var subSetQuantity = reader.GetAttribute("quantity");

                    double subSetQty = 0.0;
                    if (subSetQuantity != null && double.TryParse(subSetQuantity, NumberStyles.Any, CultureInfo.InvariantCulture, out subSetQty))
                    {
                        componentsSet.Add(Tuple.Create(subSetName, subSetQty));
                        ParseComponentsSet(reader, parsingContext, componentsSet);

                        if (reader.NodeType == XmlNodeType.EndElement && reader.Name == _setName)
                            break;
                    }

                    // A sub-set with a missing or unparseable quantity has its content skipped, so
                    // its articles are not listed.
                    ReadUntilEndOfElement(reader, "sub-set");
                }
            }
        }

        /// <summary>
        /// Reads each url element of the block. Title and type come from the url element, the
        /// checksum from the next node and the path from the text after that. The type decides
        /// whether the entry becomes an image appearance, a data sheet, an online data sheet or an
        /// online catalogue link. Other types are ignored.
        /// </summary>
        private void ParseUrls(XmlTextReader reader, object parent, ParsingContext parsingContext)
        {
            while (reader.Read())
            {
                if(reader.NodeType == XmlNodeType.EndElement)
                {
                    if(String.Equals(reader.Name, _urlName))
                        break;

                    continue;
                }

                if(!String.Equals(reader.Name, "url"))
                    continue;

                var name = string.Intern(reader.GetAttribute("title"));
                var type = string.Intern(reader.GetAttribute("typ"));

                reader.Read();

                var checkSum = reader.GetAttribute("checksum");

                reader.Read();

                var value = reader.Value;

                if (FileProvider.Instance.IsAppearanceType(type))
                    AddImageAppearance(parent, name, value, checkSum, type, parsingContext);
                else if (FileProvider.Instance.IsDatasheetType(type))
                {
                    // Data sheets get a localized display name instead of their title, and
                    // catalogue pages get a name of their own.
                    if (String.Equals(type, "katalogseiten"))
                        name = ResourceValue<string>.GetValue("CatalogSheet");
                    else
                        name = ResourceValue<string>.GetValue("DataSheets");

                    AddDataSheet(parent, name, value, checkSum, parsingContext);
                }
                else if (String.Equals(type, "onlinedatasheet"))
                {
                    //extract articlenr from value
                    const string tokenFragment = "articlenr=";
                    // For example, "page?articlenr=ABC123&lang=de" yields "ABC123". Without a
                    // following ampersand the catalog number runs to the end of the text.
                    var tokenFragmentIdx = value.IndexOf(tokenFragment);
                    if (tokenFragmentIdx >= 0)
                    {
                        tokenFragmentIdx += tokenFragment.Length;
                        var tokenEndIdx = value.IndexOf("&", tokenFragmentIdx);
                        if (tokenEndIdx <= 0)
                            tokenEndIdx = value.Length;

                        var catalogNumber = value.Substring(tokenFragmentIdx, tokenEndIdx - tokenFragmentIdx);
                        if (!string.IsNullOrEmpty(catalogNumber))
                        {
                            var iName = ResourceValue<string>.GetValue("DataSheets");
                            var iValue = new InvariantValue<INamedUri>(new NamedUri(CreateOnlineDataSheetUri(parsingContext, catalogNumber), iName));
                            AddDataSheet(parent, iValue, parsingContext);
                        }
                    }
                }
                else if (String.Equals(type, "onlinekatalog"))
                {
                    var name2 = ResourceValue<string>.GetValue("OnlineCatalog");
                    // The path is used as a relative URI inside an online catalogue link with a
                    // localized name.
                    var dataSheet = new InvariantValue<INamedUri>(new NamedUri(CreateOnlineCatalogUri(parsingContext, value), name2));
                    AddDataSheet(parent, dataSheet, parsingContext);
                }
            }
        }

        /// <summary>
        /// Reads the whole document with no parent object and takes Language from the first node
        /// that carries a language attribute. Afterwards, groups that never received an article are
        /// removed: unused top-level groups from _groups and unused nested groups from their
        /// parent's children.
        /// </summary>
        private void DoRead(XmlTextReader reader)
        {
            var parsingContext = new ParsingContext();
            object itm = null;

            while (reader.Read())
            {
                if (String.IsNullOrEmpty(Language))
                    Language = reader.GetAttribute("language");

                // The return value is ignored here, so a failing top-level parser only logs its
                // exception and reading goes on with the next node.
                Parse(reader, ref itm, null, parsingContext);
            }

            _groups.Remove(_unusedGroups);

            // The group tree is copied to an array first, because children are removed while it is
            // walked. Unused top-level groups are already gone, so only nested groups reach the
            // removal.
            foreach (var group in _groups.SelectMany(g => g.ThisAndAllChildren()).ToArray())
            {
                if (_unusedGroups.Contains(group))
                    group.Parent.Children.Remove(group);
            }
        }

        private void AddParser(Action<XmlTextReader, object, ParsingContext> parseMethod, string name)
        {
            _parsers.Add(name, parseMethod);
        }

        /// <summary>
        /// Parses the number in any of the fallback cultures and scales it by the unit, so "250"
        /// with "mm" gives 0.25. Unparseable text gives 0. An unknown or missing unit throws once
        /// the number has parsed.
        /// </summary>
        private double CreateDimension(string value, string unit)
        {
            double dimension = 0;

            if(!DoubleTryParseEx(value, out dimension))
                return 0.0;

            return dimension * UnitRatio(unit);
        }

        /// <summary>
        /// Converts Celsius to kelvin, so 40 °C gives 313.15. Values in other units are returned as
        /// read, and unparseable text gives 0.
        /// </summary>
        private double ParseTemperature(string value, string unit)
        {
            double temperature = 0;

            if (!double.TryParse(value, NumberStyles.Any, _cultureInfo, out temperature))
                return 0.0;

            if (unit == "°C")
                temperature += 273.15;

            return temperature;
        }

        /// <summary>
        /// Gram values are scaled to kilograms, so 250 g gives 0.25. Values in other units are kept
        /// as read.
        /// </summary>
        private double ParseCUWeight(string value, string unit)
        {
            double cuWeight = 0;

            if (!double.TryParse(value, NumberStyles.Any, _cultureInfo, out cuWeight))
                return 0.0;

            if ((unit == "g") || (unit == "gr.") || (unit == "г.") || (unit == "г"))
                cuWeight *= 0.001;

            return cuWeight;
        }

        /// <summary>
        /// Kilograms per kilometre become kilograms per metre, so 120 kg/km gives 0.12.
        /// </summary>
        private double ParseCUWeightPerKM(string value, string unit) // for cabel
        {
            double cuWeight = 0;

            if (!double.TryParse(value, NumberStyles.Any, _cultureInfo, out cuWeight))
                return 0.0;

            if (unit == "kg/km" ||
                unit == "кг/км" ||
                unit == "Kg/Km")
                cuWeight *= 0.001;

            return cuWeight;
        }

        /// <summary>
        /// The unit is not used. The number is returned as read, or 0 when it does not parse.
        /// </summary>
        private double ParsePowerValue(string value, string unit)
        {
            double result;

            if (!double.TryParse(value, NumberStyles.Any, _cultureInfo, out result))
                return 0.0;

            return result;
        }

        /// <summary>
        /// Cubic metres per hour become cubic metres per second, so 360 m³/h gives 0.1.
        /// </summary>
        private double ParseVolumeFlow(string value, string unit)
        {
            double result;

            if (!double.TryParse(value, NumberStyles.Any, _cultureInfo, out result))
                return 0.0;

            if (unit == "m³/h")
                result /= 3600.0; // m³/h to m³/s

            return result;
        }

        /// <summary>
        /// Reads a size whose unit may be written in the text. Suffixes are tried longest first,
        /// because "mm" is contained in "mm²" and "m" in both. Only text without a suffix is scaled
        /// by unitRatio. For example, "16 mm²" gives 0.000016, "2,5 m" gives 2.5, and "40" with a
        /// ratio of 0.001 gives 0.04. An index of 0 is rejected, so text that starts with a unit is
        /// not read as a number.
        /// </summary>
        private double ParseDimension(string stringValue, double unitRatio)
        {
            double value = 0;
            int index;

            index = stringValue.IndexOf("mm²");
            if (index > 0 && DoubleTryParseEx(stringValue.Substring(0, index), out value))
                return value * 0.001 * 0.001;

            index = stringValue.IndexOf("mm");
            if(index > 0 && DoubleTryParseEx(stringValue.Substring(0, index), out value))
                return value * 0.001;

            index = stringValue.IndexOf("m");
            if(index > 0 && DoubleTryParseEx(stringValue.Substring(0, index), out value))
                return value;

            if(DoubleTryParseEx(stringValue, out value))
                return value * unitRatio;

            return 0.0;
        }

        /// <summary>
        /// Tries the text as a number, then again without a trailing V, so "400 V" gives 400. Null
        /// input, a null culture or text that still does not parse gives 0.
        /// </summary>
        public static double ParseVoltage(string stringValue, CultureInfo culture)
        {
            if (stringValue == null || culture == null)
                return 0.0;

            double value;
            if (double.TryParse(stringValue, NumberStyles.Any, culture, out value))
                return value;

          
            if (stringValue.EndsWith("V"))
                stringValue = stringValue.Substring(0, stringValue.Length - 1).Trim();

            if (double.TryParse(stringValue, NumberStyles.Any, culture, out value))
                return value;

            return 0.0;
        }
        /// <summary>
        /// Takes the number before the first A when that A is not at the start, so "16 A" gives 16.
        /// Otherwise the whole text is parsed. A failed parse leaves 0.
        /// </summary>
        private double ParseCurrent(string stringValue)
        {
            double current = 0;

            int indexStart = stringValue.IndexOf("A");
            if (indexStart > 0)
            {
                double.TryParse(stringValue.Substring(0, indexStart), NumberStyles.Any, _cultureInfo, out current);
            }
            else
            {
                double.TryParse(stringValue, NumberStyles.Any, _cultureInfo, out current);
            }

            return current;
        }
        /// <summary>
        /// Parses with the fixed culture, and unparseable text gives 0.
        /// </summary>
        private double ParseWeight(string stringValue)
        {
            double weight = 0;
            double.TryParse(stringValue, NumberStyles.Any, _cultureInfo, out weight);
            return weight;
        }

        /// <summary>
        /// Trims the text, then tries each fallback culture in order and returns the first success.
        /// When none succeeds, the value is 0.
        /// </summary>
        private bool DoubleTryParseEx(string text, out double value)
        {
            text = text.Trim();

            foreach (var cultureInfo in _doubleParsingCultures)
            {
                if (double.TryParse(text, NumberStyles.Any, cultureInfo, out value))
                    return true;
            }

            value = 0;
            return false;
        }

        /// <summary>
        /// Attaches the favourite handler to every product and rewrites busbar sizes. The power
        /// loss is copied to the reduced power loss. The larger of width and depth becomes the
        /// length and the smaller becomes the depth, and width is removed. For example, width 1.0
        /// and depth 0.03 become length 1.0 and depth 0.03, and equal values take the second
        /// branch.
        /// </summary>
        private void ProcessProducts()
        {
            foreach (var product in _products)
            {
                product.PropertyChanged += OnProductPropertyChanged;

                if (Helper.IsBusbar(product))
                {
                    // Width and depth are read before they are cleared below.
                    var width = Products.Helper.Width(product);
                    var depth = Products.Helper.Depth(product);

                    object value;
                    if (product.GetValueFast(Helper.PowerLossProperty, out value))
                        product.SetValueFast(Helper.ReducedPowerLossProperty, value);

                    product.ClearValueFast(Products.Helper.WidthProperty);
                    product.ClearValueFast(Products.Helper.DepthProperty);

                    if (width > depth)
                    {
                        product.SetValueFast(Products.Helper.LengthProperty, width);
                        product.SetValueFast(Products.Helper.DepthProperty, depth);
                    }
                    else
                    {
                        product.SetValueFast(Products.Helper.LengthProperty, depth);
                        product.SetValueFast(Products.Helper.DepthProperty, width);
                    }
                }
            }
        }

        /// <summary>
        /// Returns one InvariantValue per distinct text within a parse, so repeated titles and
        /// names share one object.
        /// </summary>
        private static InvariantValue<string> CreateInvariantValue(ParsingContext parsingContext, string value)
        {
            InvariantValue<string> name = null;
            if (parsingContext.InvariantValueCache.TryGetValue(value, out name))
                return name;

            name = new InvariantValue<string>(value);
            parsingContext.InvariantValueCache[value] = name;
            return name;
        }

        /// <summary>
        /// Caches by path only, so a later entry with the same path reuses the first object and its
        /// checksum.
        /// </summary>
        private static IUri CreateUri(ParsingContext parsingContext, string path, string checkSum)
        {
            IUri uri = null;
            if (parsingContext.UriCache.TryGetValue(path, out uri))
                return uri;

            if (checkSum != null) checkSum = string.Intern(checkSum);
            uri = new UriWithCheckSum(checkSum, path);
            parsingContext.UriCache[path] = uri;
            return uri;
        }

        private static IUri CreateOnlineCatalogUri(ParsingContext parsingContext, string path)
        {
            IUri uri = null;
            if (parsingContext.UriCache.TryGetValue(path, out uri))
                return uri;

            // The path is interned before it becomes the cache key and the relative URI.
            path = string.Intern(path);
            uri = new OnlineCatalogUri(new Uri(path, UriKind.Relative));
            parsingContext.UriCache[path] = uri;
            return uri;
        }

        /// <summary>
        /// Online data sheet links are cached by catalog number in the same cache that holds paths.
        /// </summary>
        private static IUri CreateOnlineDataSheetUri(ParsingContext parsingContext, string catalogNumber)
        {
            IUri uri = null;
            if (parsingContext.UriCache.TryGetValue(catalogNumber, out uri))
                return uri;

            uri = new OnlineDataSheetUri(catalogNumber);
            parsingContext.UriCache[catalogNumber] = uri;
            return uri;
        }

        /// <summary>
        /// Empty paths and group owners are ignored. Otherwise the name and the link come from the
        /// parse caches.
        /// </summary>
        private static void AddImageAppearance(object owner, string name, string path, string checkSum, string tag, ParsingContext parsingContext)
        {
            if (string.IsNullOrEmpty(path))
                return;
            if (owner is Group)
                return;
            AddImageAppearance(owner, CreateInvariantValue(parsingContext, name), CreateUri(parsingContext, path, checkSum), tag);
        }

        private static void AddDataSheet(object owner, string name, string path, string checkSum, ParsingContext parsingContext)
        {
            var namedUri = new NamedUri(CreateUri(parsingContext, path, checkSum), name);
            var dataSheet = new InvariantValue<INamedUri>(namedUri);
            AddDataSheet(owner, dataSheet, parsingContext);
        }

        /// <summary>
        /// Adds the sheet to the owner's data sheet list when the owner has dynamic properties.
        /// When no list of this exact type is stored, a new list holding only this sheet is stored.
        /// </summary>
        private static void AddDataSheet(object owner, InvariantValue<INamedUri> dataSheet, ParsingContext parsingContext)
        {
            if (owner is DynamicProperties)
            {
                var dataSheets = Products.Helper.DataSheetUris(owner as DynamicProperties) as List<IMultiCulture<INamedUri>>;
                if (dataSheets == null)
                {
                    dataSheets = new List<IMultiCulture<INamedUri>>(2);
                    dataSheets.Add(dataSheet);
                    Products.Helper.SetDataSheetUris(owner as DynamicProperties, dataSheets);
                }
                else
                    dataSheets.Add(dataSheet);
            }
        }

        /// <summary>
        /// The unit attribute is trimmed before lookup, so " mm " counts as millimetres.
        /// </summary>
        private static double UnitRatio(XmlReader reader)
        {
            var unit = reader.GetAttribute("unit");

            if (unit != null)
                unit = unit.Trim();

            return UnitRatio(unit);
        }

        /// <summary>
        /// Returns the factor from the unit to metres, square metres or kilograms, and the Latin
        /// and Cyrillic spellings match alike. Any other name, including null, throws
        /// NotSupportedException, which inside a parser ends in Parse's error handling.
        /// </summary>
        private static double UnitRatio(string unitName)
        {
            if (unitName == "mm" || unitName == "мм")
                return 0.001;

            if (unitName == "mm²" || unitName == "мм²")
                return 0.000001;

            // weight
            if (unitName == "kg" || unitName == "кг" || unitName == "kg." || unitName == "кг.")
                return 1;

            throw new NotSupportedException(string.Format("Unknown unit name: {0}", unitName));
        }

        /// <summary>
        /// Skips forward to the end element with the given name. When the reader already sits on an
        /// end element it stays there, and that element is taken as the end.
        /// </summary>
        private static void ReadUntilEndOfElement(XmlTextReader reader, string elementName)
        {
            if(reader.NodeType == XmlNodeType.EndElement)
                return;

            while(reader.Read())
            {
                if(reader.NodeType == XmlNodeType.EndElement && String.Equals(reader.Name, elementName))
                    break;
            }
        }

        /// <summary>
        /// Set by Open and cleared by Close. Availability and loading depend on it.
        /// </summary>
        bool _isOpened;
        string _fileName;
        /// <summary>
        /// Fixed culture used by the number parsers that take a single culture.
        /// </summary>
        CultureInfo _cultureInfo = new CultureInfo("cs");
        CultureInfo[] _doubleParsingCultures;

        List<Group> _groups;
        /// <summary>
        /// Groups not yet known to contain an article during a read. DoRead removes the ones still
        /// listed at the end.
        /// </summary>
        List<Group> _unusedGroups;
        /// <summary>
        /// User-defined groups. Unlike the cached lists, this list is kept through InvalidateCache.
        /// </summary>
        List<Group> _userGroups;
        List<Product> _products;
        DateTime _publicationDate;

        Dictionary<string, Action<XmlTextReader, object, ParsingContext>> _parsers;
        /// <summary>
        /// Catalog numbers of favourited products. It is also kept through InvalidateCache and is
        /// replaced whenever the side file is read.
        /// </summary>
        SortedSet<string> _favoritedProductCatalogNumbers;

        object _syncLock = new object();
        /// <summary>
        /// Placeholder products created by AddEmptyProduct, kept so that DeleteEmptyProducts can
        /// find them.
        /// </summary>
        List<Product> _emptyProducts = new List<Product>();

        Dictionary<string, string> _productTypeNames;
        Dictionary<string, ProductType> _productTypes;

        /// <summary>
        /// Set when a product's favourite flag changes, and cleared after the favourites are
        /// stored.
        /// </summary>
        bool _favoritedProductsChanged;

        /// <summary>
        /// Caches that live for a single DoRead, so equal texts and links share objects only within
        /// one read.
        /// </summary>
        private class ParsingContext
        {
            public ParsingContext()
            {
                UriCache = new Dictionary<string, IUri>();
                InvariantValueCache = new Dictionary<string, InvariantValue<string>>();
            }


            public Dictionary<string, IUri> UriCache { get; private set; }


            public Dictionary<string, InvariantValue<string>> InvariantValueCache { get; private set; }
        }

        private static Guid _favoritedProductGroupId = new Guid("1BB103A5-7967-40E7-AD7C-6A77CAA2992C");
    }
}
