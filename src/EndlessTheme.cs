/*
 * Runtime wrapper for one EndlessThemeData that builds an EndlessSubTheme for each configured
 * sub-theme, giving each the theme's base context and alt theme name. It also answers which
 * sub-theme a resource context belongs to.
 */
using UnityEngine;
using System.Collections.Generic;

public class EndlessTheme {

  private EndlessThemeData data;

  public EndlessSubTheme[] subThemes;

  public EndlessTheme(EndlessThemeData pData) {
    this.data = pData;

    this.subThemes = new EndlessSubTheme[pData.subThemes.Length];
    for (int i = 0; i < this.subThemes.Length; i++) {
      this.subThemes[i] = new EndlessSubTheme(pData.subThemes[i], this.baseContext, this.data.altThemeName);
    }
  }


  #region Accessors

  public string identifier {
    get { return this.data.identifier; }
  }

  public ResourceMan.Context baseContext {
    get { return this.data.baseContext; }
  }

  public Vector3 introPos {
    get { return data.introPos; }
  }

  public Vector3 introRot {
    get { return data.introRot; }
  }

  public string introModel {
    get { return data.introModel; }
  }

  #endregion

  #region Utilities

  /// <summary>
  /// Adds each sub-theme's primary and alt contexts, skipping any the list already holds by Equals,
  /// so repeated calls or shared contexts add nothing twice.
  /// </summary>
  public void AddThemeContextUsage(ref List<ResourceMan.Context> pList) {
    for (int i = 0; i < this.subThemes.Length; i++) {
      if (!pList.Contains(this.subThemes[i].themeContext)) {
        pList.Add(this.subThemes[i].themeContext);
      }
      if (!pList.Contains(this.subThemes[i].themeContextAlt)) {
        pList.Add(this.subThemes[i].themeContextAlt);
      }
    }
  }

  /// <summary>
  /// Linear search; at each index the primary context is tested before the alt one, and the first
  /// match wins. With no match it returns false, with pIndex -1 and pIsAltTheme false.
  /// </summary>
  public bool FindSubThemeIndex(ResourceMan.Context pContext, out int pIndex, out bool pIsAltTheme) {
    pIndex = -1;
    pIsAltTheme = false;

    for (int i = 0; i < subThemes.Length; i++) {
      if (subThemes[i].themeContext.Equals(pContext)) {
        pIndex = i;
        pIsAltTheme = false;
        return true;
      }
      else if (subThemes[i].themeContextAlt.Equals(pContext)) {
        pIndex = i;
        pIsAltTheme = true;
        return true;
      }
    }

    return false;
  }

  #endregion
}
