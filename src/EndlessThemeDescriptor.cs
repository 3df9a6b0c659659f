/*
 * Serializable value naming one endless segment, either as a transition or as a theme, sub-theme
 * and alt choice given by indices into an EndlessThemePackage's arrays. The two factories set all
 * four fields, and a transition carries -1 indices. Lookups resolve the indices against the
 * package passed to each call. FromJson and ToJson round-trip the four fields through MiniJSON
 * under their field names.
 */
using UnityEngine;
using System.Collections.Generic;

[System.Serializable]
public class EndlessThemeDescriptor {
  #region static

  public static EndlessThemeDescriptor CreateTransition() {
    EndlessThemeDescriptor desc = new EndlessThemeDescriptor();
    desc._isTransition = true;
    desc._themeIndex = -1;
    desc._subThemeIndex = -1;
    desc._isAltTheme = false;

    return desc;
  }

  public static EndlessThemeDescriptor CreateTheme(int pThemeIndex, int pSubThemeIndex, bool pIsAltTheme) {
    EndlessThemeDescriptor desc = new EndlessThemeDescriptor();
    desc._isTransition = false;
    desc._themeIndex = pThemeIndex;
    desc._subThemeIndex = pSubThemeIndex;
    desc._isAltTheme = pIsAltTheme;

    return desc;
  }

  #endregion

  [UnityEngine.SerializeField]
  private bool _isTransition;
  [UnityEngine.SerializeField]
  private bool _isAltTheme;
  [UnityEngine.SerializeField]
  private int _themeIndex = -1;
  [UnityEngine.SerializeField]
  private int _subThemeIndex = -1;

  #region Accessors

  public bool isTransition { get { return _isTransition; } }
  public int themeIndex { get { return _themeIndex; } }
  public int subThemeIndex { get { return _subThemeIndex; } }
  public bool isAltTheme { get { return _isAltTheme; } }

  #endregion


  #region Utilities

  /// <summary>
  /// Scale factor for difficulty distance: 0 on a transition, 1 on any theme segment.
  /// </summary>
  public float GetDifficultyDistanceScale() {
    return isTransition ? 0f : 1f;
  }

  public void FromJson(string pJson) {
    // A missing key throws KeyNotFoundException, and JSON that is not an object leaves story null.
    Dictionary<string, object> story = MiniJSON.Json.Deserialize(pJson) as Dictionary<string, object>;
    this._isTransition = (bool)story["_isTransition"];
    // Integers come back boxed as long, and unboxing straight to int would throw
    // InvalidCastException, so the long is unboxed first and then narrowed.
    this._themeIndex = (int)((long)story["_themeIndex"]);
    this._subThemeIndex = (int)((long)story["_subThemeIndex"]);
    this._isAltTheme = (bool)story["_isAltTheme"];
  }

  public string ToJson() {
    Dictionary<string, object> serializedObject = new Dictionary<string, object>();
    serializedObject.Add("_isTransition", this._isTransition);
    serializedObject.Add("_themeIndex", this._themeIndex);
    serializedObject.Add("_subThemeIndex", this._subThemeIndex);
    serializedObject.Add("_isAltTheme", this._isAltTheme);
    return MiniJSON.Json.Serialize(serializedObject);
  }

  /// <summary>
  /// A transition returns before the package is read; otherwise the indices are used unchecked, and
  /// out-of-range ones throw.
  /// </summary>
  public string ToString(EndlessThemePackage pPackage) {
    if (this.isTransition) {
      return "Transition";
    }
    else {
      return string.Format("Theme:{0} SubTheme:{1} IsAlt:{2}", pPackage.themes[this.themeIndex].identifier, pPackage.themes[this.themeIndex].subThemes[this.subThemeIndex].subThemeName, this.isAltTheme ? "True" : "False");
    }
  }

  /// <summary>
  /// No bounds check: on a transition's -1 indices this throws, so callers check isTransition or
  /// IsValidForThemePackage first.
  /// </summary>
  public EndlessSubTheme GetSubTheme(EndlessThemePackage pPackage) {
    return pPackage.themes[this.themeIndex].subThemes[this.subThemeIndex];
  }

  public EndlessTheme GetTheme(EndlessThemePackage pPackage) {
    return pPackage.themes[this.themeIndex];
  }

  public ResourceMan.Context GetThemeContext(EndlessThemePackage pPackage) {
    // Tested first so a transition never reaches GetSubTheme with its -1 indices.
    if (this.isTransition) {
      return pPackage.transitionThemeContext;
    }
    else if (isAltTheme) {
      return GetSubTheme(pPackage).themeContextAlt;
    }
    else {
      return GetSubTheme(pPackage).themeContext;
    }
  }

  public bool IsValidForThemePackage(EndlessThemePackage pPackage) {
    // Checks both bounds; negative indices, as on a transition, are rejected.
    return themeIndex >= 0 && subThemeIndex >= 0 && pPackage.themes.Length > themeIndex && pPackage.themes[themeIndex].subThemes.Length > subThemeIndex;
  }

  #endregion
}
