/*
 * Splits a search string into tokens tagged optional, required or excluded, and tests each token
 * as a case-insensitive substring of content.
 */
using System;
using System.Collections.Generic;

namespace shared_base
{
  public class Token
  {
    public Token(string stoken, TokenAttribute att)
    {
      this.stoken = stoken;
      this.att = att;
    }

    public string stoken
    {
      get;
      private set;
    }

    public TokenAttribute att
    {
      get;
      private set;
    }

    public bool matches(string content)
    {
      // Ordinal case-insensitive substring test; content must not be null, which doMatch checks
      // first.
      return content.IndexOf(stoken, StringComparison.OrdinalIgnoreCase) >= 0;
    }

    public static List<Token> stringToTokenList(string searchString)
    {
      List<Token> tokens = new List<Token>();
      if (searchString.Length > 0)
      {
        // Words are split on spaces. A lone "+", "&" or "-" sets the kind of the next word, and
        // leading signs on a word are stripped with the last one deciding, so "+-foo" becomes
        // excluded "foo". The kind resets to optional after each word.
        string[] parts = searchString.Split(new string[] { " " }, StringSplitOptions.RemoveEmptyEntries);
        TokenAttribute ta = TokenAttribute.Optional;
        foreach (string part in parts)
        {
          if (part.Equals("+") || part.Equals("&"))
          {
            ta = TokenAttribute.Required;
          }
          else if (part.Equals("-"))
          {
            ta = TokenAttribute.Excluded;
            continue;
          }
          else
          {
            string copy = part;
            while (copy.StartsWith("-") || copy.StartsWith("+"))
            {
              ta = copy.StartsWith("-") ? TokenAttribute.Excluded : TokenAttribute.Required;
              copy = copy.Substring(1);
            }
            tokens.Add(new Token(copy, ta));
            ta = TokenAttribute.Optional;
          }
        }
      }
      return tokens;
    }
  }
}
