/*
 * Runtime form of an EndlessThemePackageData: it builds one EndlessTheme per configured theme,
 * each of which builds its sub-themes, and exposes the package's core and transition contexts. The
 * usage helpers collect the transition context plus every sub-theme's primary and alt context.
 * They then reduce these either to unique contexts or to the unique theme names those contexts
 * contain.
 */
using UnityEngine;
using System.Collections.Generic;

public class EndlessThemePackage {
  private EndlessThemePackageData data;
  
  public EndlessTheme[] themes { get; private set; }
  
  public EndlessThemePackage(EndlessThemePackageData pData) {
    this.data = pData;

    this.themes = new EndlessTheme[this.data.themes.Length];
    for (int i = 0; i < this.themes.Length; i++) {
      this.themes[i] = new EndlessTheme(this.data.themes[i]);
    }
  }


  #region Accessors

  public string name {
    get { return this.data.name; }
  }

  public ResourceMan.Context coreThemeContext {
    get { return this.data.coreThemeContext; }
  }

  public ResourceMan.Context transitionThemeContext {
    get { return this.data.transition.themeContext; }
  }

  public string transitionEffectsName {
    get { return this.data.transition.effectsName; }
  }

  #endregion


  #region Utilities

  /// <summary>
  /// Linear, case-sensitive match on identifier; the first match wins, and null means none was
  /// found.
  /// </summary>
  public EndlessTheme FindTheme(string pThemeIdentifier) {
    for (int i = 0; i < this.themes.Length; i++) {
      if (this.themes[i].identifier == pThemeIdentifier)
        return this.themes[i];
    }

    return null;
  }

  /* Returns a list of every context used by resources in this package so you can do a single request to ResMan */
  public List<ResourceMan.Context> GetUniqueContextUsage() {
    List<ResourceMan.Context> list = new List<ResourceMan.Context>();
    AddThemeContextUsage(ref list);

    // Walks backwards and drops entry i if any earlier entry equals it, so the first occurrence
    // survives and removals never shift indices still to be visited; [A, B, A] becomes [A, B].
    for (int i = list.Count; --i >= 0; ) {
      bool isDupe = false;
      for (int j = i; --j >= 0; ) {
        if (list[i].Equals(list[j])) {
          isDupe = true;
        }
      }

      if (isDupe) {
        list.RemoveAt(i);
      }
    }

    return list;
  }

  public List<string> GetUniqueThemeUsage() {
    List<ResourceMan.Context> contexts = new List<ResourceMan.Context>();
    AddThemeContextUsage(ref contexts);

    // Get all themes used by the contexts.
    List<string> themes = new List<string>();
    // Each context is indexed as a sequence of theme names, and each name is kept once, in
    // first-seen order.
    for (int i = 0; i < contexts.Count; i++) {
      // Iterate through all themes
      for (int j = 0; j < contexts[i].count; j++) {
        if (themes.Contains(contexts[i][j])) {
          continue;
        }

        themes.Add(contexts[i][j]);
      }
    }

    return themes;
  }

  private void AddThemeContextUsage(ref List<ResourceMan.Context> pList) {
    pList.Add(this.transitionThemeContext);

    for (int i = 0; i < this.themes.Length; i++) {
      this.themes[i].AddThemeContextUsage(ref pList);
    }
  }

  #endregion
}
