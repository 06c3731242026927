/*
 * Keeps the shop's product ids, applies a server price list to them, and passes store purchases
 * and restores to UserMemory before shopController refreshes its buttons. SetGooglePlayProductList
 * must run before AutoSetProductPriceByText, because only listed ids get a price.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// 商店与应用商店的连接：商品价格（服务器下发的价格表）、购买与恢复购买
/// </summary>
public class IAPScript : MonoBehaviour
{
    /// <summary>
    /// 服务器的价格表：每行“商品ID\t价格[\t促销]”
    /// </summary>
    internal static string _productPriceText;

    public ShopController shopController;
    List<string> productIds = new List<string>();

    public void SetGooglePlayProductList(List<ShopProductScript.ProductCore> productList)
    {
        productIds.Clear();
        foreach (var product in productList)
        {
            productIds.Add(product.productId);
        }
    }

    public void AutoSetProductPriceByText()
    {
        if (string.IsNullOrEmpty(_productPriceText))
        {
            return;
        }
        // Example: the line "A01\t6.00\r" becomes the fields A01 and 6.00 and gives
        // SetPrice("A01", "6.00", empty). Lines with one field or with an unlisted id are skipped.
        foreach (var line in _productPriceText.Split('\n'))
        {
            var fields = line.Trim('\r').Split('\t');
            if (fields.Length > 1 && productIds.Contains(fields[0]))
            {
                shopController.SetPrice(fields[0], fields[1], fields.Length > 2 ? fields[2] : string.Empty);
            }
        }
    }

    public void BuyProduct(string productId)
    {
        Billing.Store.Purchase(productId, (id, purchased) =>
        {
            if (purchased)
            {
                UserMemory.AddPurchaseId(id);
            }
            else
            {
                //商店没有完成购买：提示连接网络
                shopController.cannotConeticPanel.gameObject.SetActive(true);
                // SendMessage calls a method named IAPResponse on the components of the shop
                // controller's GameObject.
                shopController.SendMessage("IAPResponse", "NoNetwork");
            }
            Debug.Log("BuyProduct " + id + (purchased ? " purchased" : " not purchased"));
            shopController.UpdateButton();
        });
    }

    public void RefreshProductId()
    {
        Billing.Store.Restore(ids =>
        {
            // AddPurchaseId skips ids that are already owned and saves after each new one.
            foreach (var id in ids)
            {
                UserMemory.AddPurchaseId(id);
            }
            Debug.Log("RefreshProductId restored " + ids.Length);
            shopController.UpdateButton();
        });
    }
}
