/*
 * Checks and masks listed words in player text. Init gives each entry in profanityArray an
 * asterisk string of the same length. IsValid rejects text that contains any entry, and Filter
 * replaces whole-word, case-insensitive matches with those masks. Filter depends on replaceArray,
 * which only Init fills.
 */
using UnityEngine;
using System.Text.RegularExpressions;

public class ProfanityDB : ScriptableObject
{
    public string[] profanityArray;
    string[] replaceArray;

    public ProfanityDB() { }
    
    public void Init()
    {
        // Construct replacement string ("****", "*******", "*")
        replaceArray = new string[profanityArray.Length];
        for (int i = 0; i < profanityArray.Length; i++)
            replaceArray[i] = new string('*', profanityArray[i].Length);
    }
    public bool IsValid(string source)
    {
        foreach (string pro in profanityArray)
        {
            // This is a plain substring test, so an entry "cat" also rejects "concatenate".
            if (source.ToLower().Contains(pro))
                return false;
        }

        return true;
    }
    public string Filter(string source)
    {
        string result = source;
        int nLastIndex = source.Length;

        // Append a space if there is "\" at last index on string source
        if (nLastIndex > 0 && source[nLastIndex - 1] == '\\')
        {
            result += " ";
        }

        for (int i = 0; i < profanityArray.Length; i++)
            result = Regex.Replace(result, @"\b" + profanityArray[i] + @"\b", replaceArray[i], RegexOptions.IgnoreCase);

        return result;
    }
}
