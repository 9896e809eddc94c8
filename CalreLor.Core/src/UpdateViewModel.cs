using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Diagnostics;
using System.Net;
using LorsaRa.Common;
using LorsaRa.Common.Collections;
using LorsaRa.Common.IO;
using LorsaRa.Common.MVVM;
using LorsaRa.Common.PropertyDefinitions;
using LorsaRa.UI.WPF;
using LorsaRa.UI.WPF.PropertyDefinitions;

namespace CalreLor.Core
{
	/// <summary>
	/// Defines the update view model.
	/// </summary>
	public class UpdateViewModel : SimpleViewModelBase<object>
	{
		/// <summary>
		/// One row of the update grid: a version and its list of changes.
		/// </summary>
		public class Item
		{
			public static readonly IProperty VersionProperty;

			public static readonly IProperty ChangesProperty;

			/// <summary>
			/// Registers the two read-only columns with localized headers. They are created once
			/// and shared by all view models.
			/// </summary>
			static Item()
			{
				VersionProperty = LorsaRa.Common.PropertyDefinitions.Helper.PropertyOf<Item>("Version", true, false, null);
				LorsaRa.Common.Metadata.Name[VersionProperty.Metadata] = ResourceValue<string>.GetValue("Version");
				LorsaRa.Common.Metadata.IsReadOnly[VersionProperty.Metadata] = true;

				ChangesProperty = LorsaRa.Common.PropertyDefinitions.Helper.PropertyOf<Item>("Changes", true, false, null);
				LorsaRa.Common.Metadata.Name[ChangesProperty.Metadata] = ResourceValue<string>.GetValue("ApplicationVersionChanges");
				LorsaRa.Common.Metadata.IsReadOnly[ChangesProperty.Metadata] = true;
			}

			private Version _version;
			private IEnumerable<IMultiCulture<string>> _changes;

			public Item(Version version, IEnumerable<IMultiCulture<string>> changes)
			{
				_version = version;
				_changes = changes;
			}
			public IEnumerable<IMultiCulture<string>> Changes
			{
				get { return _changes; }
			}
			public Version Version
			{
				get { return _version; }
			}
		}

		IList<Item> _items;
		ObservableCollection<IProperty> _properties;

		/// <summary>
		/// Initializes a new instance of the class.
		/// </summary>
		public UpdateViewModel()
		{
			_properties = new ObservableCollection<IProperty>();
			this.Properties.Add(Item.VersionProperty);
			this.Properties.Add(Item.ChangesProperty);

			LorsaRa.UI.WPF.PropertyDefinitions.Metadata.DirectViewerTemplateToDataGridColumn[Item.ChangesProperty.Metadata] = false;
		}

		/// <summary>
		/// Gets the items.
		/// </summary>
		public IEnumerable<Item> Items
		{
			get
			{
				// Created on first read and cached. Later changes to the available version are not
				// reflected.
				if (_items == null)
					_items = CreateItems();
				return _items;
			}
		}

		/// <summary>
		/// Gets the item properties.
		/// </summary>
		public ObservableCollection<IProperty> Properties
		{
			get { return _properties; }
		}

		/// <summary>
		/// Initializes the commands.
		/// </summary>
		protected override void InitCommands()
		{
			//commit changes
			this.Commands.Add(OnUpdate, null, "Update", ResourceValue<string>.GetValue("Update"), null);
			this.Commands.Add(OnCancel, null, "Cancel", ResourceValue<string>.GetValue("Cancel"), null);
		}

		/// <summary>
		/// Called when update.
		/// </summary>
		private void OnUpdate()
		{
			// Leaves this view before the progress view is shown. Cancel passes false instead.
			base.NavigateBack(true);

			DownloadProgressViewModel vm = new DownloadProgressViewModel();
			WebClientEx webClient = DeploymentManager.Instance.InitializeWebClient();
			vm.WebClient = webClient;
			vm.Model = ResourceValue<string>.GetValue("DownloadingUpdates");
			// The handler unsubscribes and disposes the client itself, so nothing else may dispose
			// it.
			webClient.DownloadFileCompleted += new AsyncCompletedEventHandler(OnFileDownloadCompleted);
			webClient.DownloadFileAsync(DeploymentManager.Instance.GetUpdateFileUri(), DeploymentManager.Instance.GetLocalUpdateFilePath(), 3, null);
			NavigationService.Current.NavigateTo(vm, false);
		}

		/// <summary>
		/// Called when cancel.
		/// </summary>
		private void OnCancel()
		{
			base.NavigateBack(false);
		}

		/// <summary>
		/// Called when file download completed.
		/// </summary>
		/// <param name="sender">The sender.</param>
		/// <param name="e">The <see cref="AsyncCompletedEventArgs"/> instance containing the event data.</param>
		private void OnFileDownloadCompleted(object sender, AsyncCompletedEventArgs e)
		{
			(sender as WebClient).DownloadFileCompleted -= OnFileDownloadCompleted;
			(sender as WebClient).Dispose();
			// Only a download that completed without error or cancellation launches the installer.
			if (e.Error == null && !e.Cancelled)
			{
				ProcessHelper.CloseCurrentProcess(true);		//silent installer closes already the current application not to occur issue: The process cannot access the file ... because it is being used by another process
				Process.Start(new ProcessStartInfo(DeploymentManager.Instance.GetLocalUpdateFilePath(), "/Silent /NoCancel /overrideIfAlreadyInstalled y"));
			}
			else
			{
				// A cancelled download shows no error. The temporary directory is cleared after
				// both a failure and a cancellation.
				if (!e.Cancelled)
					NavigationService.Current.ShowErrorMessageBox(ResourceValue<string>.GetValue("DownloadingFilesFailed"));
				DeploymentManager.Instance.ClearTempDirectory();
			}
		}

		/// <summary>
		/// Creates the items.
		/// </summary>
		/// <returns>IList.</returns>
		private IList<Item> CreateItems()
		{
			// Always a single item: the available version, with the changes between the installed
			// version and that one.
			return new List<Item>() { new Item(DeploymentManager.Instance.AvailableVersion, DeploymentManager.Instance.GetChanges(DeploymentManager.Instance.Version, DeploymentManager.Instance.AvailableVersion)) };
		}
	}
}
