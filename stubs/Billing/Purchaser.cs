// Stand-in for the app store's billing service (in-app purchases): nothing is sold here.
// Every purchase is answered unpaid and no product is owned; only a test's own call can mark one owned.
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;

[assembly: InternalsVisibleTo("Tests")]

public class PurchaseResult
{
    public bool isSuccess;
}

public static class Purchaser
{
    static readonly HashSet<string> owned = new HashSet<string>();

    public static bool IsPurchased(string id)
    {
        return owned.Contains(id);
    }

    public static void Buy(string id, Action<PurchaseResult> callBack)
    {
        callBack(new PurchaseResult { isSuccess = false });
    }

    // Tests only: marks a product owned (true) or not owned again (false), as a finished purchase or a refund would.
    internal static void SetOwnedForTest(string id, bool isOwned)
    {
        if (isOwned) owned.Add(id);
        else owned.Remove(id);
    }
}
