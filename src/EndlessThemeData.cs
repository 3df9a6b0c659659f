/*
 * Inspector-edited component holding one endless theme's identifier, base resource context, alt
 * theme name, intro model placement and sub-theme list. RunValidation throws a ValidationException
 * at the first problem, checking the theme's own fields before each sub-theme in order.
 */
using UnityEngine;

public class EndlessThemeData : MonoBehaviour, ValidationUtility.IValidatable {

  [System.Serializable]
  public class SubThemeData : ValidationUtility.IValidatable {

    [ResourceMan.ResManThemePopup]
    public string subThemeName;

    [Tooltip("The effect name to use in EffectsMgr")]
    public string effectsName;

    /// <summary>
    /// Asset path of the prefab that EndlessSubTheme.LoadReplacementData loads as
    /// TextureReplacementData.
    /// </summary>
    [ResourceMan.ResManAsset(null, ".prefab", null, null, null)]
    public string textureReplacements;

    #region ValidationUtility.IValidatable Implementation

    /// <summary>
    /// Only the two names are required; textureReplacements may stay empty and still pass.
    /// </summary>
    public void RunValidation() {
      if (string.IsNullOrEmpty(subThemeName)) {
        throw new ValidationException("Expected subThemeName to be set in SubTheme.");
      }

      if (string.IsNullOrEmpty(effectsName)) {
        throw new ValidationException("Expected effectsName to be set in SubTheme: " + subThemeName);
      }
    }

    #endregion
  }

  public string identifier;
  public ResourceMan.Context baseContext;

  [ResourceMan.ResManThemePopup]
  public string altThemeName;


  [Header("~ Intro Model ~")]
  public Vector3 introPos;
  public Vector3 introRot;

  [ResourceMan.ResManAsset(null, ".model.prefab", null, null, null)]
  public string introModel;
  

  [Header("~ Sub Themes ~")]
  public SubThemeData[] subThemes;


  #region ValidationUtility.IValidatable Implementation

  public void RunValidation() {
    // A context with no entries counts as unset.
    if (baseContext.count == 0) {
      throw new ValidationException("baseContext hasn't been set in " + identifier);
    }

    if (subThemes.Length == 0) {
      throw new ValidationException("Expected at least one subTheme in " + identifier);
    }

    for (int i = 0; i < subThemes.Length; i++) {
      subThemes[i].RunValidation();
    }
  }

  #endregion

}
