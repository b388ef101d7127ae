/*
 * Tests the plug-in's helpers that run without the host: C# escape decoding, word splitting, and
 * the resx XML writer.
 */
using System.IO;
using FENLAVIA.ReSharperPlugin.Utils;
using Xunit;

namespace FENLAVIA.ReSharperPlugin.Tests
{
  /// <summary>The plug-in's own rules that need no host.</summary>
  public class RulesTests
  {
    /// <summary>
    /// Each row pairs raw literal text without its quotes with the value it must decode to; a
    /// trailing lone backslash is kept as it is.
    /// </summary>
    [Theory]
    [InlineData(@"a\0b", "a\0b")]
    [InlineData(@"\a\b\f\v", "\a\b\f\v")]
    [InlineData(@"\n\r\t", "\n\r\t")]
    [InlineData(@"\""\'\\", "\"'\\")]
    [InlineData(@"\x41\x0A", "A\n")]
    [InlineData(@"\u00e9!", "\u00e9!")]
    [InlineData(@"\U0000263A", "\u263A")]
    [InlineData(@"end\", @"end\")]
    public void UnescapesEachEscapeKind(string source, string value)
    {
      Assert.Equal(value, StringLiteralConverter.UnescapeLiteral(source, 0, 0));
    }

    /// <summary>
    /// Position is the index of the offending backslash in the source, for example 2 in "ab\qc".
    /// Length is always 2, the backslash plus its letter. \U0011FFFF fails because it lies above
    /// U+10FFFF.
    /// </summary>
    [Theory]
    [InlineData(@"ab\qc", @"Unrecognized escape sequence: \q.", 2)]
    [InlineData(@"\u12 x", @"Unrecognized escape sequence: \u.", 0)]
    [InlineData(@"x\xg", @"Unrecognized escape sequence: \x.", 1)]
    [InlineData(@"\U0011FFFF", @"Unrecognized escape sequence: \U.", 0)]
    public void BadEscapeGivesMessagePositionAndLength(string source, string message, int position)
    {
      var error = Assert.Throws<UnrecognizedEscapeSequence>(() => StringLiteralConverter.UnescapeLiteral(source, 0, 0));
      Assert.Equal(message, error.Message);
      Assert.Equal(position, error.Position);
      Assert.Equal(2, error.Length);
    }

    [Fact]
    public void UnescapesLiteralsWithTheirDelimiters()
    {
      // In a verbatim literal, "" becomes one quote and \n stays as two characters.
      Assert.Equal("say \"hi\" \\n", StringLiteralConverter.UnescapeStringLiteral("@\"say \"\"hi\"\" \\n\""));
      Assert.Equal("a\tb", StringLiteralConverter.UnescapeStringLiteral("\"a\\tb\""));
      // Text that is not wrapped in literal delimiters throws.
      Assert.Throws<System.InvalidOperationException>(() => StringLiteralConverter.UnescapeStringLiteral("abc"));
    }

    [Fact]
    public void GetWordsSplitsOnWhitespaceAndDropsPunctuation()
    {
      // Punctuation is removed inside a word ("a-b" gives "ab"), and runs of spaces yield no empty
      // words.
      Assert.Equal(new[] { "ab", "c" }, StringUtil.GetWords("a-b  c"));
      Assert.Equal(new[] { "Hello", "world42" }, StringUtil.GetWords(" Hello, world42! "));
      Assert.Empty(StringUtil.GetWords(""));
    }

    [Fact]
    public void XmlResxWriterWritesLineBreaksInValuesAsCharacterEntities()
    {
      var xml = new System.Xml.XmlDocument();
      xml.LoadXml("<root><data name=\"K\"><value>one\r\ntwo</value></data><comment>a\nb</comment></root>");
      var text = new StringWriter();
      using (var writer = new XmlResxWriter(text))
        xml.WriteTo(writer);

      // Only the value element gets CR and LF written as character entities; the comment's raw
      // newline stays as it is.
      Assert.Contains("<value>one&#xD;&#xA;two</value>", text.ToString());
      Assert.Contains("<comment>a\nb</comment>", text.ToString());
    }
  }
}
