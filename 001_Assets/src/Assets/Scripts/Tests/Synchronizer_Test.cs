/*
 * Drives a ForcedSynchronization by hand through a test request type. The test acts as the server:
 * it fills in the text and done flag of each pending request, then polls the synchronization to
 * move it to its next step. The first request is the download, and the upload follows it.
 */
using System.Collections.Generic;
using Drasania.Net;
using SharpUnit;
using UnityEngine;

// A forced synchronization takes in the server's copies (getuserdata) and sends back (setuserdata)
// what the server lacks; here purchases: the server's bike is added, the local free rockets are uploaded.
public class Synchronizer_Test : TestCase
{
	/// <summary>
	/// Requests go through TestingWWW, so nothing is sent. Purchases are saved to a path used only
	/// by this test.
	/// </summary>
	public override void SetUp()
	{
		HTTPRequestHandler.SetWWWType(typeof(TestingWWW));
		Purchases.SetSaveFilePath(Paths.Combine(Paths.DocumentsPath, "sync_test_purchases.msm2"));
	}

	public override void TearDown()
	{
		Object.DestroyImmediate(MonoSingleton<Purchases>.instance.gameObject);
		HTTPRequestHandler.SetWWWType(typeof(RealWWW));
	}

	[UnitTest]
	public void TestMergeAndSendBack()
	{
		Purchases purchases = MonoSingleton<Purchases>.instance;
		purchases.AddFreeRockets(5, "test");
		var client = new AuthenticatedClient("game", "1", "android", "0.6", new User("u1", "pw", "rider", "Rider", null));
		bool synchronized = false;
		var sync = new ForcedSynchronization(client, new List<Synchronizable> { purchases }, () => synchronized = true, (status, message) => {});

		var www = (TestingWWW)HTTPRequestHandler.latestWww;
		// The purchases arrive as a JSON string inside the JSON reply, hence the doubled escapes:
		// the server holds bike 2 and 2 free rockets.
		www.text = "{\"result\":\"SUCCESS\",\"data\":{\"purchases\":\"{\\\"Bikes\\\":{\\\"2\\\":true},\\\"Free Rockets\\\":2}\"}}";
		www.isDone = true;
		sync.Poll();
		Assert.True(purchases.IsBikePurchased(2));
		// After the merge, the local 5 free rockets stay 5 rather than becoming the server's 2.
		Assert.True(purchases.GetNumberOfFreeRockets() == 5);

		// That Poll started a new request, so latestWww is now the upload.
		www = (TestingWWW)HTTPRequestHandler.latestWww;
		Assert.True(www.url.EndsWith("setuserdata"));
		Assert.True(((string)HTTPRequestHandler.latestParameters["json"]).Contains("Free Rockets"));
		www.text = "{\"result\":\"SUCCESS\"}";
		www.isDone = true;
		// Answering the upload with SUCCESS ends the synchronization, which calls its done
		// callback.
		sync.Poll();
		Assert.True(synchronized);
	}
}
