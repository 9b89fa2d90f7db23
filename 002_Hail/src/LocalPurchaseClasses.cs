/*
 * Plain data holders: one list of purchases, where each purchase pairs a product id with its
 * receipt string.
 */
using UnityEngine;
using System.Collections.Generic;

public class LocalPurchaseData
{
    public List<LocalPurchase> Purchases = new List<LocalPurchase>();
}

public class LocalPurchase
{
    public string ProductId;
    public string Receipt;

    public LocalPurchase()
    { }

    public LocalPurchase(string productId, string receipt)
    {
        Receipt = receipt;
        ProductId = productId;
    }
}
