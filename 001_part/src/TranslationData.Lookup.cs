public partial class TranslationData
{
  /// <summary>
  /// Looks the English string up in the language pack. foundTranslation tells whether it was there;
  /// when it was not, the English string is returned.
  /// </summary>
  public string Translate(string originalString, ref bool foundTranslation)
  {
    string translated = null;
    foundTranslation = this.Dictionary != null && this.Dictionary.TryGetValue(originalString, out translated);
    return foundTranslation ? translated : originalString;
  }
}
