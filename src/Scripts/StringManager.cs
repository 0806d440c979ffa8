/*
 * Loads a semicolon-separated string table from the Resources text asset into a dictionary keyed
 * by each row's first field, then sets UI Text content and font by the current countryIndex. Parse
 * runs in Start, so StringChange needs that to have happened first. The same countryIndex picks
 * both the column of a row and one of three fonts.
 */
using UnityEngine;
using System.Collections.Generic;
using System;
using UnityEngine.UI;

public class StringManager : Singleton<StringManager>
{
    [NonSerialized]
    public const float sizeMultiple = 1.2f;

    public Dictionary<string, string[]> stringList = new Dictionary<string, string[]>();

    public Font[] stringFont;
    void Start()
    {
        Parse();
    }

    void Parse()
    {
        TextAsset textAsset = (TextAsset)Resources.Load("String");
        string data = textAsset.text;

        string[] line = data.Split('\n');

        // Skips the first line and the last split element; e.g. "h\na;x\n" splits to
        // ["h","a;x",""] and only "a;x" is parsed.
        for (int i = 1; i < line.Length - 1; i++)
        {
            string s = line[i];
            // Literal backslash-n pairs become real line breaks before the fields are split.
            s = s.Replace("\\n", "\n");
            string key = s.Split(';')[0];
            // Drops the key and its separator; a line with no ';' throws here, and a repeated key
            // overwrites the earlier row.
            string[] stringEntry = s.Remove(0, key.Length + 1).Split(';');

            stringList[key] = stringEntry;
        }
    }

    public void StringChange(Text text, int fontSize, string id, float sizeMultiple = 1.2f)
    {
        FontChange(text, fontSize, sizeMultiple);
        
        // An unknown id throws KeyNotFoundException.
        text.text = stringList[id][(int)Singleton<AppInfomation>.Instance.countryIndex];
    }

    public void FontChange(Text text, int fontSize, float sizeMultiple = 1.2f)
    {
        Font font;

        // Indexes 0 and 1 have their own fonts; every other index shares stringFont[2].
        switch ((int)Singleton<AppInfomation>.Instance.countryIndex)
        {
            case 0:
                font = stringFont[0];
                break;
            case 1:
                font = stringFont[1];
                break;
            default:
                font = stringFont[2];
                break;
        }

        // Size is set only when the font changes, so repeat calls with a new fontSize keep the
        // earlier size.
        if (text.font != font)
        {
            text.font = font;
            if ((int)Singleton<AppInfomation>.Instance.countryIndex != 1)
            {
                // E.g. fontSize 30 with 1.2 gives 36, which also caps best-fit resizing.
                text.fontSize = Mathf.RoundToInt(fontSize * sizeMultiple);
                text.resizeTextMaxSize = text.fontSize;
            }
            else
            {
                text.fontSize = fontSize;
                text.resizeTextMaxSize = fontSize;
            }
        }
    }
}
