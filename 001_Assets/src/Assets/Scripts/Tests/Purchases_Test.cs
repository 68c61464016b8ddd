/*
 * Exercises the Purchases singleton: merging purchase dictionaries parsed from JSON, syncing
 * rocket counters, and moving an old rocket key. Each test takes
 * MonoSingleton<Purchases>.instance, and TearDown destroys that instance's GameObject so the next
 * test starts without the last one's state. Merge takes a dictionary as the server's copy and
 * folds its entries into local state. It returns whether local state holds something that copy
 * lacks, which is the signal that local data should be sent again.
 */
using UnityEngine;
using SharpUnit;
public class Purchases_Test : TestCase
{
        /// <summary>
        /// Server copy with bikes 2 to 4, the pro colors item and the bought-anything flag;
        /// morePurchasesJson is a superset that adds bikes 5 and 6 and heart decals.
        /// </summary>
        private static string purchasesJson="{\"Bikes\":{\"2\":true,\"3\":true,\"4\":true},\n\t\t\"Customize Items\":{\"pro colors\":true},\n\t\t\"Bought Anything\":true}";
        private static string morePurchasesJson="{\"Bikes\":{\"2\":true,\"3\":true,\"4\":true,\"5\":true,\"6\":true},\n\t\t\"Customize Items\":{\"pro colors\":true, \"heart decals\":true},\n\t\t\"Bought Anything\":true}";
        /// <summary>
        /// Holds only an empty Bikes object, so it lacks everything the other fixtures contain.
        /// </summary>
        private static string emptyPurchasesJson="{\"Bikes\":{}}";
        /// <summary>
        /// Rocket fixtures for TestSyncRockets, each giving bought, free and used counts as a
        /// server copy would.
        /// </summary>
        private static string rocketJson1="{\"Bought Rockets\":3, \n" +
										  "\t\t\t\t\t\t\t\t\t\"Free Rockets\":6, \n"  +
										  "\t\t\t\t\t\t\t\t\t\"Used Rockets\":4}";
        private static string rocketJson2="{\"Bought Rockets\":10, \n" +
										  "\t\t\t\t\t\t\t\t\t\"Free Rockets\":2, \n"  +
										  "\t\t\t\t\t\t\t\t\t\"Used Rockets\":8}";
	
	#region main test runner methods

    public Purchases_Test()
    {
    }
    
    public override void SetUp ()
    {
    }
    
    public override void TearDown ()
    {
        // Destroying the singleton's object between tests keeps one test's purchases and rockets
        // from leaking into the next.
        GameObject.DestroyImmediate(MonoSingleton<Purchases>.instance.gameObject);
    }

	#endregion //main test runner methods

    #region test methods

    [UnitTest]
    public void TestAllPurchasableItemsExist()
    {
        Unibiller.Initialise();
        PurchasableItem[] items=Unibiller.AllPurchasableItems;
        
    }

    [UnitTest]
    public void TestMergeEmptyLocalPurchases()
    {
        var test=MonoSingleton<Purchases>.instance;
        // Points the save path at a file that does not exist; the assert that follows requires
        // local state to start empty.
        Purchases.SetSaveFilePath("non-existing file");

        Assert.True(!test.HasBoughtAnything(),"The local purchases must be empty.");
        var serverDictionary=JSON.DeserializeString(purchasesJson);
        bool shouldResend=test.Merge(serverDictionary);
        Assert.True(!shouldResend, "The local purchases shouldn't have anything that the server doesn't.");
        Assert.True(test.HasBoughtAnything());
        Assert.True(test.IsBikePurchased(2));
        Assert.True(test.IsBikePurchased(3));
        Assert.True(test.IsBikePurchased(4));
        Assert.True(test.IsCustomizeItemPurchased("pro colors"));

    }

