/*
 * Holds one language's string dictionary. The one-argument Translate calls the ref-flag overload
 * and ignores the flag it returns.
 */
using System;
using System.Collections.Generic;

[Serializable]
public partial class TranslationData
{
  public int Version;
  public Language CurrentLanguage;
  public Dictionary<string, string> Dictionary;

  public string Translate(string originalString)
  {
    bool doNotTranslate = false;
    return this.Translate(originalString, ref doNotTranslate);
  }
}
