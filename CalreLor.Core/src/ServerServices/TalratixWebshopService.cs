using CalreLor.Core.com.talratix.ws;
using System;
using System.Linq;
using System.Threading.Tasks;
using LorsaRa.Common;
using LorsaRa.Common.Collections;

namespace CalreLor.Core.ServerServices
{
  /// <summary>
  /// Puts the products of a switchgear item (catalogue number and quantity, as in the exports) into
  /// the user's cart of the web shop through the common web service.
  /// </summary>
  public class TalratixWebshopService : IWebshopService
  {
    public TalratixWebshopService()
    {
      System.Net.ServicePointManager.Expect100Continue = false;
    }

    /// <summary>
    /// False when the shop does not accept the credentials, the call fails or the cart is refused.
    /// </summary>
    public Task<bool> AddToTheCart(string countryCode, string userName, string password, Project.SwitchgearItem switchgearItem)
    {
      var items = switchgearItem.ItemsForExcelExport
        .Select(i => new shopCartItem { sku = i.Item.Value<string>(Helper.CatalogNumberProperty), qty = i.Quantity })
        .Where(i => !string.IsNullOrEmpty(i.sku))
        .ToArray();

      return Task.Run(() =>
      {
        if (string.IsNullOrEmpty(userName) || string.IsNullOrEmpty(password))
          return false;
        try
        {
          using (var service = new TalratixCommonWebService())
          {
            var token = service.get_shop_login_token(userName, password, countryCode);
            if (string.IsNullOrEmpty(token))
              return false;

            var exitCode = service.create_shop_cart(token, countryCode, items, out var message);
            if (exitCode != 0)
              ApplicationLog.Instance.AddEntry("Adding to the cart failed. Result:" + exitCode + " " + message + ".");
            return exitCode == 0;
          }
        }
        catch (Exception ex)
        {
          ApplicationLog.Instance.AddException(ex);
          return false;
        }
      });
    }
  }
}
