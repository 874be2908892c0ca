/*
 * Editor settings for building and deploying one language's translation. For each language it
 * holds a source text path and a glyph file index, plus an Arabic font and a deploy address and
 * path. DeployLanguage decides which language both path methods resolve. The deploy path is
 * DeployPath joined to a per-language file path held in DynamicAssetsManager.
 */
using TMPro;
using UnityEngine;

[System.Serializable]
public class TranslationDataEditor : ScriptableObject
{
  public TMP_FontAsset ArabicFont;
  public UnitDataEditor UnitDataEditor;
  public TextAsset WorldDataDescriptions;
  public string DeployPHPAddress;
  public string DeployPath;
  public Language DeployLanguage;
  public string EnglishTextFilePath;
  public int ArabicTranslationGlyphFileIndex;
  public string ArabicTranslationTextFilePath;
  public int ChineseSimplifiedTranslationGlyphFileIndex;
  public string ChineseSimplifiedTranslationTextFilePath;
  public int ChineseTraditionalTranslationGlyphFileIndex;
  public string ChineseTraditionalTranslationTextFilePath;
  public int VietTranslationGlyphFileIndex;
  public string VietTranslationTextFilePath;
  public int ThaiTranslationGlyphFileIndex;
  public string ThaiTranslationTextFilePath;

  /// <summary>
  /// Returns the text file path for DeployLanguage. Any language without a case here returns null,
  /// so callers need to handle null.
  /// </summary>
  public string TranslationFilepath()
  {
    switch (this.DeployLanguage)
    {
      case Language.Arabic:
        return this.ArabicTranslationTextFilePath;
      case Language.ChineseSimplified:
        return this.ChineseSimplifiedTranslationTextFilePath;
      case Language.ChineseTraditional:
        return this.ChineseTraditionalTranslationTextFilePath;
      case Language.Vietnamese:
        return this.VietTranslationTextFilePath;
      case Language.Thai:
        return this.ThaiTranslationTextFilePath;
      default:
        return null;
    }
  }

  /// <summary>
  /// Joins DeployPath and the language's file path by plain string concatenation, with no separator
  /// added, so any slash must already be part of one of the two strings. Languages without a case
  /// return DeployPath followed by error.php.
  /// </summary>
  public string CompleteDeployFilePath()
  {
    switch (this.DeployLanguage)
    {
      case Language.Arabic:
        return this.DeployPath + DynamicAssetsManager.ArabicPHPFilePath;
      case Language.ChineseSimplified:
        return this.DeployPath + DynamicAssetsManager.ChineseSimplifiedPHPFilePath;
      case Language.ChineseTraditional:
        return this.DeployPath + DynamicAssetsManager.ChineseTraditionalPHPFilePath;
      case Language.Vietnamese:
        return this.DeployPath + DynamicAssetsManager.VietPHPFilePath;
      case Language.Thai:
        return this.DeployPath + DynamicAssetsManager.ThaiPHPFilePath;
      default:
        return this.DeployPath + "error.php";
    }
  }
}
