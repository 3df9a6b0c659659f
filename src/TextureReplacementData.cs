/*
 * Asset component listing material and texture pairs: each Replacement names a material, a
 * placeholder texture and a replacement texture, and the three theme fields pick which resource
 * theme each kind loads from. ReplaceTextures sets every material's main texture to its
 * replacement, as a frame-paced coroutine that reports the textures through a callback.
 * RestoreTextures puts the placeholders back at once. LoadReplacementTextures and
 * LoadPlaceholderTextures only load and leave materials untouched. RunValidation checks the naming
 * and that every referenced asset loads.
 */
using UnityEngine;
using System.Collections.Generic;

public class TextureReplacementData : MonoBehaviour, ValidationUtility.IValidatable {

  [System.Serializable]
  public class Replacement {
    [ResourceMan.ResManAsset(null, ".mat", null, null, null)]
    public string material;

    [ResourceMan.ResManAsset(null, ".png", null, null, null)]
    public string placeholderTexture;

    [ResourceMan.ResManAsset(null, ".png", null, null, null)]
    public string replacementTexture;


    // Utilities
    public Texture LoadReplacementTexture(string pReplacementTextureTheme) {
      return ResourceMan.ResMan.Instance.LoadObjectWithTheme<Texture>(pReplacementTextureTheme, replacementTexture);
    }

    public Texture LoadPlaceholderTexture(string pPlaceholderTextureTheme) {
      return ResourceMan.ResMan.Instance.LoadObjectWithTheme<Texture>(pPlaceholderTextureTheme, placeholderTexture);
    }

    public Material LoadMaterial(string pMaterialTheme) {
      return ResourceMan.ResMan.Instance.LoadObjectWithTheme<Material>(pMaterialTheme, material);
    }
  }

  #region static

  /// <summary>
  /// Required suffix of the object's name; RunValidation rejects any other name.
  /// </summary>
  public const string kExtension = ".replacements";

  #endregion


  [ResourceMan.ResManThemePopup]
  public string materialTheme;

  [ResourceMan.ResManThemePopup]
  public string placeholderTextureTheme;

  [ResourceMan.ResManThemePopup]
  public string replacementTextureTheme;

  public Replacement[] replacements;

  #region Utilities

  /// <summary>
  /// Entries keep the order of replacements, one per Replacement, and can be null if a load fails.
  /// </summary>
  public List<Texture> LoadReplacementTextures() {
    List<Texture> textures = new List<Texture>();

    for (int i = 0; i < replacements.Length; i++) {
      textures.Add(replacements[i].LoadReplacementTexture(replacementTextureTheme));
    }

    return textures;
  }

  public List<Texture> LoadPlaceholderTextures() {
    List<Texture> textures = new List<Texture>();

    for (int i = 0; i < replacements.Length; i++) {
      textures.Add(replacements[i].LoadPlaceholderTexture(placeholderTextureTheme));
    }

    return textures;
  }

  /// <summary>
  /// A material that fails to load throws at the mainTexture assignment; RunValidation checks each
  /// load beforehand.
  /// </summary>
  public System.Collections.IEnumerator ReplaceTextures(YieldTimer pYieldTimer, System.Action<List<Texture>> pOnFinish) {
    List<Texture> textures = new List<Texture>();

    for (int i = 0; i < replacements.Length; i++) {
      Material mat = replacements[i].LoadMaterial(materialTheme);
      Texture texture = replacements[i].LoadReplacementTexture(replacementTextureTheme);

      mat.mainTexture = texture;

      textures.Add(texture);

      // Yields one WaitForSeconds(0) after any item when the timer asks, so long lists are spread
      // across frames.
      if (pYieldTimer.ShouldYield()) {
        yield return new WaitForSeconds(0f);
        pYieldTimer.ResumedFromYield();
      }
    }

    // Called once, after the last material is done; if the coroutine is abandoned early, the
    // callback never runs.
    if (pOnFinish != null) {
      pOnFinish(textures);
    }
  }

  /// <summary>
  /// Synchronous counterpart of ReplaceTextures that applies the placeholders instead.
  /// </summary>
  public List<Texture> RestoreTextures() {
    List<Texture> textures = new List<Texture>();

    for (int i = 0; i < replacements.Length; i++) {
      Material mat = replacements[i].LoadMaterial(materialTheme);
      Texture texture = replacements[i].LoadPlaceholderTexture(placeholderTextureTheme);
      
      mat.mainTexture = texture;

      textures.Add(texture);
    }

    return textures;
  }

  #endregion


  #region ValidationUtility.IValidatable Implementation

  public void RunValidation() {
    // All three themes must be set before any asset path is tested.
    if (string.IsNullOrEmpty(materialTheme) || string.IsNullOrEmpty(replacementTextureTheme) || string.IsNullOrEmpty(placeholderTextureTheme)) {
      throw new ValidationException("Expected to have Themes described", gameObject);
    }

    if (!name.EndsWith(kExtension)) {
      throw new ValidationException("Expected all TextureReplacementData objects to be named with the extension: .replacements Otherwise TextureReplacementEditorUtility can't find them to reset textures on play mode exit", gameObject);
    }

    // Throws at the first entry that is null, or whose material, replacement or placeholder fails
    // to load, checked in that order.
    for (int i = 0; i < replacements.Length; i++) {
      Replacement replacement = replacements[i];
      
      if (replacement == null) {
        throw new ValidationException("Expected non null textures at index: " + i, gameObject);
      }

      if (replacement.LoadMaterial(materialTheme) == null) {
        throw new ValidationException("Expected replacement at index: " + i + " to have a material at path.", gameObject);
      }

      if (replacement.LoadReplacementTexture(replacementTextureTheme) == null) {
        throw new ValidationException("Expected replacement at index: " + i + " to have a replacement texture at path.", gameObject);
      }

      if (replacement.LoadPlaceholderTexture(placeholderTextureTheme) == null) {
        throw new ValidationException("Expected replacement at index: " + i + " to have a placeholder texture at path.", gameObject);
      }
    }
  }

  #endregion

}
