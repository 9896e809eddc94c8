using System;
using LorsaRa.Common;
using LorsaRa.Common.Prices;
using LorsaRa.Common.XML;

namespace CalreLor.Core
{
	/// <summary>
	/// Defines the server configuration.
	/// </summary>
	public class ServerConfiguration : ISerializable
	{
		/// <summary>
		/// Initializes a new instance of the class.
		/// </summary>
		public ServerConfiguration()
		{
			DataPath = Properties.Settings.Default.DataPath;
		}

		/// <summary>
		/// Gets or sets the default country shortcut which represents the used currency.
		/// </summary>
		public string CountryShortcut { get; set;}

		/// <summary>
		/// Gets or sets the terms of use.
		/// </summary>
		public string TermsOfUse { get; set;}

		/// <summary>
		/// Gets or sets the general terms.
		/// </summary>
		public string GeneralTerms { get; set;}

		/// <summary>
		/// Gets or sets the GDPR terms.
		/// </summary>
		public string GDPRTerms { get; set;}

		/// <summary>
		/// Gets or sets which server email address displayed in the customer service page.
		/// </summary>
		public string SupportEmail { get; set;}

		/// <summary>
		/// Gets or sets the database file name (and path).
		/// </summary>
		public string DatabaseFilePath { get; set;}

		/// <summary>
		/// Gets or sets the tutorial video.
		/// </summary>
		public string TutorialVideo { get; set;}

		/// <summary>
		/// Gets the images data path.
		/// </summary>
		public string DataPath { get; private set; }

		/// <summary>
		/// Gets or sets the web search link.
		/// </summary>
		public string WebPageSearch { get; set;}

		/// <summary>
		/// Gets or sets the web shop link.
		/// </summary>
		public string WebShopPage { get; set;}

		/// <summary>
		/// Gets or sets the countries.
		/// </summary>
		public string[] Countries { get; set;}

		/// <summary>
		/// Gets or sets the Email.
		/// </summary>
		public string Email { get; set;}

		/// <summary>
		/// Gets or sets the Web site link.
		/// </summary>
		public string WebSite { get; set;}

		/// <summary>
		/// Gets or sets the currency.
		/// </summary>
		public ICurrency Currency { get; set; }

		public Uri CreateAccountUri { get { return new Uri(this.WebShopPage + "customer/account/login/"); } }

		/// <summary>
		/// Gets or sets the video.
		/// </summary>
		public string Video { get; set;}

		/// <summary>
		/// Gets or sets the user's first name.
		/// </summary>
		public string FirstName { get; set;}

		/// <summary>
		/// Gets or sets the user's last name.
		/// </summary>
		public string LastName { get; set;}

		/// <summary>
		/// Gets or sets the user's company name.
		/// </summary>
		public string CompanyName { get; set;}

		/// <summary>
		/// Gets or sets the user's email.
		/// </summary>
		public string UserEmail { get; set;}

		/// <summary>
		/// Gets or sets the user's phone.
		/// </summary>
		public string UserPhone { get; set;}

		/// <summary>
		/// Gets or sets the user's city.
		/// </summary>
		public string UserCity { get; set;}

		/// <summary>
		/// Gets or sets the user's zip code.
		/// </summary>
		public string UserZipCode { get; set;}

		/// <summary>
		/// Gets or sets the user's street
		/// </summary>
		public string UserStreet { get; set;}

		#region ISerializable Members

		public void Serialize(ISerializationData data)
		{
			data.AddReferenceType<string>(this.CountryShortcut, "CountryShortcut");
			data.AddReferenceType<string>(this.DatabaseFilePath, "DatabaseFilePath");
			data.AddReferenceType<string>(this.DataPath, "DataPath");
			data.AddReferenceType<string>(this.WebPageSearch, "WebPageSearch");
			data.AddReferenceType<string>(this.WebShopPage, "WebShopPage");
			data.AddArray<string>(this.Countries, "Countries", false, LorsaRa.Common.XML.SerializationType.String);
			data.AddReferenceType<string>(this.Email, "Email");
			data.AddReferenceType<string>(this.WebSite, "WebSite");
			data.AddReferenceType<ICurrency>(this.Currency, "Currency");
		}

		#endregion

		#region IObjectActivator Members
		public class Activator : IObjectActivator
		{
			#region IObjectActivator Members

			public bool CanFillProperties
			{
				get { return true; }
			}

			public object CreateObject(IDeserializationData data)
			{
				return new ServerConfiguration();
			}

			public void FillProperties(IDeserializationData data, object item)
			{	
				(item as ServerConfiguration).CountryShortcut = data.GetPropertyValue<string>("CountryShortcut", null);
				(item as ServerConfiguration).DatabaseFilePath = data.GetPropertyValue<string>("DatabaseFilePath", null);
				(item as ServerConfiguration).DataPath = data.GetPropertyValue<string>("DataPath", null);
				(item as ServerConfiguration).WebPageSearch = data.GetPropertyValue<string>("WebPageSearch", null);
				(item as ServerConfiguration).WebShopPage = data.GetPropertyValue<string>("WebShopPage", null);
				(item as ServerConfiguration).Countries = data.GetPropertyValue<string[]>("Countries", null);
				(item as ServerConfiguration).Email = data.GetPropertyValue<string>("Email", null);
				(item as ServerConfiguration).WebSite = data.GetPropertyValue<string>("WebSite", null);
				(item as ServerConfiguration).Currency = data.GetPropertyValue<ICurrency>("Currency", null);
			}

			#endregion
		}
		#endregion 
	}
}
