/*
 * Tests the rate counter and the XML helpers with xUnit: a sliding-window rate over explicit
 * timestamps, reading top-level XSLT parameters, byte arrays carried through CDATA, and the
 * Required readers, which return what they find or throw ArgumentException. The Required tests
 * share one parsed element, which they only read.
 */
using System;
using System.Xml.Linq;
using Galvator.Util;
using Xunit;

namespace Galvator.Util.Tests
{
    public class UtilTests
    {
        [Fact]
        public void RateCounterGivesRateOverSlidingWindow()
        {
            var counter = new Int32PerSecondRateCounter(TimeSpan.FromSeconds(10));
            var dt = new DateTime(2026, 1, 1, 12, 0, 0);
            counter.Add(100, dt);
            // 300 units over the 1.5 seconds between the two adds give 200 per second, checked to
            // six decimal places.
            counter.Add(200, dt.AddSeconds(1.5));
            Assert.Equal(200.0, counter.UnitsPerSecond, 6);

            // This add comes 11 seconds after the first, beyond the 10-second window, so the 100
            // leaves; the 200 at 1.5 seconds is 9.5 seconds behind and stays, giving 250 over 9.5
            // seconds.
            counter.Add(50, dt.AddSeconds(11));
            Assert.Equal(dt.AddSeconds(1.5), counter.Start);
            Assert.Equal(250 / 9.5, counter.UnitsPerSecond, 6);
        }

        [Fact]
        public void GetXslParamsListsTopLevelParamsOfStylesheetOnly()
        {
            var xdoc = XDocument.Parse(
                "<xsl:stylesheet version='1.0' xmlns:xsl='http://www.w3.org/1999/XSL/Transform'>"
                + "<xsl:param name='width'/><xsl:param name='height'/>"
                + "<xsl:template match='/'><xsl:param name='nested'/></xsl:template>"
                + "</xsl:stylesheet>");
            // Only params directly under the stylesheet count, in document order; the one nested
            // in a template is left out.
            Assert.Equal(new[] { "width", "height" }, xdoc.GetXslParams());

            var xdocTransform = XDocument.Parse("<xsl:transform xmlns:xsl='http://www.w3.org/1999/XSL/Transform'/>");
            // A transform root in the XSLT namespace gives InvalidOperationException, while a root
            // outside that namespace gives ArgumentException.
            Assert.Throws<InvalidOperationException>(() => xdocTransform.GetXslParams());
            Assert.Throws<ArgumentException>(() => XDocument.Parse("<stylesheet/>").GetXslParams());
        }

        [Fact]
        public void BytesRoundTripThroughCData()
        {
            // The values cover both ends of the byte range and both sides of 127/128, and the
            // element is printed and parsed again so the round trip goes through text.
            var rgb = new byte[] { 0, 1, 127, 128, 255 };
            var xelm = XElement.Parse(new XElement("data", rgb.ToXmlCData()).ToString());
            Assert.Equal(rgb, xelm.FromXmlCData());
        }

        private static readonly XElement _xelm = XElement.Parse(
            "<root kind='Photo' count='7' flag='True' alt='x'>"
            + "<child id='2'/><child id='3' name='second'/><bin><![CDATA[abc]]></bin></root>");

        [Fact]
        public void RequiredReadersReturnWhatTheyFind()
        {
            // These calls pass against "root" and "Photo", so name and value matches ignore case.
            _xelm.RequireName("ROOT");
            _xelm.RequireAttributeAndValue("kind", "photo");
            // Of the two child elements, the first is returned; the three-argument form picks the
            // one whose id is 3.
            Assert.Equal("2", _xelm.RequiredElement("child").Attribute("id").Value);
            Assert.Equal("second", _xelm.RequiredElement("child", "id", "3").Attribute("name").Value);
            Assert.Equal("x", _xelm.RequiredAttribute(XName.Get("alt")));
            // Given several names, the first one present on the element is used.
            Assert.Equal("x", _xelm.RequiredAttribute(new[] { XName.Get("missing"), XName.Get("alt") }));
            Assert.Equal(7, _xelm.RequiredNumericAttribute("count"));
            // The range is inclusive: 7 passes with a top of 7, and it fails with a top of 6 in
            // the next test.
            Assert.Equal(7, _xelm.RequiredNumericAttribute("count", 1, 7));
            Assert.True(_xelm.RequiredBoolAttribute("flag"));
            Assert.Equal("abc", _xelm.RequiredElement("bin").RequiredCData().Value);
        }

        [Fact]
        public void RequiredReadersThrowNamingWhatIsMissingOrWrong()
        {
            // Each error message names the missing or mismatched item; for a list of names, every
            // name is quoted and the names are comma-separated.
            Assert.Contains("other", Assert.Throws<ArgumentException>(() => _xelm.RequireName("other")).Message);
            Assert.Throws<ArgumentException>(() => _xelm.RequireAttributeAndValue("kind", "video"));
            Assert.Contains("missing", Assert.Throws<ArgumentException>(() => _xelm.RequiredElement("missing")).Message);
            Assert.Throws<ArgumentException>(() => _xelm.RequiredElement("child", "id", "9"));
            Assert.Contains("missing", Assert.Throws<ArgumentException>(() => _xelm.RequiredAttribute(XName.Get("missing"))).Message);
            Assert.Contains("\"m1\", \"m2\"", Assert.Throws<ArgumentException>(
                () => _xelm.RequiredAttribute(new[] { XName.Get("m1"), XName.Get("m2") })).Message);
            Assert.Throws<ArgumentException>(() => _xelm.RequiredNumericAttribute("count", 1, 6));
            // "x" is not numeric and "7" is not a boolean, so both calls throw.
            Assert.Throws<ArgumentException>(() => _xelm.RequiredNumericAttribute("alt"));
            Assert.Throws<ArgumentException>(() => _xelm.RequiredBoolAttribute("count"));
            // The root holds only elements and its CDATA sits inside bin, so no CDATA is found at
            // the root.
            Assert.Throws<ArgumentException>(() => _xelm.RequiredCData());
        }
    }
}
