/*
 * Holds the cancel flag and token matching shared by searches: match chooses a node's text or one
 * of its non-empty attributes, and doMatch tests that string against a token list.
 */
using System.Collections.Generic;

namespace shared_base
{
  public class BaseSearch : CancelCallback
  {
    /// <summary>
    /// Set by cancelRequested and never reset here; subclass loops read it to stop early.
    /// </summary>
    protected bool stop;

    public BaseSearch()
    {
    }

    public void cancelRequested()
    {
      stop = true;
    }

    public string cancelMessage()
    {
      return Strings.getString("dialog.search.stop");
    }

    protected bool match(XmlNode node, string attribute, List<Token> findme)
    {
      if (attribute == null)
      {
        return doMatch(node.getText(), findme);
      }
      // When an attribute name is given, a missing or empty attribute never matches.
      if (node.hasNonEmptyAttribute(attribute) && findme != null)
      {
        return doMatch(node.getNonEmptyAttribute(attribute), findme);
      }
      return false;
    }

    /// <summary>
    /// A broken required or excluded token ends the test with false. Every satisfied token of any
    /// kind adds to the count, so a list of only optional tokens needs one hit, while a list of
    /// only excluded tokens passes any content that lacks all of them.
    /// </summary>
    private bool doMatch(string content, List<Token> findme)
    {
      if (content == null || findme == null || findme.Count == 0)
      {
        return false;
      }
      int optionalFinds = 0;
      foreach (Token findThis in findme)
      {
        switch (findThis.att)
        {
          case TokenAttribute.Optional:
            optionalFinds += findThis.matches(content) ? 1 : 0;
            break;
          case TokenAttribute.Required:
            if (findThis.matches(content))
            {
              optionalFinds++;
            }
            else
            {
              return false;
            }
            break;
          case TokenAttribute.Excluded:
            if (findThis.matches(content))
            {
              return false;
            }
            else
            {
              optionalFinds++;
            }
            break;
        }
      }
      return optionalFinds > 0;
    }
  }
}
