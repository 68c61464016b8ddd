/*
 * Unit tests for HTTPUtil.ParseQueryString, covering the dictionary it must return for
 * well-formed, partial, malformed, empty and null query strings. The expected counts fix how
 * separators are handled: '&' splits pairs, '=' splits a key from its value, and empty pieces are
 * dropped.
 */
using System;
using SharpUnit;
using System.Collections.Generic;

public class HttpUtil_Test : TestCase
{
    public HttpUtil_Test() {}


    [UnitTest]
    public void TestParseQueryStrings()
    {
        Dictionary<string, string> d = HTTPUtil.ParseQueryString(
            "hatter=mad&hare=march&cards=52&dormouse=sleeping&raven=writing_desk");
        Assert.True(d.Count == 5);
        Assert.Equal(d["hatter"], "mad");
        Assert.Equal(d["hare"], "march");
        Assert.Equal(d["cards"], "52");
        Assert.Equal(d["dormouse"], "sleeping");
        Assert.Equal(d["raven"], "writing_desk");

        // A key with no '=' must still be stored, which gives five entries here: three bare keys
        // and two pairs.
        Dictionary<string, string> e = HTTPUtil.ParseQueryString(
            "hatter&hare=march&cards&dormouse&raven=writing_desk");
        Assert.True(e.Count == 5);
        Assert.True(e.ContainsKey("hatter"));
        Assert.Equal(e["hare"], "march");
        Assert.True(e.ContainsKey("cards"));
        Assert.True(e.ContainsKey("dormouse"));
        Assert.Equal(e["raven"], "writing_desk");

        // Runs of '&' and '=' must count as one separator. Segments with no key are dropped, which
        // gives three entries: "hatter==mad" becomes hatter=mad and "cards====" becomes a bare
        // cards key.
        Dictionary<string, string> f = HTTPUtil.ParseQueryString(
            "&&&&====hatter==mad&&&&hare====march===&&&cards====");
        Assert.True(f.Count == 3);
        Assert.Equal(f["hatter"], "mad");
        Assert.Equal(f["hare"], "march");
        Assert.True(f.ContainsKey("cards"));

        Dictionary<string, string> g = HTTPUtil.ParseQueryString(
            "?hatter=mad&hare??=march??&?cards=52??&dormouse=sleeping&?raven=writing_desk");
        // Six entries are expected because '?' must split like '&'. "hare??=march??" yields the
        // bare key hare, then the piece "=march", which must become the key march.
        Assert.True(g.Count == 6);
        Assert.Equal(g["hatter"], "mad");
        Assert.True(g.ContainsKey("hare"));
        Assert.True(g.ContainsKey("march"));
        Assert.Equal(g["cards"], "52");
        Assert.Equal(g["dormouse"], "sleeping");
        Assert.Equal(g["raven"], "writing_desk");

        // Input made only of separators, an empty string or null must all give an empty dictionary
        // rather than throw.
        Dictionary<string, string> g0 = HTTPUtil.ParseQueryString("?&=");
        Dictionary<string, string> g1 = HTTPUtil.ParseQueryString(String.Empty);
        Dictionary<string, string> g2 = HTTPUtil.ParseQueryString(null);
        Assert.True(g0.Count == 0);
        Assert.True(g1.Count == 0);
        Assert.True(g2.Count == 0);
    }



}
