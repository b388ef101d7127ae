/*
 * XML writer for ResX output that writes carriage returns and line feeds inside an unprefixed,
 * namespace-free value element as character entities. For example, text "a\r\nb" inside such an
 * element becomes a, two entities, and b.
 */
using System;
using System.IO;
using System.Text;
using System.Xml;

namespace FENLAVIA.ReSharperPlugin.Utils
{
  public class XmlResxWriter : XmlTextWriter
  {
    #region Private Fields

    /// <summary>
    /// Set by WriteStartElement for a value element and cleared after the next WriteString, so only
    /// the first text write after the start tag gets the entity handling.
    /// </summary>
    private bool inValue = false;

    #endregion
    #region Constructor

    public XmlResxWriter(Stream w, Encoding encoding) : base(w, encoding)
    {
    }

    public XmlResxWriter(string filename, Encoding encoding) : base(filename, encoding)
    {
    }

    public XmlResxWriter(TextWriter w) : base(w)
    {
    }

    #endregion
    #region Implementation of XmlTextWriter

    public override void WriteStartElement(string prefix, string localName, string ns)
    {
      if (prefix == String.Empty && ns == String.Empty && localName.EqualIgnoreCase("value"))
        inValue = true;
      base.WriteStartElement(prefix, localName, ns);
    }

    /// <summary>
    /// Each character is written on its own so that CR and LF can go through WriteCharEntity. The
    /// finally block resets inValue even for empty text or a thrown exception.
    /// </summary>
    public override void WriteString(string text)
    {
      try
      {
        if (String.IsNullOrEmpty(text))
        {
          base.WriteString(text);
          return;
        }
        // ReSharper disable PossibleNullReferenceException
        if (inValue && text.IndexOfAny(new []{'\n', '\r'}) >= 0)
        {
          for (int i = 0; i < text.Length; i++)
          {
            char ch = text[i];
            if (ch == '\n' || ch == '\r')
              WriteCharEntity(ch);
            else
              base.WriteString(ch.ToString());
          }
        }
        else
          base.WriteString(text);
        // ReSharper restore PossibleNullReferenceException
      }
      finally
      {
        inValue = false;
      }
    }

    #endregion
  }
}
