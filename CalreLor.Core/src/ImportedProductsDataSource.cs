using LorsaRa.Common;
using LorsaRa.Common.Collections;
using LorsaRa.Data;
using LorsaRa.Products;
using System;
using System.IO;

namespace CalreLor.Core
{
  /// <summary>
  /// Device data source containing only products
  /// </summary>
  public class ImportedProductsDataSource : CompressedXmlDataSource
  {
    /// <summary>
    /// Identify readers and writers
    /// </summary>
    public static readonly Guid CustomProductGroupId = new Guid("CB9762AD-3DB2-41C3-A947-C6FC65C74F59");

    #region Constructors

    /// <summary>
    /// Constructor
    /// </summary>
    public ImportedProductsDataSource(WriteFormat writeFormat = WriteFormat.None) : base(writeFormat, Path.Combine(DeploymentManager.Instance.DataDirectory, "UserDatabase.db"))
    {
      // Readers are always set up. Writers are set up only when a write format is requested, so a
      // WriteFormat.None source stays read-only.
      this.Reader.Initializators.Add(Helper.SetupProductsDataSourceReaders);
      if (writeFormat != WriteFormat.None)
      {
        Helper.SetupProductsDataSourceWriters(this);
      }
    }

    #endregion

    #region Properties

    /// <summary>
    /// See <see cref="IPersistent.Name" />
    /// </summary>
    public override string Name
    {
      get { return "DataSource"; }
    }

    /// <summary>
    /// See <see cref="IPersistent.Version" />
    /// </summary>
    public override Version Version
    {
      get
      {
        // The stored version follows the application version, not a fixed format number.
        return DeploymentManager.Instance.Version;
      }
    }

    #endregion

    #region Methods

    /// <summary>
    /// Raises <see cref="RefreshRequired"/> event
    /// </summary>
    public void OnRefresh()
    {
      // This only raises the event. Reloading is left to the subscribers.
      this.RefreshRequired?.Invoke(this, EventArgs.Empty);
    }

    #endregion

    #region Events

    /// <summary>
    /// Occurs when device data should be re-read from the hard disk
    /// </summary>
    public event EventHandler RefreshRequired;

    #endregion

    /// <summary>
    /// Creates the group for custom products.
    /// </summary>
    public static Group CreateCustomProductGroup()
    {
      //Create all needed instances
      Group customProductGroup = new Group(
        new ResourceValue<string>("CustomGroupName"),
        null
        );

      //Set identity
      customProductGroup.Id = CustomProductGroupId;

      // Get Image path
      String imagePath = Path.Combine(ApplicationInfo.Instance.Folder, "Data", "thumb66x66", "CustomGroup.png");

      AddImageAppearance(customProductGroup, "Image", imagePath, null, "thumbnails");

      return customProductGroup;
    }

    private static void AddImageAppearance(object owner, string name, String path, string checkSum, string tag)
    {
      if (owner is Product)
      {
        (owner as Product).Appearances.Add(new ImageAppearance(
              new InvariantValue<string>(name),
              tag,
              new UriWithCheckSum(checkSum, path)
              ));
      }
    }

    #region Overrides

    /// <summary>
    /// Gets value indicating whether datasource is available or not
    /// </summary>
    protected override bool GetIsAvailable()
    {
      // Availability depends only on whether the database file exists. Its contents are not
      // checked here.
      return File.Exists(this.FileName);
    }

    #endregion
  }
}
