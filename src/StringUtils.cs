/*
 * Search-filter and number helpers: the three search checks turn keys into a set so each key is
 * tested once and skip blank keys. The text checks compare lower-cased substrings, while the tag
 * check needs an exact, case-sensitive tag.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;

public class StringUtils
{
	/// <summary>
	/// 含其中之一
	/// </summary>
	/// <param name="content"></param>
	/// <param name="keys"></param>
	/// <returns></returns>
	public static bool SearchCheckContainsOr(string content, string[] keys)
	{
		// Content and keys must be non-null. If there are no non-blank keys, nothing can match and
		// the result is false; for example, "Red Apple" with ["pear","APPLE"] returns true.
		HashSet<string> keyset = new HashSet<string>(keys);
		content = content.ToLower ();
		foreach (string key in keyset)
		{
			if (key.Trim ().Length == 0)
				continue;

			if (content.Contains (key.ToLower ()))
			{
				return true;
			}
		}
		return false;
	}

	/// <summary>
	/// 全部包含
	/// </summary>
	/// <param name="content"></param>
	/// <param name="keys"></param>
	/// <returns></returns>
	public static bool SearchCheckContainsAnd(string content, string[] keys)
	{
		// Any missing key fails at once; if every key is blank, the loop finishes and returns
		// true.
		HashSet<string> keyset = new HashSet<string>(keys);

		content = content.ToLower ();
		foreach (string key in keyset)
		{
			if (key.Trim ().Length == 0)
				continue;

			if (!content.Contains (key.ToLower ()))
			{
				return false;
			}
		}
		return true;
	}



	/// <summary>
	/// 标签全部包含
	/// </summary>
	/// <param name="tags"></param>
	/// <param name="keys"></param>
	/// <returns></returns>
	public static bool SearchTagContainsAnd(string[] tags, string[] keys)
	{
		var keyset = new HashSet<string>(keys);
		var tagset = new HashSet<string>(tags);
		foreach (string key in keyset)
		{
			if (key.Trim ().Length == 0)
				continue;

			// This is exact set membership, so "Apple" does not match the tag "apple".
			if (!tagset.Contains(key))
			{
				return false;
			}
		}

		return true;
	}


	/// <summary>
	/// 清理非数字内容
	/// </summary>
	public static string RemoveNotNumber(string key)
	{
		if (key == null)
			return null;
		// Removes every character except digits, '.' and '^'; for example, "v1.2-b" becomes "1.2".
		string regEx = "[^\\d^.]*";
		return Regex.Replace (key, regEx, string.Empty);
	}

    public static int GetNumber(string str)
    {
        if (str == null || str.Trim().Length == 0)
            return 0;
        try
        {
            // Int32.Parse accepts surrounding spaces but throws on decimals, letters or overflow,
            // so " 42 " gives 42 while "12.5" and "99999999999" give 0.
            return Int32.Parse(str);
        }
        catch
        {
            return 0;
        }
    }

    public static bool IsEmpty(string str)
    {
        if (str == null || str.Length == 0)
            return true;
        else
            return false;
    }
}
