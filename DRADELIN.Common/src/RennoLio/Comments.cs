/*
 * Parses a "comments" XML string into a list of Comment objects and serializes the list back. Each
 * child of the root becomes one entry, built from its attributes and inner text. GetComment looks
 * entries up, and Xml rebuilds the document by joining each entry's XML in list order.
 */
using System;
using System.Xml;
using System.Xml.Serialization;
using System.Globalization;
using System.Collections.Generic;
using System.Security;

namespace RennoLio
{
  public class Comments
  {
    public List<Comment> CurrentComments = new List<Comment>();

    /// <summary>
    /// A null or empty string, or a root not named "comments", leaves the list empty; malformed XML
    /// makes LoadXml throw.
    /// </summary>
    public Comments(string xml)
    {
      if (!String.IsNullOrEmpty(xml))
      {
        XmlDocument doc = new XmlDocument();
        doc.LoadXml(xml);

        if ((doc.DocumentElement != null) && (doc.DocumentElement.Name == "comments"))
        {
          // Every child is added, so a node not named "comm" still yields an entry holding only
          // default values.
          foreach (XmlNode node in doc.DocumentElement.ChildNodes)
          {
            Comment comment = new Comment(node);
            CurrentComments.Add(comment);
          }
        }
      }
    }

    /// <summary>
    /// Returns the first entry whose Number matches exactly, or null when none does.
    /// </summary>
    public Comment GetComment(string number)
    {
      Comment comment = null;

      foreach (Comment c in CurrentComments)
      {
        if (c.Number == number)
        {
          comment = c;
          break;
        }
      }

      return comment;
    }

    public string Xml
    {
      get
      {
        string result = "<comments>";
        foreach (Comment comment in CurrentComments)
        {
          result += comment.XML;
        }
        result += "</comments>";

        return result;
      }
    }

    /// <summary>
    /// Fields start at defaults, so a missing or empty attribute keeps them; for example, a node
    /// without autorId keeps AutorId at -1.
    /// </summary>
    public class Comment
    {
      public long AutorId = -1;
      public string Autor = "";
      public DateTime Date = OBBELOR.Libs.DateTime2.MinSystemDate;
      public string Text = "";

      public string Number = "";
      public bool IsRequired = false;
      public int RequiredAction = -1;

      public Comment(XmlNode node)
      {
        if (node.Name == "comm")
        {
          if ((node.Attributes["date"] != null) && (node.Attributes["date"].Value != ""))
          {
            // The value must match this exact pattern, or ParseExact throws and the whole Comments
            // parse stops.
            Date = DateTime.ParseExact(node.Attributes["date"].Value, "dd.MM.yyyy HH:mm", CultureInfo.InvariantCulture);
          }
          if ((node.Attributes["autor"] != null) && (node.Attributes["autor"].Value != ""))
          {
            Autor = node.Attributes["autor"].Value;
          }
          if ((node.Attributes["number"] != null) && (node.Attributes["number"].Value != ""))
          {
            Number = node.Attributes["number"].Value;
          }
          if ((node.Attributes["autorId"] != null) && (node.Attributes["autorId"].Value != ""))
          {
            // When the value is not a number, TryParse writes 0 into AutorId, replacing the -1
            // default.
            long.TryParse(node.Attributes["autorId"].Value, out AutorId);
          }
          // Only the exact string "1" sets the flag, and any other value leaves it false.
          if ((node.Attributes["isRequired"] != null) && (node.Attributes["isRequired"].Value != "") && (node.Attributes["isRequired"].Value == "1"))
          {
            IsRequired = true;
          }
          if ((node.Attributes["requiredAction"] != null) && (node.Attributes["requiredAction"].Value != ""))
          {
            int.TryParse(node.Attributes["requiredAction"].Value, out RequiredAction);
          }

          Text = node.InnerText;
        }
      }

      public Comment(string autor, DateTime date, string text, string number, bool isRequired, int requiredAction)
      {
        Text = text;
        Date = date;
        Autor = autor;
        Number = number;
        IsRequired = isRequired;
        RequiredAction = requiredAction;
      }

      public string HtmlText
      {
        get
        {
          // Escaping runs before the line-break swap so the inserted tags stay markup; "a<b\r\nc"
          // becomes "a&lt;b<br />c".
          return SecurityElement.Escape(Text).Replace("\n", "<br />").Replace("\r", "");
        }
      }

      public string XML
      {
        get
        {
          // Writes the same attribute names and date pattern that the XmlNode constructor reads,
          // so seconds are lost on a round trip.
          return "<comm number=\"" + SecurityElement.Escape(Number) + "\" autorId=\"" + AutorId + "\" autor=\"" + SecurityElement.Escape(Autor) + "\" isRequired=\"" + (IsRequired ? "1" : "0") + "\" requiredAction=\"" + RequiredAction + "\" date=\"" + Date.ToString("dd.MM.yyyy HH:mm") + "\">" + SecurityElement.Escape(Text) + "</comm>";
        }
      }
    }
  }
}
