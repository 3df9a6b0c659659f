/*
 * Serializable package configuration naming the core context, the transition data and the theme
 * list, with validation that throws at the first problem found.
 */
using UnityEngine;
using System;

[System.Serializable]
public class EndlessThemePackageData : ValidationUtility.IValidatable {
  public string name;
  public ResourceMan.Context coreThemeContext;

  public EndlessThemeTransitionData transition;
  public EndlessThemeData[] themes;


  #region ValidationUtility.IValidatable Implementation

  public void RunValidation() {
    if (coreThemeContext.count == 0) {
      throw new ValidationException("coreThemeContext hasn't been set.");
    }

    if (transition == null) {
      throw new ValidationException("Expected EndlessThemeTransitionData transition data to have been set");
    }

    if (transition.themeContext.count == 0) {
      throw new ValidationException("transitionThemeContext hasn't been set.");
    }

    // Only theme errors are rewrapped, with the package name put before the inner message; the
    // earlier checks throw unwrapped.
    for (int i = 0; i < themes.Length; i++) {
      try {
        themes[i].RunValidation();
      }
      catch (ValidationException e) {
        throw new ValidationException(" Validation failed in " + name + " with message: " + e.Message);
      }
    }
  }

  #endregion

}

/// <summary>
/// Component holding the transition segment's context and effects name, read by
/// EndlessThemePackage's transition accessors.
/// </summary>
[System.Serializable]
public class EndlessThemeTransitionData : MonoBehaviour {
  public ResourceMan.Context themeContext;

  [Tooltip("The effect to use from EffectsManager")]
  public string effectsName;

}
