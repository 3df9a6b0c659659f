/*
 * Wraps one sub-theme's data with two resource contexts and manages the textures it swaps onto
 * materials. ApplyTextureReplacements writes the replacement textures onto materials and records
 * them in loadedTextureReplacements, which UnloadTextureReplacements later releases.
 * PresentTextureReplacements only passes the loaded textures to the presenter and records nothing.
 * Apply and unload are coroutines paced by a YieldTimer.
 */
using UnityEngine;
using System.Collections.Generic;

public class EndlessSubTheme {

  private EndlessThemeData.SubThemeData data;

  public ResourceMan.Context themeContext;
  public ResourceMan.Context themeContextAlt;


  private List<Texture> loadedTextureReplacements = new List<Texture>();


  public EndlessSubTheme(EndlessThemeData.SubThemeData pData, ResourceMan.Context pBaseContext, string pAltThemeName) {
    this.data = pData;
    // Both contexts are dot-joined names: a base context printing as "A.B", sub-theme "S" and alt
    // name "X" give "A.B.S" and "A.B.X.S".
    this.themeContext = new ResourceMan.Context(string.Format("{0}.{1}", pBaseContext.ToString(), pData.subThemeName));
    this.themeContextAlt = new ResourceMan.Context(string.Format("{0}.{1}.{2}", pBaseContext.ToString(), pAltThemeName, pData.subThemeName));
  }


  #region Accessors

  public string effectsName {
    get { return data.effectsName; }
  }

  public string subThemeName {
    get { return data.subThemeName; }
  }

  #endregion


  #region Utilities

  public TextureReplacementData LoadReplacementData() {
    // Loads through the primary context only, never through themeContextAlt.
    return ResourceMan.ResMan.Instance.LoadObjectWithContext<TextureReplacementData>(this.themeContext, data.textureReplacements);
  }

  public void PresentTextureReplacements() {
    TextureReplacementData replacements = LoadReplacementData();

    if (replacements != null) {
      var textures = replacements.LoadReplacementTextures();

      MiderelMaterialServices.Instance.texturePresenter.Present(textures, true);
    }
  }

  public System.Collections.IEnumerator ApplyTextureReplacements(YieldTimer pYieldTimer) {
    TextureReplacementData replacements = LoadReplacementData();

    // Unity's bool conversion is false for null or destroyed objects, so the whole step is
    // skipped.
    if (replacements) {
      List<Texture> textures = null;
      // textures is set only when ReplaceTextures finishes, so it is filled once this loop has run
      // out.
      var iter = replacements.ReplaceTextures(pYieldTimer, result => textures = result);
      while (iter.MoveNext()) {
        if (pYieldTimer.ShouldYield()) {
          yield return iter.Current;
          pYieldTimer.ResumedFromYield();
        }
      }

      // Track the loaded textures so we can unload them later
      for (int i = 0; i < textures.Count; i++) {
        if (this.loadedTextureReplacements.Contains(textures[i]))
          continue;
        this.loadedTextureReplacements.Add(textures[i]);
      }
    }
  }

  /// <summary>
  /// Steps the coroutine to its end within this call, so every texture is applied before it
  /// returns.
  /// </summary>
  public void ApplyTextureReplacementsImmediately() {
    var iter = ApplyTextureReplacements(YieldTimer.NeverYield);
    while (iter.MoveNext()) {
      // Wait for the Applied textures to be complete
    }
  }

  public System.Collections.IEnumerator UnloadTextureReplacements(YieldTimer pYieldTimer) {
    // Unload the replacement textures
    for (int i = this.loadedTextureReplacements.Count - 1; i >= 0; i--) {
      if (this.loadedTextureReplacements[i]) {
        Resources.UnloadAsset(this.loadedTextureReplacements[i]);
        this.loadedTextureReplacements.RemoveAt(i);

        if (pYieldTimer.ShouldYield()) {
          yield return new WaitForSeconds(0f);
          pYieldTimer.ResumedFromYield();
        }
      }
    }
  }

  #endregion

}