    [UnitTest]
    public void TestMergeEmptyServerPurchases()
    {
        var test=MonoSingleton<Purchases>.instance;
        Purchases.SetSaveFilePath("non-existing file");

        Assert.True(!test.HasBoughtAnything(),"The local purchases must be empty.");
        var serverDictionary=JSON.DeserializeString(purchasesJson);
        test.Merge(serverDictionary);
        var localDictionary=JSON.DeserializeString(emptyPurchasesJson);
        // Local state now holds the full purchasesJson set and this copy has none of it, so Merge
        // reports that local data should be resent, and nothing already owned is lost.
        bool shouldResend=test.Merge(localDictionary);
        Assert.True(shouldResend,"The local purchases should contain items that the server doesn't have.");
        Assert.True(test.HasBoughtAnything());
        Assert.True(test.IsBikePurchased(2));
        Assert.True(test.IsBikePurchased(3));
        Assert.True(test.IsBikePurchased(4));
        Assert.True(test.IsCustomizeItemPurchased("pro colors"));

    }
    [UnitTest]
    public void TestMergeEqualPurchases()
    {
        var test=MonoSingleton<Purchases>.instance;
        Purchases.SetSaveFilePath("non-existing file");

        Assert.True(!test.HasBoughtAnything(),"The local purchases must be empty.");
        var serverDictionary=JSON.DeserializeString(purchasesJson);
        test.Merge(serverDictionary);
        // The same dictionary object is merged twice, and identical content gives false.
        var localDictionary=serverDictionary;
        bool shouldResend=test.Merge(localDictionary);
        Assert.True(!shouldResend, "The local purchases shouldn't have anything that the server doesn't.");
        Assert.True(test.HasBoughtAnything());
        Assert.True(test.IsBikePurchased(2));
        Assert.True(test.IsBikePurchased(3));
        Assert.True(test.IsBikePurchased(4));
        Assert.True(test.IsCustomizeItemPurchased("pro colors"));

    }
    [UnitTest]
    public void TestMergeMoreServerPurchases()
    {
        var test=MonoSingleton<Purchases>.instance;
        Purchases.SetSaveFilePath("non-existing file");

        Assert.True(!test.HasBoughtAnything(),"The local purchases must be empty.");
        var serverDictionary=JSON.DeserializeString(purchasesJson);
        test.Merge(serverDictionary);
        var localDictionary=JSON.DeserializeString(morePurchasesJson);
        // This copy is a superset of local state: bikes 5 and 6 and heart decals are added, and
        // nothing needs resending.
        bool shouldResend=test.Merge(localDictionary);
        Assert.True(!shouldResend, "The local purchases shouldn't have anything that the server doesn't.");
        Assert.True(test.HasBoughtAnything());
        Assert.True(test.IsBikePurchased(2));
        Assert.True(test.IsBikePurchased(3));
        Assert.True(test.IsBikePurchased(4));
        Assert.True(test.IsBikePurchased(5));
        Assert.True(test.IsBikePurchased(6));
        Assert.True(test.IsCustomizeItemPurchased("pro colors"));
        Assert.True(test.IsCustomizeItemPurchased("heart decals"));

    }
    [UnitTest]
    public void TestMergeMoreLocalPurchases()
    {
        var test=MonoSingleton<Purchases>.instance;
        Purchases.SetSaveFilePath("non-existing file");

        Assert.True(!test.HasBoughtAnything(),"The local purchases must be empty.");
        var serverDictionary=JSON.DeserializeString(morePurchasesJson);
        test.Merge(serverDictionary);
        var localDictionary=JSON.DeserializeString(purchasesJson);
        // Local state came from the larger set, so merging the smaller copy returns true and still
        // keeps bikes 5 and 6 and heart decals.
        bool shouldResend=test.Merge(localDictionary);
        Assert.True(shouldResend, "The local purchases should contain items that the server doesn't have.");
        Assert.True(test.HasBoughtAnything());
        Assert.True(test.IsBikePurchased(2));
        Assert.True(test.IsBikePurchased(3));
        Assert.True(test.IsBikePurchased(4));
        Assert.True(test.IsBikePurchased(5));
        Assert.True(test.IsBikePurchased(6));
        Assert.True(test.IsCustomizeItemPurchased("pro colors"));
        Assert.True(test.IsCustomizeItemPurchased("heart decals"));

    }
    
    [UnitTest]
    public void TestSyncRockets()
    {
        var test=MonoSingleton<Purchases>.instance;
        
        test.AddFreeRockets(5, "test");
        test.AddPurchaseRockets(5);
        test.UseRocket();
        test.UseRocket();
        test.UseRocket();
        
        // Available is bought plus free minus used: 5 + 5 - 3 = 7.
        Assert.True(test.GetNumberOfBoughtRockets()==5);
        Assert.True(test.GetNumberOfFreeRockets()==5);
        Assert.True(test.GetNumberOfUsedRockets()==3);
        Assert.True(test.GetNumberOfAvailableRockets()==7);
        
        var serverDict=JSON.DeserializeString(rocketJson1);
        
        test.Merge(serverDict);
        
        // The expected values match each counter taking the larger of local and server: bought
        // max(5,3)=5, free max(5,6)=6, used max(3,4)=4, so available stays 5 + 6 - 4 = 7.
        Assert.True(test.GetNumberOfBoughtRockets()==5);
        Assert.True(test.GetNumberOfFreeRockets()==6);
        Assert.True(test.GetNumberOfUsedRockets()==4);
        Assert.True(test.GetNumberOfAvailableRockets()==7);
        
        serverDict=JSON.DeserializeString(rocketJson2);
        
        test.Merge(serverDict);
        
        // Second merge: bought max(5,10)=10, free max(6,2)=6, used max(4,8)=8, giving available 10
        // + 6 - 8 = 8.
        Assert.True(test.GetNumberOfBoughtRockets()==10);
        Assert.True(test.GetNumberOfFreeRockets()==6);
        Assert.True(test.GetNumberOfUsedRockets()==8);
        Assert.True(test.GetNumberOfAvailableRockets()==8);
    }
    
    [UnitTest]
    public void TestRocketsBackwardsCompability()
    {
        var test=MonoSingleton<Purchases>.instance;
        string key="Available Rockets";
        var availableRockets=test.GetNumberOfAvailableRockets();
        // Writes the old key straight into the dictionary as a long, 5L.
        test.dictionary[key]=5L;
        
        // Expected to delete the "Available Rockets" key and add its 5 to the available count read
        // before.
        test.BackwardsCompabilityMoveAvailableRocket();
        
        Assert.False(test.dictionary.HasKey(key));
        Assert.True(test.GetNumberOfAvailableRockets()==availableRockets+5);
    }



    #endregion //test methods
}
