/*
 * Unit tests for MutableDictionary: storing and reading strings and ints, HasKey, WithDefault on a
 * missing key, and chained indexing into nested dictionaries and lists. SetUp creates a new empty
 * dictionary before each test, so no test sees another test's keys.
 */
using System.Collections.Generic;
using SharpUnit;
using BinaryWriterNoAlloc;


public class MutableDictionary_Test : TestCase
{
    private MutableDictionary _this;



    public MutableDictionary_Test() {}



    public override void SetUp()
    {
        _this = new MutableDictionary();
    }


    public override void TearDown()
    {
        _this = null;
    }


    [UnitTest]
    public void TestAddString()
    {
        _this["test"] = "somestring";
        Assert.Equal("somestring", (string)_this["test"]);
    }


    [UnitTest]
    public void TestAddInt()
    {
        _this["test"] = 1234;
        Assert.Equal(1234, (int)_this["test"]);
    }


    [UnitTest]
    public void TestCheckForNonExistingEntry()
    {
        Assert.False(_this.HasKey("test"));
    }


    [UnitTest]
    public void TestCheckForExistingEntry()
    {
        _this["test"] = 1234;
        Assert.True(_this.HasKey("test"));
    }


    [UnitTest]
    public void TestGetStringWithDefaultValue()
    {
        _this["test"] = "somestring";
        Assert.Equal("somestring", _this["test"].WithDefault("defaultstring"));
        // Reading the missing key "nope" must not throw. It must return a value whose WithDefault
        // gives back the supplied fallback.
        Assert.Equal("defaultstring", _this["nope"].WithDefault("defaultstring"));
    }


    [UnitTest]
    public void TestDictInDict()
    {
        MutableDictionary d = new MutableDictionary();
        d["key"] = "somevalue";
        _this["test"] = d;
        // Chained indexing requires the stored dictionary to be readable by key through the outer
        // dictionary's return value.
        Assert.Equal("somevalue", (string)_this["test"]["key"]);
    }


    [UnitTest]
    public void TestArrayInDict()
    {
        List<object> arr = new List<object>();
        arr.Add("somevalue");
        _this["test"] = arr;
        // An integer index on the returned value must reach the elements of a stored List<object>.
        Assert.Equal("somevalue", (string)_this["test"][0]);
    }
}
