/*
 * Checks the string helpers in Text and the ShapeData extension against fixed inputs and expected
 * outputs. GetRegexValue turns a pattern with [参数] capture placeholders into matches and formats
 * each match with an output template, where [参数N] refers to the Nth capture. GetInsideStr returns
 * the text between two markers, and (*) in a marker stands for any run of characters.
 */
using System.Text;
using ElviTor.Libs.Common;
using Xunit;

namespace Program.Tests.Libs;

public class TextTests
{
    public class Item
    {
        public int Id { get; set; }
        public string Name { get; set; }
        public string Note { get; set; }
    }

    [Fact]
    public void TextHelpersExtractStripEncodeAndFormat()
    {
        // Chinese characters become capital initials, and Latin letters pass through unchanged.
        Assert.Equal("ZGabc", Text.ToPinYin("中国abc"));
        var html = string.Concat(Enumerable.Range(1, 4).Select(i => $"<li><a href=\"/p/{i}\">Item{i}</a></li>"));
        Assert.Equal(new[] { "Item1=/p/1", "Item2=/p/2", "Item3=/p/3", "Item4=/p/4" },
            Text.GetRegexValue(html, "<a href=\"[参数]\">[参数]</a>", "[参数2]=[参数1]", false));
        Assert.Equal("Hi", Text.GetInsideStr("<title>Hi</title>", "<title>", "</title>"));
        Assert.Equal("body", Text.GetInsideStr("<div class=\"x1\">body</div>", "<div(*)>", "</div>"));
        // Script bodies are dropped along with the tags, and entities are decoded.
        Assert.Equal("ab&<c>", Text.NoHTML("<p>a<script>x()</script><b>b</b>&amp;&lt;c&gt;</p>"));
        // Only the non-ASCII characters and the space are percent-encoded, in lowercase hex. The
        // scheme, host, port and the ?, & and = separators stay as written.
        Assert.Equal("http://a.com:8080/%e8%b7%af?q=%e4%b8%ad%20%e6%96%87&x=1",
            Text.UrlEncodeEx("http://a.com:8080/路?q=中 文&x=1", Encoding.UTF8));
        Assert.Equal("2021/03/04 05:06", Text.ConvertTimeStyle("2021-03-04 05:06:07", "yyyy/MM/dd HH:mm", false));
        // A lone d yields the day of the month without padding.
        Assert.Equal("4", Text.ConvertTimeStyle("2021-03-04", "d", false));
        // The value counts seconds from the Unix epoch, so "10" gives ten seconds past it.
        Assert.Equal(new DateTime(1970, 1, 1, 0, 0, 10), Text.TimeStampToDate("10"));
        Assert.Equal(@"a\""b\\\u4E2D\n", Text.EncodeJSString("a\"b\\中\n"));
        Assert.Equal("中A\\\n\t", Text.DecodeJSString(@"\u4e2d\x41\\\n\t"));
        Assert.Null("".Check());
        // Field names match case-insensitively after trimming, keep the requested order and use
        // the property's own spelling as keys.
        var shaped = (IDictionary<string, object>)new Item { Id = 7, Name = "n" }.ShapeData("name, ID");
        Assert.Equal(new[] { "Name", "Id" }, shaped.Keys);
        Assert.Equal(7, shaped["Id"]);
    }

    [Fact]
    public void GetRegexValueKeepsFirstOfEachResultInOrderAndHonoursSkips()
    {
        var html = "<B>w</B><b>y</b><b>x</b><b>y</b>";
        // With the last argument false, matching is case-sensitive, so <B>w</B> is skipped. The
        // repeated y is kept once, at its first position.
        Assert.Equal(new[] { "y", "x" }, Text.GetRegexValue(html, "<b>[参数]</b>", "[参数1]", false));
        Assert.Equal(new[] { "z" }, Text.GetRegexValue("<b class=\"k\">z</b>", "<b(*)>[参数]</b>", "[参数1]", false));
        Assert.Empty(Text.GetRegexValue(html, "<i>[参数]</i>", "[参数1]", false));
        // With true, the uppercase A HREF tag matches as well.
        Assert.Equal(new[] { "Apple=/p/1", "Fig=/p/3" }, Text.GetRegexValue("<a href=\"/p/1\">Apple</a><A HREF=\"/p/3\">Fig</A>",
            "<a href=\"[参数]\">[参数]</a>", "[参数2]=[参数1]", true));
    }

    [Fact]
    public void GetInsideStrGivesEmptyWhenMarkersAreMissingOrOutOfOrder()
    {
        Assert.Equal("", Text.GetInsideStr("a]b[c", "[", "]"));
        Assert.Equal("", Text.GetInsideStr("x<T>v</t>", "<t>", "</t>"));
        // The last argument makes marker matching case-insensitive.
        Assert.Equal("v", Text.GetInsideStr("x<T>v</t>", "<t>", "</t>", true));
        Assert.Equal("", Text.GetInsideStr("<div>x</div>", "<span(*)>", "</span>"));
        // An empty start marker gives an empty result.
        Assert.Equal("", Text.GetInsideStr("<t>v</t>", "", "</t>"));
    }

    [Fact]
    public void DecodeJSStringKeepsUnknownAndIncompleteEscapesLiteral()
    {
        // \" and \r are not decoded and pass through with their backslash.
        Assert.Equal("\\\"q\\r", Text.DecodeJSString(@"\""q\r"));
        Assert.Equal("x\\u12", Text.DecodeJSString(@"x\u12"));
        Assert.Equal("\\uZZZZ", Text.DecodeJSString(@"\uZZZZ"));
        Assert.Equal("plain", Text.DecodeJSString("plain"));
    }

    [Fact]
    public void ShapeDataGivesAllPropertiesWithoutFieldsAndRejectsUnknownNames()
    {
        var item = new Item { Id = 1, Name = "n", Note = "t" };
        // A blank field list yields every public property.
        Assert.Equal(new[] { "Id", "Name", "Note" }, ((IDictionary<string, object>)item.ShapeData(" ")).Keys);
        Assert.Throws<Exception>(() => item.ShapeData("name,missing"));
        Assert.Throws<ArgumentNullException>(() => ((Item)null).ShapeData("name"));
    }
}
